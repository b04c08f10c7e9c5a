/*
 * Lets one player share a scene web browser with everyone else over Mirror networking. Each
 * player's object finds the same scene browser and two buttons. The local player's object loads a
 * start page, hooks URL and message events, and injects a script that reports page and PDF viewer
 * scrolling. Pressing share sends a command that marks this player as sharer on the server. Client
 * RPCs then unfocus the other browsers and swap the buttons. While sharing, the sharer's URL
 * changes and scroll messages go to the server as commands, and RPCs apply them to every other
 * client's browser.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using Mirror;

/// <summary>
/// JsonUtility fills these public fields by name, so they must match the keys type, scrollX and
/// scrollY that the injected script posts through window.vuplex.postMessage. The Serializable
/// attribute is needed for that mapping.
/// </summary>
[System.Serializable]
public class BrowserMessage
{
    public string type;
    public float scrollX;
    public float scrollY;
}

public class BrowserControlShare : NetworkBehaviour
{
    private CanvasWebViewPrefab webViewPrefab;
    private GameObject webViewPrefabObject;
    private GameObject shareButton;
    private GameObject stopButton;

    /// <summary>
    /// Set only on the server inside the commands and copied to clients. Each player's object has
    /// its own copy, so it reflects whether that player started sharing.
    /// </summary>
    [SyncVar]
    private bool isSharingActive = false;

    /// <summary>
    /// Holds the sharer's own identity while sharing and null otherwise. Stopping, URL forwarding
    /// and scroll forwarding all compare it with netIdentity.
    /// </summary>
    [SyncVar]
    private NetworkIdentity sharingPlayer;

    /// <summary>
    /// Runs on every copy of the player object, remote copies included, so each copy holds
    /// references to the same scene browser and buttons. An early return leaves the fields that
    /// follow it null.
    /// </summary>
    void Awake()
    {
        GameObject vuplexBrowserToBeShared = GameObject.Find("VuplexBrowserToBeShared");
        if (vuplexBrowserToBeShared == null)
        {
            Debug.LogError("VuplexToBeShared GameObject not found!");
            return;
        }

        Transform webViewPrefabTransform = vuplexBrowserToBeShared.transform.Find("CanvasWebViewPrefab");
        if (webViewPrefabTransform == null)
        {
            Debug.LogError("CanvasWebViewPrefab GameObject not found!");
            return;
        }

        webViewPrefabObject = webViewPrefabTransform.gameObject;
        webViewPrefab = webViewPrefabObject.GetComponent<CanvasWebViewPrefab>();
        webViewPrefab.enabled = true;
        Debug.Log("WebViewPrefab enabled in Awake.");

        // GameObject.Find only returns active objects. The stop button starts inactive and the share
        // button is hidden while someone shares, so both are looked up through
        // FindInactiveObjectByName instead.
        shareButton = FindInactiveObjectByName("StartBrainstorminngButton");
        stopButton = FindInactiveObjectByName("StopBrainstorminngButton");

        if (shareButton == null || stopButton == null)
        {
            Debug.LogError("ShareButton or StopButton not found!");
            return;
        }
    }

    /// <summary>
    /// Every player object adds listeners, but StartSharing and StopSharing do nothing unless this
    /// is the local player, so only the local player's object sends commands.
    /// </summary>
    void Start()
    {
        shareButton.GetComponent<Button>().onClick.AddListener(StartSharing);
        stopButton.GetComponent<Button>().onClick.AddListener(StopSharing);

        // The scene's browser and buttons are set up once per client, by its own player: a player
        // joining later leaves the page and the buttons shared so far as they are.
        if (isLocalPlayer)
        {
            shareButton.SetActive(true);
            stopButton.SetActive(false);

            StartCoroutine(findWebViewWhileActive());
        }
    }

    System.Collections.IEnumerator findWebViewWhileActive()
    {
        // Yielding the assignment enables the prefab and waits one frame; the extra second gives
        // the prefab time to create its WebView, and WebView is touched only once it exists.
        yield return webViewPrefab.enabled = true; 
        yield return new WaitForSeconds(1);
        yield return new WaitUntil(() => webViewPrefab.WebView != null);

        if (webViewPrefab != null)
        {
            if (webViewPrefab.enabled)
            {
                // Only the local player's object runs this coroutine, so each client loads the
                // start page once and then follows the sharer.
                webViewPrefab.WebView.LoadUrl("https://www.youtube.com");

                Debug.Log("URL loaded in WebView.");

                // These handlers are attached only on the local player's object. They forward
                // anything only while this player is the sharer.
                webViewPrefab.WebView.UrlChanged += OnUrlChanged;
                webViewPrefab.WebView.MessageEmitted += OnMessageEmitted;

                InjectScrollCaptureScript();
                Debug.Log("Injected JavaScript for scroll events.");
            }
            else
            {
                Debug.LogError("WebViewPrefab is not enabled or not found!");
            }
        }
        else
        {
            Debug.LogError("WebViewPrefab is not enabled or not found!");
        }
    }

    /// <summary>
    /// The script posts a JSON message on each window scroll. Once a PDF viewer element is found by
    /// class, it also posts on each scroll of that element, and a MutationObserver catches viewers
    /// added after load. Adding the script to PageLoadScripts makes the WebView run it on the pages
    /// it loads, so the listeners return after navigation. The outerHTML dump goes to the browser
    /// console, not to Unity.
    /// </summary>
    void InjectScrollCaptureScript()
    {
        string js = @"
            (function() {
                function sendScrollMessage(type, scrollX, scrollY) {
                    var message = {type: type, scrollX: scrollX, scrollY: scrollY};
                    window.vuplex.postMessage(JSON.stringify(message));
                }

                // General scroll events
                window.addEventListener('scroll', function() {
                    sendScrollMessage('scroll', window.scrollX, window.scrollY);
                });

                // Log the HTML content to the console
                setTimeout(function() {
                    console.log(document.documentElement.outerHTML);
                }, 2000);

                // PDF viewer scroll events
                function observePDFViewer() {
                    var pdfViewer = document.querySelector('.pdfViewer, .viewer, .pdf-viewer-container,.pdf');
                    if (pdfViewer) {
                        pdfViewer.addEventListener('scroll', function() {
                            sendScrollMessage('pdfScroll', pdfViewer.scrollLeft, pdfViewer.scrollTop);
                        });
                        console.log('PDF viewer scroll event listener added.');
                    }
                }

                // Observe for the PDF viewer to be added to the DOM
                var observer = new MutationObserver(function(mutations) {
                    mutations.forEach(function(mutation) {
                        if (mutation.addedNodes) {
                            for (var i = 0; i < mutation.addedNodes.length; i++) {
                                var node = mutation.addedNodes[i];
                                if (node.querySelector) {
                                    var pdfViewer = node.querySelector('.pdfViewer, .viewer, .pdf-viewer-container,.pdf');
                                    if (pdfViewer) {
                                        console.log('PDF viewer detected in mutation.');
                                        observePDFViewer();
                                    }
                                }
                            }
                        }
                    });
                });

                observer.observe(document.body, { childList: true, subtree: true });
                observePDFViewer();
            })();
        ";
        webViewPrefab.WebView.PageLoadScripts.Add(js);
    }

    /// <summary>
    /// FindObjectsOfTypeAll also lists hidden objects, and the hideFlags check skips any object
    /// with a flag set. The first match wins in whatever order the call returns, so a duplicate
    /// name picks one arbitrarily. Returns null if no object matches.
    /// </summary>
    GameObject FindInactiveObjectByName(string name)
    {
        Transform[] allTransforms = Resources.FindObjectsOfTypeAll<Transform>();
        foreach (Transform transform in allTransforms)
        {
            if (transform.hideFlags == HideFlags.None && transform.name == name)
            {
                return transform.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// The flag check stops this player from starting again while its own sharing is active.
    /// </summary>
    public void StartSharing()
    {
        if (isLocalPlayer && !isSharingActive)
        {
            CmdStartSharing();
        }
    }

    /// <summary>
    /// Only the player who started sharing passes the sharingPlayer check.
    /// </summary>
    public void StopSharing()
    {
        if (isLocalPlayer && isSharingActive && sharingPlayer == netIdentity)
        {
            CmdStopSharing();
        }
    }

    [Command]
    void CmdStartSharing()
    {
        Debug.Log("CmdStartSharing called.");
        isSharingActive = true;
        sharingPlayer = netIdentity;
        RpcLockClientBrowsers(true, sharingPlayer);
        RpcSetButtonsVisibility(true);
    }

    [Command]
    void CmdStopSharing()
    {
        Debug.Log("CmdStopSharing called.");
        isSharingActive = false;
        RpcLockClientBrowsers(false, sharingPlayer);
        RpcSetButtonsVisibility(false);
        // Cleared only after the RPCs are sent, so RpcLockClientBrowsers still receives the
        // sharer's identity.
        sharingPlayer = null;
    }

    void OnUrlChanged(object sender, UrlChangedEventArgs e)
    {
        Debug.Log("URL changed to: " + e.Url);
        if (isLocalPlayer && isSharingActive && sharingPlayer == netIdentity)
        {
            CmdUpdateUrl(e.Url);
        }
    }

    void OnMessageEmitted(object sender, EventArgs<string> e)
    {
        Debug.Log("Message emitted: " + e.Value);
        if (isLocalPlayer && isSharingActive && sharingPlayer == netIdentity)
        {
            // A message from the injected script looks like
            // {"type":"scroll","scrollX":0,"scrollY":480}, which JsonUtility maps into a
            // BrowserMessage.
            BrowserMessage message = JsonUtility.FromJson<BrowserMessage>(e.Value);
            if (message.type == "scroll" || message.type == "pdfScroll")
            {
                Debug.Log($"{message.type} message received: scrollX={message.scrollX}, scrollY={message.scrollY}");
                CmdUpdateScroll(message.type, message.scrollX, message.scrollY);
            }
            else
            {
                Debug.Log("HTML Content: " + e.Value);
            }
        }
    }

    [Command]
    void CmdUpdateUrl(string url)
    {
        Debug.Log("CmdUpdateUrl called with URL: " + url);
        // The server repeats the sharer check, so a command from a player who is not sharing is
        // dropped. Only absolute http or https URLs are passed on.
        if (!isSharingActive || sharingPlayer != netIdentity || !IsWebUrl(url))
        {
            return;
        }
        RpcUpdateUrl(url);
    }

    private static bool IsWebUrl(string url)
    {
        return System.Uri.TryCreate(url, System.UriKind.Absolute, out System.Uri uri)
            && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps);
    }

    [Command]
    void CmdUpdateScroll(string type, float scrollX, float scrollY)
    {
        Debug.Log($"CmdUpdateScroll called with type: {type}, scrollX: {scrollX}, scrollY: {scrollY}");
        // Relays the scroll position unchanged from the server to all clients.
        RpcUpdateScroll(type, scrollX, scrollY);
    }

    [ClientRpc]
    void RpcUpdateUrl(string url)
    {
        Debug.Log("RpcUpdateUrl called with URL: " + url);
        // The sharer's client skips this because its own browser already shows the page. The other
        // clients check the scheme again before loading.
        if (!isLocalPlayer && IsWebUrl(url))
        {
            webViewPrefab.WebView.LoadUrl(url);
        }
    }

    [ClientRpc]
    void RpcUpdateScroll(string type, float scrollX, float scrollY)
    {
        Debug.Log($"RpcUpdateScroll called with type: {type}, scrollX: {scrollX}, scrollY: {scrollY}");
        if (!isLocalPlayer)
        {
            // Applies the position to the first element that matches one of the viewer classes.
            // Nothing happens if the page has no such element.
            if (type == "pdfScroll")
            {
                Debug.Log("Executing JavaScript to scroll PDF viewer to: scrollX=" + scrollX + ", scrollY=" + scrollY);
                // Invariant formatting keeps a dot as the decimal point. Under a comma locale,
                // 12.5 would print as 12,5 and break the numbers in the script. Doubled braces
                // become literal braces in the interpolated string.
                webViewPrefab.WebView.ExecuteJavaScript(System.FormattableString.Invariant($@"
                    var pdfViewer = document.querySelector('.pdfViewer, .viewer, .pdf-viewer-container');
                    if (pdfViewer) {{
                        pdfViewer.scrollLeft = {scrollX};
                        pdfViewer.scrollTop = {scrollY};
                    }}
                "));
            }
            else
            {
                Debug.Log("Executing JavaScript to scroll to: scrollX=" + scrollX + ", scrollY=" + scrollY);
                webViewPrefab.WebView.ExecuteJavaScript(System.FormattableString.Invariant($"window.scrollTo({scrollX}, {scrollY});"));
            }
        }
    }

    [ClientRpc]
    void RpcLockClientBrowsers(bool lockControl, NetworkIdentity sharingPlayer)
    {
        Debug.Log("RpcLockClientBrowsers called with lockControl: " + lockControl);

        // The sharer's browser keeps its focus. Other browsers lose focus while locked and regain
        // it when unlocked. This runs on the sharer's object, which is the local player only on the
        // sharer's own client.
        if (!isLocalPlayer)
        {
            webViewPrefab.WebView.SetFocused(!lockControl);
        }
    }

    [ClientRpc]
    void RpcSetButtonsVisibility(bool sharing)
    {
        Debug.Log("RpcSetButtonsVisibility called with sharing: " + sharing);
        // Runs on every client for the sharer's object. While sharing, the share button is hidden
        // everywhere and the stop button shows only where this is the local player, which is the
        // sharer's own client. When sharing ends, share reappears and stop is hidden on all
        // clients.
        shareButton.SetActive(!sharing);
        stopButton.SetActive(sharing && isLocalPlayer);
    }
}
