// Stand-in of Unity's download and upload handlers (UnityEngine.Networking). Data reaches them on the main thread.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        public bool isDone { get; private set; }
        public string error { get; protected set; }
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => null;

        protected virtual string GetText()
        {
            byte[] d = GetData();
            // This stub always decodes as UTF-8. Unity's base handler takes the encoding from the
            // charset in the response's Content-Type header.
            return d != null ? Encoding.UTF8.GetString(d) : null;
        }

        /// <summary>A chunk of the body arrived; return false to fail the request.</summary>
        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;

        protected virtual void ReceiveContentLengthHeader(ulong contentLength)
        {
        }

        protected virtual void CompleteContent()
        {
        }

        protected virtual float GetProgress() => isDone ? 1f : 0f;

        public virtual void Dispose()
        {
        }

        internal bool Deliver(byte[] chunk, int length) => ReceiveData(chunk, length);
        internal void DeliverLength(ulong length) => ReceiveContentLengthHeader(length);

        internal void DeliverComplete()
        {
            isDone = true;
            CompleteContent();
        }
    }

    public partial class DownloadHandlerBuffer : DownloadHandler
    {
        [NonSerialized]
        readonly MemoryStream m_buffer = new MemoryStream();

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            m_buffer.Write(data, 0, dataLength);
            return true;
        }

        protected override byte[] GetData() => m_buffer.ToArray();

        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public partial class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public float progress { get; internal set; }

        public virtual void Dispose()
        {
        }
    }

    public partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data ?? new byte[0];
            contentType = "application/octet-stream";
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>A handler the project derives from to receive the body as it streams in (ReceiveData per chunk).</summary>
    public partial class DownloadHandlerScript : DownloadHandler
    {
    }
}
