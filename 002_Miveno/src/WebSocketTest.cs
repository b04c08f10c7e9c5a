/*
 * Streams the image shown in a RawImage over a WebSocket as JPEG frames while the component is
 * enabled. Enabling connects to base URL + path + signed token and starts a loop. Every
 * captureInterval seconds the loop blits the texture into a scaled RenderTexture and requests an
 * asynchronous readback. The readback callback copies the pixels and hands them to the thread pool
 * to encode and send. The isCaptureInFlight flag allows one frame in the pipeline at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using WebSocketSharp;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

public class WebSocketTest : MonoBehaviour
{
    private WebSocket ws;
    public RawImage sourceImage;
    /// <summary>
    /// Set by OnOpen and cleared by OnClose of the current socket; the capture loop sends only
    /// while it is true.
    /// </summary>
    private bool isConnected = false;

    [Range(0.01f, 1f)] public float captureInterval = 0.25f;
    /// <summary>
    /// Applied per axis: a 1920×1080 source at 0.5 gives a 960×540 RenderTexture.
    /// </summary>
    [Range(0.1f, 1f)] public float resolutionScale = 0.5f;
    [Range(1, 100)] public int jpgQuality = 60;

    /// <summary>
    /// Written by the socket's error handler; the capture loop logs and clears it only on ticks
    /// that actually start a capture.
    /// </summary>
    private string errorMessage = "";
    public event Action<bool> OnEnabledChanged;

    private string userId = "example-user";
    /// <summary>
    /// Empty: the relay of the settings (NetworkSettings.streamRelayUrl).
    /// </summary>
    public string webSocketBaseURL;
    public string wsPath = "ws1";
    public string fullWebSocketURL;

    private RenderTexture persistentRT;
    private int cachedSourceWidth;
    private int cachedSourceHeight;
    /// <summary>
    /// volatile because a thread-pool worker clears it while the main thread reads it.
    /// </summary>
    private volatile bool isCaptureInFlight;

    private void OnEnable()
    {
        OnEnabledChanged?.Invoke(true);
        if (sourceImage == null)
        {
            Debug.LogWarning("WebSocketTest: sourceImage is not assigned. Capturing won't work.");
        }

        InitializeWebSocket();
        StartCoroutine(CaptureAndSendCoroutine());
    }

    private void OnDisable()
    {
        // The loop is stopped before the socket is closed and the RenderTexture released, so no
        // new blit or readback is issued against them.
        StopAllCoroutines();
        StopWebSocket();
        OnEnabledChanged?.Invoke(false);
        ReleasePersistentRT();
    }

    private void InitializeWebSocket()
    {
        string token = JWTGenerator.GenerateToken(userId);
        // An empty base is filled from the config's relay URL once; the filled value stays for
        // later enables.
        if (string.IsNullOrEmpty(webSocketBaseURL))
        {
            webSocketBaseURL = Config.Instance.NetworkSettings.streamRelayUrl;
        }
        // No separator is added between base and path, so a base ending in "/" with path "ws1"
        // yields ".../ws1?token=...".
        fullWebSocketURL = webSocketBaseURL + wsPath + "?token=" + token;
        string redactedUrl = webSocketBaseURL + wsPath + "?token=***";
        Debug.Log($"[WebSocketTest] Connecting on '{name}' to {redactedUrl}");

        ws = new WebSocket(fullWebSocketURL);
        ws.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
        ws.SslConfiguration.ServerCertificateValidationCallback =
            (sender, certificate, chain, sslPolicyErrors) => {
                return sslPolicyErrors == SslPolicyErrors.None;
            };

        ws.OnOpen += (sender, e) => {
            Debug.Log($"[WebSocketTest] Connection established on '{name}' to {redactedUrl}");
            isConnected = true;
        };

        ws.OnMessage += (sender, e) => {
            Debug.Log("[WebSocketTest] Message received: " + e.Data);
        };

        ws.OnError += (sender, e) => {
            string innerError = e.Exception != null ? $"{e.Exception.GetType().Name}: {e.Exception.Message}" : "(none)";
            Debug.LogError($"[WebSocketTest] Error on '{name}': {e.Message} | inner={innerError}");
            errorMessage = e.Message;
        };

        ws.OnClose += (sender, e) => {
            Debug.Log($"[WebSocketTest] Closed on '{name}'. code={e.Code} reason='{e.Reason}' wasClean={e.WasClean}");
            // A socket already replaced by a newer one leaves the flag to that one.
            if (ws == null || sender == ws)
            {
                isConnected = false;
            }
        };

        ws.ConnectAsync();
    }

    private void StopWebSocket()
    {
        if (ws != null)
        {
            ws.CloseAsync();
            // Nulled at once; the close finishes in the background, and OnClose then sees a null
            // ws and clears isConnected.
            ws = null;
            Debug.Log("WebSocket connection stopped.");
        }
    }

    private void EnsurePersistentRT(int sourceWidth, int sourceHeight)
    {
        // Max(1, …) keeps each side at least one pixel, e.g. a 1-pixel side at 0.1 rounds to 0 and
        // becomes 1.
        int scaledWidth = Mathf.Max(1, Mathf.RoundToInt(sourceWidth * resolutionScale));
        int scaledHeight = Mathf.Max(1, Mathf.RoundToInt(sourceHeight * resolutionScale));

        // The texture is reused while the source size matches the size it was built for.
        if (persistentRT != null && cachedSourceWidth == sourceWidth && cachedSourceHeight == sourceHeight)
        {
            return;
        }

        ReleasePersistentRT();
        persistentRT = new RenderTexture(scaledWidth, scaledHeight, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
        persistentRT.Create();
        cachedSourceWidth = sourceWidth;
        cachedSourceHeight = sourceHeight;
    }

    private void ReleasePersistentRT()
    {
        if (persistentRT != null)
        {
            persistentRT.Release();
            Destroy(persistentRT);
            persistentRT = null;
        }
        cachedSourceWidth = 0;
        cachedSourceHeight = 0;
    }

    private IEnumerator CaptureAndSendCoroutine()
    {
        float nextHeartbeat = 0f;
        int framesSentSinceHeartbeat = 0;
        int skipNotConnected = 0, skipNoSource = 0, skipInFlight = 0;

        while (isActiveAndEnabled)
        {
            yield return new WaitForSeconds(captureInterval);

            // Periodic diagnostics so we can tell at editor-log level whether this instance is alive
            // and what state it thinks it's in. Shows up once per second per instance.
            if (Time.unscaledTime >= nextHeartbeat)
            {
                Debug.Log($"[WebSocketTest] heartbeat on '{name}' isConnected={isConnected} wsAlive={(ws != null && ws.IsAlive)} sent={framesSentSinceHeartbeat} skip(connect={skipNotConnected},src={skipNoSource},flight={skipInFlight})");
                nextHeartbeat = Time.unscaledTime + 1f;
                framesSentSinceHeartbeat = 0;
                skipNotConnected = skipNoSource = skipInFlight = 0;
            }

            // Skipped ticks only feed the next heartbeat counts; nothing is queued or retried.
            if (!isConnected || ws == null || !ws.IsAlive) { skipNotConnected++; continue; }
            if (sourceImage == null || sourceImage.texture == null) { skipNoSource++; continue; }

            // A tick that finds the previous readback or encode still running drops its frame.
            if (isCaptureInFlight) { skipInFlight++; continue; }

            isCaptureInFlight = true;
            framesSentSinceHeartbeat++;

            Texture source = sourceImage.texture;
            EnsurePersistentRT(source.width, source.height);
            Graphics.Blit(source, persistentRT);

            // Size, quality and socket are copied into locals so the callback uses this tick's
            // values even if the fields change before it runs.
            int rtWidth = persistentRT.width;
            int rtHeight = persistentRT.height;
            int quality = jpgQuality;
            WebSocket wsRef = ws;

            // Read the RT back asynchronously as RGB24 pixel data
            AsyncGPUReadback.Request(persistentRT, 0, TextureFormat.RGB24, (request) => {
                // The RGB24 readback matches the R8G8B8_UNorm format given to the encoder, three
                // bytes per pixel: a 960×540 frame is 1,555,200 bytes.
                OnAsyncReadbackComplete(request, rtWidth, rtHeight, quality, wsRef);
            });

            if (!string.IsNullOrEmpty(errorMessage))
            {
                Debug.LogError("WebSocket error: " + errorMessage);
                errorMessage = "";
            }
        }
    }

    /// <summary>
    /// Unity calls this on the main thread when the readback finishes, so isActiveAndEnabled can be
    /// read here.
    /// </summary>
    private void OnAsyncReadbackComplete(AsyncGPUReadbackRequest request, int width, int height, int quality, WebSocket wsRef)
    {
        // If the component was disabled during the readback, the frame is dropped but the flag is
        // still cleared so a later enable can capture.
        if (!isActiveAndEnabled) {
            isCaptureInFlight = false;
            return;
        }

        if (request.hasError)
        {
            Debug.LogError("WebSocketTest: AsyncGPUReadback error.");
            isCaptureInFlight = false;
            return;
        }

        // GetData returns a view into the Unity-managed buffer, so we must copy.
        byte[] rawPixels = request.GetData<byte>().ToArray();

        // Encode and send on the thread pool; the finally block always clears isCaptureInFlight.
        ThreadPool.QueueUserWorkItem(_ => {
            try
            {
                byte[] jpgBytes = EncodeToJPGOnThread(rawPixels, width, height, quality);
                // wsRef may have closed since the tick, so IsAlive is checked again before
                // sending.
                if (jpgBytes != null && wsRef != null && wsRef.IsAlive)
                {
                    // SendAsync returns before delivery, so the finally block below may clear the
                    // flag while this send is still going out.
                    wsRef.SendAsync(jpgBytes, (completed) => {
                        if (!completed)
                        {
                            Debug.LogError("WebSocketTest: Failed to send data.");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("WebSocketTest: Error in background encode/send: " + ex.Message);
            }
            finally
            {
                isCaptureInFlight = false;
            }
        });
    }

    // Static so ThreadPool work items can run without accidentally capturing Unity Object state.
    private static byte[] EncodeToJPGOnThread(byte[] rawPixels, int width, int height, int quality)
    {
        // Encode to JPG using optimized Unity utility
        return ImageConversion.EncodeArrayToJPG(rawPixels, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8_UNorm, (uint)width, (uint)height, 0, quality);
    }
}
