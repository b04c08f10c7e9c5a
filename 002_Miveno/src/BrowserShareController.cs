/*
 * Each player object runs this component to let one player share a stream into one of six in-scene
 * browser panels, which the other clients then show. OnStartClient finds the panels and their
 * share, stop, on and off buttons by name, then wires the scene buttons once, routing every click
 * to whichever controller is the local player. A share click goes from the local controller to the
 * server as a command. The server sets synced state and sends one RPC to all clients to open the
 * stream URL and a targeted RPC to the sharer to enable streaming. Buttons are then redrawn from
 * the state of all controllers.
 */
using Mirror;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuplex.WebView;

public class BrowserShareController : NetworkBehaviour
{
    /// <summary>
    /// Slot of the panel this player shares, or -1 when none; only the server commands write it,
    /// and clients read it through CurrentSharingBrowserIndex.
    /// </summary>
    [SyncVar] private int sharingBrowserIndex = -1;
    /// <summary>
    /// URL the server chose for the share, synced so that a client joining mid-share can open the
    /// same page in OnStartClient.
    /// </summary>
    [SyncVar] private string currentUrl = "";


    /// <summary>
    /// Every change runs OnIsSharingChanged on each client, which redraws the scene-wide share and
    /// stop buttons.
    /// </summary>
    [SyncVar(hook = nameof(OnIsSharingChanged))]
    private bool isSharing;

    /// <summary>
    /// Static, so it is shared by every controller instance; the scene buttons get one listener set
    /// per scene, not one per player object.
    /// </summary>
    private static bool listenersRegistered = false;

    /// <summary>
    /// The on button the listeners went to; after a scene reload it is destroyed, and the new scene's buttons
    /// need listeners again.
    /// </summary>
    private static GameObject listenersRegisteredOn;

    /// <summary>
    /// Position in this array is the panel slot; the same index selects the matching share, stop,
    /// on and off button and the stopper, prefab and URL arrays.
    /// </summary>
    private string[] browserNames = {
        "FirstVuplexBrowserToBeShared",
        "SecVuplexBrowserToBeShared",
        "ThirdVuplexBrowserToBeShared",
        "FourthVuplexBrowserToBeShared",
        "FifthVuplexBrowserToBeShared",
        "SixthVuplexBrowserToBeShared"
    };

    private GameObject[] shareButtons;
    private GameObject[] stopButtons;
    private GameObject[] onButtons;
    private GameObject[] offButtons;
    /// <summary>
    /// Holds the prefab returned by the last activation of each slot; it is null when a slot was
    /// never turned on or was turned off, and the reset RPC then skips that slot.
    /// </summary>
    private CanvasWebViewPrefab[] webViewPrefabs;
    private VuplexBrowserStartupStopper[] stoppers;
    /// <summary>
    /// Start URLs read from each live prefab in OnStartClient; the reset RPC and activation without
    /// an override fall back to these.
    /// </summary>
    private string[] initialUrls;

    #region Accessors

    /// <summary>
    /// Other instances read these in RefreshButtonVisibility to find which player, if any, is
    /// sharing.
    /// </summary>
    public bool IsCurrentlySharing => isSharing;
    public int CurrentSharingBrowserIndex => sharingBrowserIndex;

    #endregion

    #region UNITY LIFECYCLE

    /// <summary>
    /// Runs on every client for every player object, local or remote, so each instance builds its
    /// own copies of the button and panel arrays, all pointing at the same scene objects.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        Debug.Log($"[BrowserShare] OnStartClient called. netId={netId} isLocalPlayer={isLocalPlayer} hasAuthority={hasAuthority}");

        // Share and on buttons are hidden while a panel is shared or on, when a player may join,
        // and GameObject.Find skips inactive objects, so all buttons need the search over all
        // loaded transforms.
        shareButtons = new GameObject[] {
            FindInactiveObjectByName("FirstBrowserShareButton"),
            FindInactiveObjectByName("SecBrowserShareButton"),
            FindInactiveObjectByName("ThirdBrowserShareButton"),
            FindInactiveObjectByName("FourthBrowserShareButton"),
            FindInactiveObjectByName("FifthBrowserShareButton"),
            FindInactiveObjectByName("SixthBrowserShareButton")
        };

        stopButtons = new GameObject[] {
            FindInactiveObjectByName("FirstBrowserStopShareButton"),
            FindInactiveObjectByName("SecBrowserStopShareButton"),
            FindInactiveObjectByName("ThirdBrowserStopShareButton"),
            FindInactiveObjectByName("FourthBrowserStopShareButton"),
            FindInactiveObjectByName("FifthBrowserStopShareButton"),
            FindInactiveObjectByName("SixthBrowserStopShareButton")
        };

        onButtons = new GameObject[] {
            FindInactiveObjectByName("FirstBrowserOnButton"),
            FindInactiveObjectByName("SecBrowserOnButton"),
            FindInactiveObjectByName("ThirdBrowserOnButton"),
            FindInactiveObjectByName("FourthBrowserOnButton"),
            FindInactiveObjectByName("FifthBrowserOnButton"),
            FindInactiveObjectByName("SixthBrowserOnButton")
        };

        offButtons = new GameObject[] {
            FindInactiveObjectByName("FirstBrowserOffButton"),
            FindInactiveObjectByName("SecBrowserOffButton"),
            FindInactiveObjectByName("ThirdBrowserOffButton"),
            FindInactiveObjectByName("FourthBrowserOffButton"),
            FindInactiveObjectByName("FifthBrowserOffButton"),
            FindInactiveObjectByName("SixthBrowserOffButton")
        };

        for (int i = 0; i < shareButtons.Length; i++)
        {
            Debug.Log($"[BrowserShare] shareButtons[{i}] = {(shareButtons[i] != null ? shareButtons[i].name : "NULL")}");
            Debug.Log($"[BrowserShare] stopButtons[{i}] = {(stopButtons[i] != null ? stopButtons[i].name : "NULL")}");
        }

        // All per-slot arrays are sized from the share buttons, six here, so each index lines up
        // with browserNames.
        webViewPrefabs = new CanvasWebViewPrefab[shareButtons.Length];
        stoppers = new VuplexBrowserStartupStopper[shareButtons.Length];
        initialUrls = new string[shareButtons.Length];

        for (int i = 0; i < shareButtons.Length; i++)
        {
            if (i < browserNames.Length)
            {
                // GameObject.Find only returns active objects, so a panel root that is inactive
                // here leaves its stopper null, and SetBrowserActiveLocal then ignores that slot.
                GameObject browserGO = GameObject.Find(browserNames[i]);
                if (browserGO != null)
                {
                    stoppers[i] = browserGO.GetComponent<VuplexBrowserStartupStopper>();
                    // With a stopper, its LivePrefab is used; without one, the prefab is searched
                    // for among all children, including inactive ones.
                    CanvasWebViewPrefab livePrefab = stoppers[i] != null ? stoppers[i].LivePrefab : browserGO.GetComponentInChildren<CanvasWebViewPrefab>(true);
                    if (livePrefab != null)
                    {
                        // Read before any share loads another page, so this is the panel's own
                        // start page.
                        initialUrls[i] = livePrefab.InitialUrl;
                    }
                    Debug.Log($"[BrowserShare] stoppers[{i}] = {(stoppers[i] != null ? "FOUND" : "NULL")} for {browserNames[i]}, initialUrl={initialUrls[i]}");
                }
                else
                {
                    Debug.LogWarning($"[BrowserShare] {browserNames[i]} GameObject not found!");
                }
            }
        }

        // The second check reruns registration after a scene reload: Unity's == null is true for
        // the destroyed on button of the old scene.
        if (!listenersRegistered || listenersRegisteredOn == null)
        {
            for (int i = 0; i < shareButtons.Length; i++)
            {
                if (shareButtons[i] == null)
                {
                    Debug.LogError($"[BrowserShare] shareButtons[{i}] is null, skipping listener setup");
                    continue;
                }

                // A copy per iteration is needed because the lambdas would otherwise all capture
                // the single loop variable i and see its final value, six.
                int index = i;

                shareButtons[i].GetComponent<Button>().onClick.AddListener(() =>
                {
                    // The first controller to reach this code may belong to a remote player, so
                    // each click looks up the local player's controller at press time instead of
                    // using this instance.
                    BrowserShareController localController = FindLocalPlayerController();
                    if (localController != null) localController.OnStartButtonPress(index);
                });

                if (stopButtons[i] != null)
                {
                    stopButtons[i].GetComponent<Button>().onClick.AddListener(() =>
                    {
                        BrowserShareController localController = FindLocalPlayerController();
                        if (localController != null) localController.OnStopButtonPress(index);
                    });
                }

                Debug.Log($"[BrowserShare] Listeners added for button index {i}");
            }

            for (int i = 0; i < onButtons.Length; i++)
            {
                int index = i;
                if (onButtons[i] != null)
                {
                    onButtons[i].GetComponent<Button>().onClick.AddListener(() =>
                    {
                        BrowserShareController localController = FindLocalPlayerController();
                        if (localController != null) localController.OnBrowserOnButtonPress(index);
                    });
                }
                if (offButtons[i] != null)
                {
                    offButtons[i].GetComponent<Button>().onClick.AddListener(() =>
                    {
                        BrowserShareController localController = FindLocalPlayerController();
                        if (localController != null) localController.OnBrowserOffButtonPress(index);
                    });
                }
            }

            listenersRegistered = true;
            // If slot 0 has no on button, this stays null and the next controller's OnStartClient
            // registers a second set of listeners.
            listenersRegisteredOn = onButtons[0];
            Debug.Log($"[BrowserShare] Listeners registered for {shareButtons.Length} buttons (first time).");
        }
        else
        {
            Debug.Log("[BrowserShare] Listeners already registered, skipping.");
        }

        // Catches a client up after it joins mid-share: the remote sharer's synced state already
        // says sharing, so that panel is opened on currentUrl. The sharer's own client is
        // excluded, matching RpcLoadUrlOnBrowser.
        if (isSharing && sharingBrowserIndex >= 0 && sharingBrowserIndex < browserNames.Length && !isLocalPlayer)
        {
            SetBrowserActiveLocal(sharingBrowserIndex, true, currentUrl);
        }

        // Runs for each controller that starts, so the last one to start settles the buttons from
        // the state of all controllers present.
        RefreshButtonVisibility();
    }

    #endregion

    #region USER INPUT

    public void OnStartButtonPress(int browserIndex)
    {
        Debug.Log($"[BrowserShare] OnStartButtonPress called. browserIndex={browserIndex} isLocalPlayer={isLocalPlayer} hasAuthority={hasAuthority} netId={netId}");
        // Only the local player's object may send commands; the listeners always route here
        // through FindLocalPlayerController.
        if (isLocalPlayer)
        {
            Debug.Log($"[BrowserShare] isLocalPlayer=true → sending CmdStartSharing({browserIndex})");
            CmdStartSharing(browserIndex);
        }
        else
        {
            Debug.Log($"[BrowserShare] isLocalPlayer=false → SKIPPING (this instance does not own the local player)");
        }
    }

    public void OnStopButtonPress(int browserIndex)
    {
        Debug.Log($"[BrowserShare] OnStopButtonPress called. browserIndex={browserIndex} isLocalPlayer={isLocalPlayer} netId={netId}");

        if (isLocalPlayer)
        {
            Debug.Log($"[BrowserShare] isLocalPlayer=true → sending CmdStopSharing({browserIndex})");
            CmdStopSharing(browserIndex);
        }
    }

    /// <summary>
    /// Restores the idle layout, with every share button shown and every stop button hidden; it is
    /// used when no controller reports sharing.
    /// </summary>
    private void ReactivateAllShareButtons()
    {
        for (int i = 0; i < shareButtons.Length; i++)
        {
            if (shareButtons[i] != null) shareButtons[i].SetActive(true);
            if (stopButtons[i] != null) stopButtons[i].SetActive(false);
        }
    }

    public void OnBrowserOnButtonPress(int browserIndex)
    {
        // On and off act on this client only; nothing is sent to the server or to other players.
        if (!isLocalPlayer) return;
        SetBrowserActiveLocal(browserIndex, true);
    }

    public void OnBrowserOffButtonPress(int browserIndex)
    {
        if (!isLocalPlayer) return;
        SetBrowserActiveLocal(browserIndex, false);
    }

    /// <summary>
    /// Ignores bad slots and slots without a stopper. Turning on is finished later by a coroutine,
    /// while turning off takes effect at once and clears the stored prefab. urlOverride, when set,
    /// replaces the start URL.
    /// </summary>
    private void SetBrowserActiveLocal(int browserIndex, bool active, string urlOverride = null)
    {
        if (browserIndex < 0 || browserIndex >= browserNames.Length) return;
        if (stoppers == null || browserIndex >= stoppers.Length) return;
        VuplexBrowserStartupStopper stopper = stoppers[browserIndex];
        if (stopper == null) return;

        if (active)
        {
            StartCoroutine(ActivateAndConfigureCoroutine(browserIndex, urlOverride));
        }
        else
        {
            stopper.Deactivate();
            webViewPrefabs[browserIndex] = null;
        }

        // Runs in both directions, so the on and off buttons swap one frame after the panel state
        // changes.
        StartCoroutine(SwapToggleButtonsNextFrame(browserIndex, active));
    }

    /// <summary>
    /// Asks the stopper for a live prefab, prepares its streaming component and waits for the web
    /// view to finish starting, then loads the URL and updates the panel's own button state.
    /// </summary>
    private IEnumerator ActivateAndConfigureCoroutine(int browserIndex, string urlOverride)
    {
        VuplexBrowserStartupStopper stopper = stoppers[browserIndex];
        CanvasWebViewPrefab prefab = stopper.Activate();
        // Stored before the null check, so a failed activation leaves the slot null.
        webViewPrefabs[browserIndex] = prefab;
        if (prefab == null) yield break;

        Transform webViewView = prefab.transform.Find("CanvasWebViewPrefabView");
        if (webViewView != null)
        {
            WebSocketTest test = webViewView.GetComponent<WebSocketTest>();
            if (test == null) test = webViewView.gameObject.AddComponent<WebSocketTest>();
            test.sourceImage = webViewView.GetComponent<RawImage>();
            test.webSocketBaseURL = Config.Instance.NetworkSettings.streamRelayUrl;
            test.wsPath = "ws1";
            // Added and configured here but kept disabled; only TargetActivateWebSocketTest turns
            // it on, and only on the sharer's client.
            test.enabled = false;
        }

        Task initTask = prefab.WaitUntilInitialized();
        while (!initTask.IsCompleted) yield return null;
        // Stops if the prefab was destroyed or the stopper now holds a different one while this
        // was waiting, for example after an off press and a new on press.
        if (prefab == null || stopper.LivePrefab != prefab) yield break;

        CanvasPointerInputDetector detector = prefab.GetComponentInChildren<CanvasPointerInputDetector>(true);
        if (detector != null && detector.GetComponent<BrowserMovementBlocker>() == null)
        {
            detector.gameObject.AddComponent<BrowserMovementBlocker>();
        }

        if (prefab.WebView != null && !prefab.WebView.IsDisposed)
        {
            // Example: a viewer opening slot 2 with the stream URL loads that URL, while an on
            // press passes no override and loads the slot's start URL, or about:blank if none was
            // read.
            string urlToLoad = !string.IsNullOrEmpty(urlOverride) ? urlOverride : GetInitialUrl(browserIndex);
            prefab.WebView.LoadUrl(urlToLoad);
        }

        BrowserPanelButtonController panelButtonController = prefab.GetComponentInChildren<BrowserPanelButtonController>(true);
        if (panelButtonController != null)
        {
            panelButtonController.HandleBrowserOnButtonVisual();
        }
    }

    private IEnumerator SwapToggleButtonsNextFrame(int browserIndex, bool active)
    {
        // Waits one frame before swapping, so the on and off buttons change on the frame after the
        // click that triggered them.
        yield return null;
        if (onButtons != null && browserIndex < onButtons.Length && onButtons[browserIndex] != null)
        {
            // The on button is shown when the panel is off and hidden when it is on, and the off
            // button is the reverse.
            onButtons[browserIndex].SetActive(!active);
        }
        if (offButtons != null && browserIndex < offButtons.Length && offButtons[browserIndex] != null)
        {
            offButtons[browserIndex].SetActive(active);
        }
    }

    private string GetInitialUrl(int browserIndex)
    {
        // Example: slot 7, or a slot whose start URL was empty or unread, returns about:blank.
        if (initialUrls != null && browserIndex >= 0 && browserIndex < initialUrls.Length && !string.IsNullOrEmpty(initialUrls[browserIndex]))
        {
            return initialUrls[browserIndex];
        }
        return "about:blank";
    }

    private static BrowserShareController FindLocalPlayerController()
    {
        // Scans every controller in the scene on each call; at most one has isLocalPlayer set on a
        // client, and null is returned on a server with no local player.
        BrowserShareController[] all = FindObjectsOfType<BrowserShareController>();
        foreach (BrowserShareController c in all)
        {
            if (c.isLocalPlayer) return c;
        }
        return null;
    }

    private GameObject FindInactiveObjectByName(string name)
    {
        // Resources.FindObjectsOfTypeAll includes inactive objects; the HideFlags.None filter
        // drops hidden objects, and the first name match is returned.
        Transform[] allTransforms = Resources.FindObjectsOfTypeAll<Transform>();
        foreach (Transform trans in allTransforms)
        {
            if (trans.hideFlags == HideFlags.None && trans.name == name)
            {
                return trans.gameObject;
            }
        }
        return null;
    }
    #endregion

    #region SERVER

    /// <summary>
    /// Runs on the server for the player who clicked; Mirror fills sender with that player's
    /// connection.
    /// </summary>
    [Command]
    private void CmdStartSharing(int browserIndex, NetworkConnectionToClient sender = null)
    {
        Debug.Log($"[BrowserShare][SERVER] CmdStartSharing arrived. browserIndex={browserIndex} sender.connectionId={sender?.connectionId}");

        sharingBrowserIndex = browserIndex;
        // The URL comes from the config, not from the client, so every viewer is given the same
        // stream page.
        currentUrl = Config.Instance.NetworkSettings.StreamViewerUrl;

        isSharing = true;

        // Sent to every client on this player object; viewers open the panel on the URL, while the
        // sharer's client returns early.
        RpcLoadUrlOnBrowser(browserIndex, currentUrl);
        // Reaches only the clicking player's client, enabling the streaming component it prepared
        // when the panel was turned on.
        TargetActivateWebSocketTest(sender, browserIndex);

        Debug.Log($"[BrowserShare][SERVER] CmdStartSharing completed. TargetRpc + RpcLoadUrl dispatched.");
    }

    [Command]
    private void CmdStopSharing(int browserIndex, NetworkConnectionToClient sender = null)
    {
        Debug.Log($"[BrowserShare][SERVER] CmdStopSharing arrived. browserIndex={browserIndex} sender.connectionId={sender?.connectionId}");

        // Uses the stored slot, read before it is cleared to -1 below, while the targeted RPC uses
        // the index the client sent.
        RpcResetBrowserToInitialUrl(sharingBrowserIndex);

        currentUrl = "";
        // Setting this to false fires the hook on every client, which restores the share buttons
        // when no other controller is sharing.
        isSharing = false;
        sharingBrowserIndex = -1;

        TargetDeactivateWebSocketTest(sender, browserIndex);

        Debug.Log($"[BrowserShare][SERVER] CmdStopSharing completed.");
    }

    #endregion

    #region RPC

    [ClientRpc]
    private void RpcLoadUrlOnBrowser(int browserIndex, string url)
    {
        Debug.Log($"[BrowserShare][CLIENT] RpcLoadUrlOnBrowser received. browserIndex={browserIndex} url={url} isLocalPlayer={isLocalPlayer}");

        if (stoppers == null) return;
        
        // The sharer's own client does nothing here; its panel is driven by its own clicks and by
        // TargetActivateWebSocketTest.
        if (isLocalPlayer) return;
        
        if (browserIndex >= 0 && browserIndex < stoppers.Length && stoppers[browserIndex] != null)
        {
            SetBrowserActiveLocal(browserIndex, true, url);
            Debug.Log($"[BrowserShare][CLIENT] Activated and loaded URL '{url}' on browser index {browserIndex}");
        }
    }

    [ClientRpc]
    private void RpcResetBrowserToInitialUrl(int browserIndex)
    {
        // Slots that were never opened or were turned off on this client have no stored prefab, so
        // nothing is reloaded there.
        if (webViewPrefabs == null) return;
        
        if (isLocalPlayer)
        {
            return;
        }

        if (browserIndex >= 0 && browserIndex < webViewPrefabs.Length)
        {
            CanvasWebViewPrefab prefab = webViewPrefabs[browserIndex];
            if (prefab != null && prefab.WebView != null && !prefab.WebView.IsDisposed)
            {
                string initialUrl = GetInitialUrl(browserIndex);
                // The page goes back to the start URL, but the panel stays on.
                prefab.WebView.LoadUrl(initialUrl);
                Debug.Log($"[BrowserShare][CLIENT] Reset browser {browserIndex} to initial URL '{initialUrl}'");
            }
        }
    }

    /// <summary>
    /// Mirror sends this only to the target connection. browserIndex must be 0 to 5, since
    /// browserNames is indexed before any check.
    /// </summary>
    [TargetRpc]
    private void TargetActivateWebSocketTest(NetworkConnection target, int browserIndex)
    {
        Debug.Log($"[BrowserShare][CLIENT] TargetActivateWebSocketTest RECEIVED. browserIndex={browserIndex}");

        GameObject browserGO = GameObject.Find(browserNames[browserIndex]);
        Debug.Log($"[BrowserShare][CLIENT] GameObject.Find('{browserNames[browserIndex]}') = {(browserGO != null ? browserGO.name : "NULL")}");

        if (browserGO != null)
        {
            // The streaming component is found by the fixed child path CanvasWebViewPrefab and
            // then CanvasWebViewPrefabView under the panel root; each missing step is logged and
            // nothing changes.
            Transform prefabTransform = browserGO.transform.Find("CanvasWebViewPrefab");
            if (prefabTransform != null)
            {
                Transform webViewView = prefabTransform.transform.Find("CanvasWebViewPrefabView");
                if (webViewView != null)
                {
                    WebSocketTest test = webViewView.GetComponent<WebSocketTest>();
                    if (test != null)
                    {
                        test.enabled = true;
                        Debug.Log($"[BrowserShare][CLIENT] WebSocketTest.enabled set to TRUE.");
                    }
                    else
                    {
                        Debug.LogError($"[BrowserShare][CLIENT] WebSocketTest component not found on CanvasWebViewPrefabView.");
                    }
                }
                else
                {
                    Debug.LogError($"[BrowserShare][CLIENT] CanvasWebViewPrefabView not found.");
                }
            }
            else
            {
                Debug.LogError($"[BrowserShare][CLIENT] CanvasWebViewPrefab not found.");
            }
        }
        else
        {
            Debug.LogError($"[BrowserShare][CLIENT] {browserNames[browserIndex]} object not found in the scene.");
        }
    }

    /// <summary>
    /// Mirrors TargetActivateWebSocketTest on the same child path, turning the streaming component
    /// off on the stopping player's client.
    /// </summary>
    [TargetRpc]
    private void TargetDeactivateWebSocketTest(NetworkConnection target, int browserIndex)
    {
        Debug.Log($"[BrowserShare][CLIENT] TargetDeactivateWebSocketTest RECEIVED. browserIndex={browserIndex}");

        GameObject browserGO = GameObject.Find(browserNames[browserIndex]);

        if (browserGO != null)
        {
            Transform prefabTransform = browserGO.transform.Find("CanvasWebViewPrefab");
            if (prefabTransform != null)
            {
                Transform webViewView = prefabTransform.transform.Find("CanvasWebViewPrefabView");
                if (webViewView != null)
                {
                    WebSocketTest test = webViewView.GetComponent<WebSocketTest>();
                    if (test != null)
                    {
                        test.enabled = false;
                        Debug.Log($"[BrowserShare][CLIENT] WebSocketTest.enabled set to FALSE.");
                    }
                    else
                    {
                        Debug.LogError($"[BrowserShare][CLIENT] WebSocketTest component not found.");
                    }
                }
                else
                {
                    Debug.LogError($"[BrowserShare][CLIENT] CanvasWebViewPrefabView not found.");
                }
            }
            else
            {
                Debug.LogError($"[BrowserShare][CLIENT] CanvasWebViewPrefab not found.");
            }
        }
        else
        {
            Debug.LogError($"[BrowserShare][CLIENT] {browserNames[browserIndex]} object not found in the scene.");
        }
    }

    #endregion

    #region HOOKS

    /// <summary>
    /// Only redraws the buttons; panel activation is handled by the RPCs, not by this hook.
    /// </summary>
    private void OnIsSharingChanged(bool oldValue, bool newValue)
    {
        Debug.Log($"[BrowserShare] OnIsSharingChanged: {oldValue} -> {newValue}, isLocalPlayer={isLocalPlayer}");
        RefreshButtonVisibility();
    }

    private void RefreshButtonVisibility()
    {
        if (shareButtons == null || stopButtons == null) return;

        bool anySharing = false;
        bool isLocalPlayerSharing = false;
        int activeSharingIndex = -1;

        // Button state depends on every player object, not just this one, so each redraw scans
        // them all.
        BrowserShareController[] allControllers = FindObjectsOfType<BrowserShareController>();
        foreach (BrowserShareController ctrl in allControllers)
        {
            if (ctrl.IsCurrentlySharing)
            {
                anySharing = true;
                activeSharingIndex = ctrl.CurrentSharingBrowserIndex;
                if (ctrl.isLocalPlayer)
                {
                    isLocalPlayerSharing = true;
                }
                // Only the first sharing controller found counts; if more than one were sharing,
                // the others would be ignored here.
                break;
            }
        }

        if (anySharing)
        {
            for (int i = 0; i < shareButtons.Length; i++)
            {
                if (shareButtons[i] != null) shareButtons[i].SetActive(false);
                // Example: if the local player shares slot 3, every share button hides and only
                // stop button 3 shows on that client, while other clients hide all share and stop
                // buttons.
                if (stopButtons[i] != null) stopButtons[i].SetActive(isLocalPlayerSharing && i == activeSharingIndex);
            }
        }
        else
        {
            ReactivateAllShareButtons();
        }
    }
    #endregion
}
