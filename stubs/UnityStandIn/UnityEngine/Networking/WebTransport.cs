// Stand-in of Unity's web request transport: one HttpClient, restricted to loopback hosts and local files; results posted to the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using UnityStandIn;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Sends a UnityWebRequest: body chunks go to its DownloadHandler (ReceiveData) on the main thread, then the request's
    /// result and the operation's completed. Later handlers (streaming, textures, audio) build on the DownloadHandler hooks.
    /// </summary>
    public static class WebTransport
    {
        /// <summary>
        /// Redirects follow HttpClientHandler's own rules and limit instead of the request's
        /// redirectLimit, and the request's certificateHandler is never consulted, unlike Unity,
        /// which passes HTTPS server certificates to its ValidateCertificate.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient(new FileHandler(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = true }))
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        /// <summary>Which hosts may be reached; by default only this machine's loopback.</summary>
        public static Func<Uri, bool> HostAllowed = u => u.IsLoopback;

        internal static void Start(UnityWebRequest req, UnityWebRequestAsyncOperation op)
        {
            Engine.BeginBackgroundWork();
            req.m_cancel = new CancellationTokenSource();
            if (req.timeout > 0)
            {
                req.m_cancel.CancelAfter(TimeSpan.FromSeconds(req.timeout));
            }
            Task.Run(() => Run(req, op));
        }

        static async Task Run(UnityWebRequest req, UnityWebRequestAsyncOperation op)
        {
            long code = 0;
            string error = null;
            UnityWebRequest.Result result = UnityWebRequest.Result.Success;
            Dictionary<string, string> headers = null;
            DownloadHandler dh = req.downloadHandler;
            try
            {
                Uri uri;
                if (!Uri.TryCreate(req.url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https" && !uri.IsFile))
                {
                    throw new StandInWebException("Cannot resolve destination host");
                }
                if (!HostAllowed(uri))
                {
                    throw new StandInWebException("Cannot connect to destination host (the stand-in reaches only 127.0.0.1)");
                }
                using (HttpRequestMessage msg = Build(req, uri))
                using (HttpResponseMessage resp = await s_client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, req.m_cancel.Token))
                {
                    code = (long)resp.StatusCode;
                    headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers.Concat(resp.Content.Headers))
                    {
                        headers[h.Key] = string.Join(", ", h.Value);
                    }
                    long? length = resp.Content.Headers.ContentLength;
                    Dictionary<string, string> hs = headers;
                    long c = code;
                    Engine.Post(() =>
                    {
                        req.responseCode = c;
                        req.m_responseHeaders = hs;
                        if (length.HasValue)
                        {
                            dh?.DeliverLength((ulong)length.Value);
                        }
                    });
                    if (req.uploadHandler != null)
                    {
                        // uploadedBytes is set to the whole body length at once, after the
                        // response headers have come and from the background task, unlike Unity,
                        // which counts bytes as they are sent.
                        req.uploadedBytes = (ulong)req.uploadHandler.data.Length;
                    }
                    using (Stream s = await resp.Content.ReadAsStreamAsync(req.m_cancel.Token))
                    {
                        byte[] buf = new byte[16384];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length, req.m_cancel.Token)) > 0)
                        {
                            byte[] chunk = new byte[n];
                            Array.Copy(buf, chunk, n);
                            Engine.Post(() =>
                            {
                                req.downloadedBytes += (ulong)chunk.Length;
                                if (dh != null && !req.isDone && !dh.Deliver(chunk, chunk.Length))
                                {
                                    req.m_cancel.Cancel();
                                }
                            });
                        }
                    }
                    if (code >= 400)
                    {
                        result = UnityWebRequest.Result.ProtocolError;
                        error = "HTTP/1.1 " + code + " " + resp.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                result = UnityWebRequest.Result.ConnectionError;
                error = req.m_aborted ? "Request aborted" : "Request timeout";
            }
            catch (StandInWebException e)
            {
                result = UnityWebRequest.Result.ConnectionError;
                error = e.Message;
            }
            catch (HttpRequestException e)
            {
                result = UnityWebRequest.Result.ConnectionError;
                error = e.InnerException is System.Net.Sockets.SocketException ? "Cannot connect to destination host" : e.Message;
            }
            catch (Exception e)
            {
                result = UnityWebRequest.Result.ConnectionError;
                error = e.Message;
            }
            Engine.Post(() =>
            {
                try
                {
                    req.responseCode = code;
                    req.m_responseHeaders = headers;
                    try
                    {
                        dh?.DeliverComplete();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        if (result == UnityWebRequest.Result.Success)
                        {
                            result = UnityWebRequest.Result.DataProcessingError;
                            error = e.Message;
                        }
                    }
                    if (result == UnityWebRequest.Result.Success && dh != null && dh.error != null)
                    {
                        result = UnityWebRequest.Result.DataProcessingError;
                        error = dh.error;
                    }
                    req.result = result;
                    req.error = error;
                    req.isDone = true;
                    op.Finish();
                }
                finally
                {
                    Engine.EndBackgroundWork();
                }
            });
        }

        static HttpRequestMessage Build(UnityWebRequest req, Uri uri)
        {
            HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(req.method ?? "GET"), uri);
            if (req.uploadHandler != null)
            {
                msg.Content = new ByteArrayContent(req.uploadHandler.data ?? new byte[0]);
                if (!string.IsNullOrEmpty(req.uploadHandler.contentType))
                {
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", req.uploadHandler.contentType);
                }
            }
            foreach (KeyValuePair<string, string> h in req.m_requestHeaders)
            {
                if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    if (msg.Content != null)
                    {
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                else
                {
                    msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return msg;
        }

        sealed class StandInWebException : Exception
        {
            public StandInWebException(string message) : base(message)
            {
            }
        }
    }

    /// <summary>Answers file:// requests from the local disk (as Unity reads local files); the rest goes to HTTP.</summary>
    sealed class FileHandler : DelegatingHandler
    {
        public FileHandler(HttpMessageHandler inner) : base(inner)
        {
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!request.RequestUri.IsFile)
            {
                return base.SendAsync(request, cancellationToken);
            }
            string path = request.RequestUri.LocalPath;
            return Task.FromResult(File.Exists(path)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(File.ReadAllBytes(path)) }
                : new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new ByteArrayContent(new byte[0]) });
        }
    }
}
