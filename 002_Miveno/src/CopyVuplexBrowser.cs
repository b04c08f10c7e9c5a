/*
 * Lets a networked button share one web-view panel's video stream onto another panel for all
 * players, and undo that share. Start runs as a coroutine and finds the button, the source panel
 * and its WebSocketTest, and the destination panel (through a static per-index cache); it records
 * the destination's current URL and greys the button out when setup can't finish. A click toggles
 * isSharing. Turning it on sends commands that activate the destination everywhere and, after a
 * delay, load a generated HTML page. Turning it off, or the source socket being disabled
 * mid-share, sends a revert instead. Both the server and each client check that received HTML
 * equals the page this class would generate before loading it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using TMPro;
using System.Text.RegularExpressions;


public class CopyVuplexBrowser : NetworkBehaviour
{ 
    /// <summary>
    /// Canvas index of the panel that receives the shared stream; it is used only when
    /// destinationWebViewPrefab is not assigned in the inspector.
    /// </summary>
    [SerializeField] private int destinationVuplexNumber;
    [SerializeField] private CanvasWebViewPrefab sourceWebViewPrefab;
    WebSocketTest sourceWebSocket;
    [SerializeField] private CanvasWebViewPrefab destinationWebViewPrefab;
    [SerializeField] private Button copyBrowserButton;
    NumberOnPanelController vuplexNumberOnPanelController;
    /// <summary>
    /// URL to restore on revert. It is set once at the end of Start and again on each click that
    /// starts sharing, and each client keeps its own value.
    /// </summary>
    private string previousUrl;
    Dictionary<int, GameObject> audioZones = new Dictionary<int, GameObject>();
    /// <summary>
    /// True while this button's share is on. Any client's RpcRevertUrl sets it back to false.
    /// </summary>
    private bool isSharing;
    private int currentRoomNumber;
    private string currentRoomName;
    /// <summary>
    /// This cache is static, so it is shared by every instance. The first prefab found for each
    /// canvas index is kept for later lookups until it is destroyed.
    /// </summary>
    private static Dictionary<int, CanvasWebViewPrefab> _webViewCache = new Dictionary<int, CanvasWebViewPrefab>();

    /// <summary>
    /// Returns the first CanvasWebViewPrefab whose parent VuplexGroupInfo has the given
    /// canvasIndexNumber, or null.
    /// </summary>
    private CanvasWebViewPrefab GetCachedWebViewPrefab(int index)
    {
        // The null check matters because a destroyed Unity object compares equal to null, so a
        // stale cache entry falls through to a new scene search.
        if (_webViewCache.TryGetValue(index, out var result) && result != null)
        {
            return result;
        }

        var wv = FindObjectsOfType<CanvasWebViewPrefab>()
                    .FirstOrDefault(wv =>
                    {
                        var info = wv.GetComponentInParent<VuplexGroupInfo>();
                        return info != null && info.canvasIndexNumber == index;
                    });

        // Only hits are cached, so an index with no matching panel triggers a full scene scan on
        // every call.
        if (wv != null)
        {
            _webViewCache[index] = wv;
        }

        return wv;
    }

    /// <summary>
    /// The yields spread setup over several frames so that sibling components can finish their own
    /// initialisation first. Each early yield break leaves the button disabled or partly set up.
    /// </summary>
    IEnumerator Start()
    {
        isSharing = false;
        if (copyBrowserButton == null)
        {
            copyBrowserButton = GetComponent<Button>();
        }

        if (copyBrowserButton != null)
        {
            copyBrowserButton.onClick.AddListener(OnCopyBrowserButtonClicked);
        }
        else
        {
            Debug.LogWarning("CopyBrowserButton is not assigned in the inspector.");
        }

        // Wait a frame before accessing VuplexGroupInfo
        yield return null;

        // Supplies the room number that the room name is built from. Without it the coroutine
        // stops before any web view is resolved.
        VuplexGroupInfo groupInfo = GetComponentInParent<VuplexGroupInfo>();
        if (groupInfo == null)
        {
            Debug.LogError("VuplexGroupInfo not found in the parent hierarchy. Ensure your button is nested under a CanvasWebViewPrefab with VuplexGroupInfo attached.");
            yield break;
        }

        currentRoomNumber = groupInfo.canvasIndexNumber;
        currentRoomName = "Room" + currentRoomNumber;

        TextMeshProUGUI BrowserButtonMessageText = copyBrowserButton?.GetComponentInChildren<TextMeshProUGUI>();
        vuplexNumberOnPanelController = groupInfo.GetComponentInChildren<NumberOnPanelController>();

        if (vuplexNumberOnPanelController == null)
            Debug.LogError("VUPLEX NUMBER ON PANEL CONTROLLER NOT FOUND!");

        // When the button label equals the panel's own number text, the button is greyed out and
        // setup stops.
        if (BrowserButtonMessageText != null && vuplexNumberOnPanelController != null && BrowserButtonMessageText.text == vuplexNumberOnPanelController.getVuplexNumberText().text)
        {
            copyBrowserButton.interactable = false;
            BrowserButtonMessageText.color = Color.gray;
            yield break;
        }

        //  Wait longer before accessing destinationWebViewPrefab
        yield return new WaitForSeconds(0.1f);

        if (destinationWebViewPrefab == null)
        {
            // A failed lookup disables the button. Because of that, no click can ever reach a null
            // destination.
            destinationWebViewPrefab = GetCachedWebViewPrefab(destinationVuplexNumber);
            if (destinationWebViewPrefab == null)
            {
                Debug.Log($"Could not find destination CanvasWebViewPrefab with canvasIndexNumber {destinationVuplexNumber}");
                if (copyBrowserButton != null)
                {
                    copyBrowserButton.interactable = false;
                }
                if (BrowserButtonMessageText != null)
                {
                    BrowserButtonMessageText.color = Color.gray;
                }
                yield break;
            }
        }
        yield return new WaitForSeconds(0.1f);
        if (sourceWebViewPrefab == null)
        {
            // Falls back to the nearest panel above this button. If none is found, the setup still
            // continues and only logs an error.
            sourceWebViewPrefab = GetComponentInParent<CanvasWebViewPrefab>();
            if (sourceWebViewPrefab == null)
            {
                Debug.LogError("Source CanvasWebViewPrefab not found in the parent hierarchy.");
            }
        }

        // The true argument also finds a WebSocketTest on an inactive child object.
        sourceWebSocket = sourceWebViewPrefab?.GetComponentInChildren<WebSocketTest>(true);

        if(sourceWebSocket == null)
            Debug.LogError("Source WebSocket not found in the parent hierarchy.");
        else
            sourceWebSocket.OnEnabledChanged += HandleWebSocketStateChange;


        yield return new WaitForSeconds(0.1f);

        // Now destinationWebViewPrefab.WebView should be ready or accessible
        if (destinationWebViewPrefab.WebView != null)
        {
            // Sets a starting restore target in case revert runs before any click has refreshed
            // it.
            previousUrl = destinationWebViewPrefab.WebView.Url;
        }

        yield return new WaitForSeconds(0.1f);

        Debug.Log("CopyVuplexBrowser script finished initialization on " + this.gameObject.name + ".");
    }

    private void OnDestroy()
    {
        if (sourceWebSocket != null)
        {
            sourceWebSocket.OnEnabledChanged -= HandleWebSocketStateChange;
        }
    }

    /// <summary>
    /// Fires only when the socket turns off during an active share. The server broadcasts directly,
    /// while a client asks the server to do it.
    /// </summary>
    private void HandleWebSocketStateChange(bool enabled)
    {
        if (!enabled && isSharing)
        {
            if (isServer)
                RpcRevertUrl();
            else
                CmdRevertUrlForAll();
        }
    }

    private void OnCopyBrowserButtonClicked()
    {  
        // Checked before toggling, so a click while the socket is off leaves isSharing and the
        // button colour unchanged.
        if (sourceWebSocket == null || !sourceWebSocket.isActiveAndEnabled)
        {
            Debug.LogWarning("WebSocket is disabled, cannot share URL.");
            return;
        }

        // The same button starts and stops sharing; red text marks the on state and white marks
        // the off state.
        isSharing = !isSharing;
        UpdateButtonColor(isSharing);

        if (isSharing)
        {
            // Tell everyone to activate the destination browser
            CmdSetDestinationActive(true);

            // Generate custom HTML for the source’s WebSocket
            string wsUrl = sourceWebSocket.fullWebSocketURL;
            // For example, a URL ending in /ws/ws3 gives 3 here. A URL with no digits after ws
            // gives 0.
            int browserIndex = ExtractBrowserIndex(wsUrl);
            string embeddedHtml = GenerateEmbeddedHtml(browserIndex);

            if (!string.IsNullOrEmpty(wsUrl))
            {
                if (destinationWebViewPrefab != null && destinationWebViewPrefab.WebView != null)
                {
                    // Refreshed just before the destination is replaced, so that a later revert
                    // returns to the page shown at this moment.
                    previousUrl = destinationWebViewPrefab.WebView.Url;
                }

                StartCoroutine(WaitAndLoadHtml(embeddedHtml));
            }
            else
            {
                Debug.LogWarning("Source WebSocket URL is empty.");
            }
        }
        else
        {
            // Revert everyone’s destination to whatever they had loaded before
            CmdRevertUrlForAll();
        }
    }

IEnumerator WaitAndLoadHtml(string htmlContent)
{
    // Delays the load so the destination that CmdSetDestinationActive just enabled on every client
    // has time to be ready.
    yield return new WaitForSeconds(2.5f);
    // Sharing stopped during the wait loads nothing.
    if (isSharing)
        CmdLoadHtmlForAllClients(htmlContent);
}

    private int ExtractBrowserIndex(string fullWebSocketURL)
    {
        // Takes the first ws that is followed by digits. In a /ws/ws12 path, the first ws is
        // followed by a slash, so 12 is the value returned.
        Match match = Regex.Match(fullWebSocketURL, @"ws(?<index>\d+)");

        if (match.Success && int.TryParse(match.Groups["index"].Value, out int index))
        {
            return index;
        }

        // No match, or digits too long to fit in an int, both give 0.
        return 0;
    }
    
    private string GenerateEmbeddedHtml(int browserIndex)
    {
        // Literal braces are doubled because this is an interpolated string. Only the relay of the
        // settings and browserIndex are substituted, and IsEmbeddedStreamHtml depends on that.
        return $@"
<!DOCTYPE html>
<html lang='en'>
  <head>
    <meta charset='UTF-8' />
    <meta name='viewport' content='width=device-width, initial-scale=1.0' />
    <title>WebSocket Stream with JWT</title>
    <script src='https://cdn.jsdelivr.net/npm/jsrsasign@10.5.24/lib/jsrsasign-all-min.js'></script>
    <style>
      body, html {{
        margin: 0;
        padding: 0;
        width: 100%;
        height: 100%;
        overflow: hidden;
      }}
      #videoFrame {{
        width: 100%;
        height: 100%;
        object-fit: cover;
        transform: rotate(180deg) scaleX(-1);
      }}
    </style>
  </head>
  <body>
    <img id='videoFrame' alt='Streamed Video' />
    <script>
      const userId = 'demo_user';
      const secretKey = 'YOUR_SECRET_KEY';
      function generateJWT(userId, secretKey) {{
        const header = {{ alg: 'HS256', typ: 'JWT' }};
        const payload = {{ userId: userId }};
        const sHeader = JSON.stringify(header);
        const sPayload = JSON.stringify(payload);
        return KJUR.jws.JWS.sign('HS256', sHeader, sPayload, {{ utf8: secretKey }});
      }}
      const token = generateJWT(userId, secretKey);
      const encodedToken = encodeURIComponent(token);
      const webSocketURL = `{Config.Instance.NetworkSettings.streamRelayUrl}ws{browserIndex}?token=${{encodedToken}}`;
      const signalingServer = new WebSocket(webSocketURL);
      signalingServer.binaryType = 'blob';
      signalingServer.onmessage = (message) => {{
        if (message.data instanceof Blob) {{
          const url = URL.createObjectURL(message.data);
          document.getElementById('videoFrame').src = url;
          setTimeout(() => URL.revokeObjectURL(url), 100);
        }}
      }};
    </script>
  </body>
</html>";
    }

    private void UpdateButtonColor(bool active)
    {
        TextMeshProUGUI buttonText = copyBrowserButton?.GetComponentInChildren<TextMeshProUGUI>();
        if (buttonText != null)
        {
            buttonText.color = active ? Color.red : Color.white;
        }
    }

    /// <summary>
    /// Accepts only the exact page that GenerateEmbeddedHtml would produce for the embedded index.
    /// The regex needs /ws/ws before the digits, so a relay setting that does not end in /ws/ never
    /// matches. For example, a relay ending in /ws/ with index 3 gives /ws/ws3?token=; 3 is then
    /// used to rebuild the page, and the two strings are compared ordinally.
    /// </summary>
    private bool IsEmbeddedStreamHtml(string htmlContent)
    {
        if (string.IsNullOrEmpty(htmlContent))
            return false;

        Match match = Regex.Match(htmlContent, @"/ws/ws(?<index>\d+)\?token=");
        if (!match.Success || !int.TryParse(match.Groups["index"].Value, out int index))
            return false;

        // The rebuild uses this machine's Config, so the server and every client must have the
        // same relay setting for the content to pass.
        return string.Equals(htmlContent, GenerateEmbeddedHtml(index), System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Any client may call this without authority, which is why the server validates the content
    /// before broadcasting it.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdLoadHtmlForAllClients(string htmlContent)
    {
        if (!IsEmbeddedStreamHtml(htmlContent))
        {
            Debug.LogWarning("Rejected HTML content that does not match the embedded stream page.");
            return;
        }
        RpcLoadHtml(htmlContent);
    }

    [Command(requiresAuthority = false)]
    private void CmdRevertUrlForAll()
    {
        RpcRevertUrl();
    }

    [ClientRpc]
    private void RpcLoadHtml(string htmlContent)
    {
        // Checked again on each client, so a client never loads HTML that its own copy of the
        // generator would not produce.
        if (!IsEmbeddedStreamHtml(htmlContent))
            return;

        if (destinationWebViewPrefab?.WebView != null)
        {
            destinationWebViewPrefab.WebView.LoadHtml(htmlContent);
        }
    }
    [ClientRpc]
    private void RpcRevertUrl()
    {
        // Clears the share state on every client, including the one that started it, so all
        // buttons return to white.
        isSharing = false;
        UpdateButtonColor(false);

        // Find the CanvasWebViewPrefabView (Vuplex.WebView.CanvasPointerInputDetector) on children
        Vuplex.WebView.CanvasPointerInputDetector view =
            destinationWebViewPrefab.GetComponentInChildren<Vuplex.WebView.CanvasPointerInputDetector>(true);

        // Find the BrowserPanelButtonController on children
        BrowserPanelButtonController browserPanelButton =
            destinationWebViewPrefab.GetComponentInChildren<BrowserPanelButtonController>(true);

        // Switch the button controller’s visual to “Browser Off”
        if (browserPanelButton != null)
        {
            browserPanelButton.HandleBrowserOffButtonVisual();
        }
        else
        {
            Debug.LogWarning("BrowserPanelButtonController not found in children.");
        }

        if (view != null)
        {
            // Deactivate the GameObject that has the CanvasWebViewPrefabView
            view.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogWarning("CanvasWebViewPrefabView not found in children.");
        }

        // Then load the appropriate URL into the browser session
        if (destinationWebViewPrefab == null || destinationWebViewPrefab.WebView == null)
            return;

        // Each client restores its own recorded URL. If it has none, it falls back to the prefab's
        // initial URL; if both are empty, it loads nothing.
        if (!string.IsNullOrEmpty(previousUrl))
        {
            destinationWebViewPrefab.WebView.LoadUrl(previousUrl);
        }
        else if (!string.IsNullOrEmpty(destinationWebViewPrefab.InitialUrl))
        {
            destinationWebViewPrefab.WebView.LoadUrl(destinationWebViewPrefab.InitialUrl);
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdSetDestinationActive(bool active)
    {
        // This is called on the server, then broadcast to all clients
        RpcSetDestinationActive(active);
    }

    /// <summary>
    /// Runs on every client. It enables the prefab component, switches the button visuals, and
    /// shows or hides the pointer-input view object, all following the same flag.
    /// </summary>
    [ClientRpc]
    private void RpcSetDestinationActive(bool active)
    {
        if (destinationWebViewPrefab != null)
        {
            destinationWebViewPrefab.enabled = active;

            // Find the CanvasWebViewPrefabView on children
            Vuplex.WebView.CanvasPointerInputDetector view =
                destinationWebViewPrefab.GetComponentInChildren<Vuplex.WebView.CanvasPointerInputDetector>(true);

            // Find the BrowserPanelButtonController on children
            BrowserPanelButtonController browserPanelButton =
                destinationWebViewPrefab.GetComponentInChildren<BrowserPanelButtonController>(true);

            // Update the button controller’s visuals
            if (browserPanelButton != null)
            {
                if (active)
                {
                    browserPanelButton.HandleBrowserOnButtonVisual();
                }
                else
                {
                    browserPanelButton.HandleBrowserOffButtonVisual();
                }
            }
            else
            {
                Debug.LogWarning("BrowserPanelButtonController not found in children of destinationWebViewPrefab.");
            }

            // Finally, set the view GameObject active/inactive
            if (view != null)
            {
                view.gameObject.SetActive(active);
            }
            else
            {
                Debug.LogWarning("CanvasWebViewPrefabView not found in children of destinationWebViewPrefab.");
            }
        }
    }

}
