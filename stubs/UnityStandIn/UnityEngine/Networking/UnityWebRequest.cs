// Stand-in of Unity's UnityEngine.Networking.UnityWebRequest over HttpClient; callbacks arrive on the main thread (Engine.Post).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        internal readonly Dictionary<string, string> m_requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal Dictionary<string, string> m_responseHeaders;
        internal CancellationTokenSource m_cancel;
        internal bool m_aborted;
        UnityWebRequestAsyncOperation m_operation;

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET)
        {
        }

        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri)
        {
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri
        {
            get { return new Uri(url); }
            set { url = value.AbsoluteUri; }
        }

        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public bool useHttpContinue { get; set; } = true;
        /// <summary>
        /// redirectLimit and useHttpContinue are only stored here and the transport never reads
        /// them, unlike Unity, which stops after that many redirects and sends the Expect:
        /// 100-continue header according to useHttpContinue.
        /// </summary>
        public int redirectLimit { get; set; } = 32;

        /// <summary>Seconds; 0 means no time-out.</summary>
        public int timeout { get; set; }
        public bool isDone { get; internal set; }
        public Result result { get; internal set; } = Result.InProgress;
        public long responseCode { get; internal set; }
        public string error { get; internal set; }
        public ulong downloadedBytes { get; internal set; }
        public ulong uploadedBytes { get; internal set; }
        /// <summary>
        /// Only 0, 0.5 (a download handler is set) or 1 (done) is ever reported, unlike Unity,
        /// which reports the fraction of the body received so far.
        /// </summary>
        public float downloadProgress => isDone ? 1f : downloadHandler != null ? 0.5f : 0f;
        /// <summary>
        /// Jumps from 0 straight to 1 once uploadedBytes is set, with no values in between, unlike
        /// Unity, whose upload fraction grows as bytes are sent.
        /// </summary>
        public float uploadProgress => isDone || uploadedBytes > 0 ? 1f : 0f;
        public bool isModifiable => m_operation == null;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        /// <summary>The string is sent URL-encoded as application/x-www-form-urlencoded, as Unity does.</summary>
        public static UnityWebRequest Post(string uri, string postData) =>
            Post(uri, Uri.EscapeDataString(postData ?? "").Replace("%20", "+").Replace("%3D", "=").Replace("%26", "&"), "application/x-www-form-urlencoded");

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            UploadHandlerRaw up = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, string> p in formFields)
            {
                parts.Add(Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? ""));
            }
            return Post(uri, string.Join("&", parts), "application/x-www-form-urlencoded");
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));

        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString((s ?? "").Replace("+", " "));

        public void SetRequestHeader(string name, string value)
        {
            if (m_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
            }
            m_requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => m_requestHeaders.TryGetValue(name, out string v) ? v : null;

        public string GetResponseHeader(string name) =>
            m_responseHeaders != null && m_responseHeaders.TryGetValue(name, out string v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders() =>
            m_responseHeaders == null ? null : new Dictionary<string, string>(m_responseHeaders, StringComparer.OrdinalIgnoreCase);

        /// <summary>Starts the request on a background task; the result and completed arrive on the main thread.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; it cannot be sent twice");
            }
            m_operation = new UnityWebRequestAsyncOperation(this);
            WebTransport.Start(this, m_operation);
            return m_operation;
        }

        public void Abort()
        {
            m_aborted = true;
            m_cancel?.Cancel();
        }

        /// <summary>
        /// certificateHandler is never disposed here, even with disposeCertificateHandlerOnDispose
        /// true, unlike Unity, which disposes it as it does the other two handlers.
        /// </summary>
        public void Dispose()
        {
            if (!isDone)
            {
                Abort();
            }
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        internal void Finish() => Complete();
    }

    public partial class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => true;

        public void Dispose()
        {
        }
    }
}
