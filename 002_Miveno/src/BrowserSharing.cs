using Mirror;
using UnityEngine;
using Vuplex.WebView;
using UnityEngine.UI;

public class BrowserSharing : NetworkBehaviour
{
    // Reference to the CanvasWebViewPrefab component of the second prefab
    private CanvasWebViewPrefab webViewPrefab;

    // Reference to the ShareButton and StopButton GameObjects
    private GameObject shareButton;
    private GameObject stopButton;

    // Flag to indicate if the browser sharing is currently active (initially false)
    [SyncVar]
    private bool isSharingActive;

    [SyncVar]
    private NetworkIdentity sharingPlayer;

    private GameObject canvasWebViewPrefabView;

    void Start()
    {
        // Find the CanvasWebViewPrefabView under the "VuplexBrowserToBeShared" GameObject
        GameObject vuplexBrowserToBeShared = GameObject.Find("VuplexBrowserToBeShared");
        // Any early return here leaves later fields null, and the RPCs then use them unchecked.
        if (vuplexBrowserToBeShared == null)
        {
            Debug.LogError("VuplexToBeShared GameObject not found!");
            return;
        }

        Transform canvasWebViewPrefabTransform = vuplexBrowserToBeShared.transform.Find("CanvasWebViewPrefab");
        if (canvasWebViewPrefabTransform == null)
        {
            Debug.LogError("CanvasWebViewPrefab GameObject not found!");
            return;
        }

        Transform canvasWebViewPrefabViewTransform = canvasWebViewPrefabTransform.Find("CanvasWebViewPrefabView");
        if (canvasWebViewPrefabViewTransform == null)
        {
            Debug.LogError("CanvasWebViewPrefabView GameObject not found!");
            return;
        }

        canvasWebViewPrefabView = canvasWebViewPrefabViewTransform.gameObject;

        CanvasWebViewPrefab[] canvasWebViewPrefabs = FindObjectsOfType<CanvasWebViewPrefab>();
        if (canvasWebViewPrefabs.Length >= 2)
        {
            // Relies on FindObjectsOfType returning the intended browser second; with fewer than
            // two instances, setup stops here.
            webViewPrefab = canvasWebViewPrefabs[1];
            Debug.Log("Second CanvasWebViewPrefab selected.");
        }
        else
        {
            Debug.LogError("Not enough CanvasWebViewPrefab instances found!");
            return;
        }

        webViewPrefab.enabled = true;

        // Find the ShareButton and StopButton under the specified Canvas directly
        shareButton = FindInactiveObjectByName("BrowserShareButton");
        stopButton = FindInactiveObjectByName("BrowserStopShareButton");

        if (shareButton == null || stopButton == null)
        {
            Debug.LogError("ShareButton or StopButton not found!");
            return;
        }

        // Add event listeners for the buttons
        shareButton.GetComponent<Button>().onClick.AddListener(StartSharing);
        stopButton.GetComponent<Button>().onClick.AddListener(StopSharing);

        // Initially hide the StopButton, once per client by its own player: a player joining later
        // leaves the buttons of a running share as they are
        if (isLocalPlayer)
        {
            shareButton.SetActive(true);
            stopButton.SetActive(false);
        }
    }

    private GameObject FindInactiveObjectByName(string name)
    {
        // GameObject.Find skips inactive objects, and the stop button starts hidden (the share button
        // while someone shares), so this searches every loaded Transform instead. The hideFlags
        // check drops hidden internal objects.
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

    public void StartSharing()
    {
        if (isLocalPlayer && !isSharingActive)
        {
            CmdStartSharing();
        }
    }

    public void StopSharing()
    {
        // Only the player who started sharing can stop it; the SyncVars give the local view of
        // that state.
        if (isLocalPlayer && isSharingActive && sharingPlayer == netIdentity)
        {
            CmdStopSharing();
        }
    }

    [Command]
    private void CmdStartSharing()
    {
        Debug.Log("CmdStartSharing called.");
        isSharingActive = true;
        // A Command runs on the server copy of the caller's player object, so netIdentity here
        // identifies the caller.
        sharingPlayer = netIdentity;  // Set the sharing player to the current player
        RpcLockClientBrowsers(true, sharingPlayer);
        RpcSetButtonsVisibility(true);
        RpcUpdateUrl(Config.Instance.NetworkSettings.StreamViewerUrl);
        RpcActivateBrowserShareScript(true, sharingPlayer);
    }

    [Command]
    private void CmdStopSharing()
    {
        Debug.Log("CmdStopSharing called.");
        isSharingActive = false;
        RpcLockClientBrowsers(false, sharingPlayer);
        RpcSetButtonsVisibility(false);
        RpcActivateBrowserShareScript(false, sharingPlayer);
        // Cleared only after the RPCs above, because they take sharingPlayer as an argument and
        // need the current sharer.
        sharingPlayer = null;
        RpcUpdateUrl("https://www.google.com");
    }

    [ClientRpc]
    void RpcUpdateUrl(string url)
    {
        Debug.Log("RpcUpdateUrl called with URL: " + url);
        // Update the web browser URL on all clients except the one that initiated the change
        if (!isLocalPlayer)
        {
            webViewPrefab.WebView.LoadUrl(url);
        }
    }

    [ClientRpc]
    void RpcActivateBrowserShareScript(bool activate, NetworkIdentity sharingPlayer)
    {
        // The streaming script is switched only on the sharer's own client, turning on at start and
        // off at stop.
        if (isLocalPlayer & activate)
        {
            canvasWebViewPrefabView.GetComponent<WebSocketTest>().enabled = activate;
        }

        if (isLocalPlayer && activate == false)
        {
            canvasWebViewPrefabView.GetComponent<WebSocketTest>().enabled = activate;
        }
    }

    [ClientRpc]
    void RpcLockClientBrowsers(bool lockControl, NetworkIdentity sharingPlayer)
    {
        Debug.Log("RpcLockClientBrowsers called with lockControl: " + lockControl);
        // Lock or unlock all clients except the one that initiated the sharing: this runs on the
        // sharer's object, which is the local player only on the sharer's own client.
        if (!isLocalPlayer)
        {
            webViewPrefab.WebView.SetFocused(!lockControl);
        }
    }

    [ClientRpc]
    private void RpcSetButtonsVisibility(bool sharing)
    {
        Debug.Log("RpcSetButtonsVisibility called with sharing: " + sharing);
        // The stop button shows only on the sharer's own client; after a stop everyone gets the
        // share button back. Share and stop are never active together.
        shareButton.SetActive(!sharing);
        stopButton.SetActive(sharing && isLocalPlayer);
    }
}
