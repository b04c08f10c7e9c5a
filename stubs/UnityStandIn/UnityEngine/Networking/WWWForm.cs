// Stand-in of Unity's WWWForm (UnityEngine): files encoded as multipart/form-data, and UnityWebRequest.Post
// sending such a form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public partial class WWWForm
    {
        readonly string m_boundary = "----UnityForm" + Guid.NewGuid().ToString("N");
        readonly MemoryStream m_body = new MemoryStream();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            string head = "--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + fieldName + "\""
                + (fileName != null ? "; filename=\"" + fileName + "\"" : "")
                + "\r\nContent-Type: " + (mimeType ?? "application/octet-stream") + "\r\n\r\n";
            Write(head);
            m_body.Write(contents, 0, contents.Length);
            Write("\r\n");
        }

        public void AddField(string fieldName, string value)
        {
            Write("--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + fieldName + "\"\r\n\r\n" + value + "\r\n");
        }

        /// <summary>
        /// Always multipart/form-data, even when only AddField was used, unlike Unity, which sends
        /// a form of plain fields as application/x-www-form-urlencoded.
        /// </summary>
        public Dictionary<string, string> headers =>
            new Dictionary<string, string> { ["Content-Type"] = "multipart/form-data; boundary=" + m_boundary };

        /// <summary>The encoded body, closed by the final boundary.</summary>
        public byte[] data
        {
            get
            {
                byte[] end = Encoding.UTF8.GetBytes("--" + m_boundary + "--\r\n");
                byte[] body = new byte[m_body.Length + end.Length];
                m_body.ToArray().CopyTo(body, 0);
                end.CopyTo(body, m_body.Length);
                return body;
            }
        }

        void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            m_body.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest
    {
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UploadHandlerRaw up = new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }
    }
}
