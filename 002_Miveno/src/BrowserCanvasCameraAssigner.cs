/*
 * Runs only on the local player's object. It finds six named world-space browser canvases, makes
 * the player's camera their event camera, and watches clicks on their web views. A click on any
 * web view sets a focus flag and blocks player movement input. While that flag is set, a left
 * click outside all six canvases clears it and unblocks input. The camera is assigned through a
 * Command or ClientRpc, and only the copy that holds a camera applies it.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Vuplex.WebView; // Add Vuplex namespace

public class BrowserCanvasCameraAssigner : NetworkBehaviour
{
    /// <summary>
    /// Set only on the local player's object; on remote copies it stays null, so the ClientRpc
    /// changes nothing there.
    /// </summary>
    private Camera playerCamera;
    private Canvas worldCanvas1;
    private Canvas worldCanvas2;
    private Canvas worldCanvas3;
    private Canvas worldCanvas4;
    private Canvas worldCanvas5;
    private Canvas worldCanvas6;
    /// <summary>
    /// Filled only after all six canvases are found, and handlers are subscribed after that, so
    /// Update never reads it while it is null.
    /// </summary>
    private Canvas[] allCanvases;

    private List<CanvasWebViewPrefab> webViewPrefabs = new List<CanvasWebViewPrefab>();
    /// <summary>
    /// Becomes true when a web view is clicked and false after a left click outside every canvas.
    /// </summary>
    private bool vuplexFocused = false;

    void Start()
    {
        if (!isLocalPlayer) return;
 
        if (isLocalPlayer)
        {
            // Finds the camera by its GameObject name, not by the MainCamera tag.
            playerCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
        }

        // The ?. turns a missing object into null, and any missing canvas ends Start before
        // subscribing or assigning the camera.
        worldCanvas1 = GameObject.Find("FirstVuplexBrowserToBeShared")?.GetComponent<Canvas>();
        if (worldCanvas1 == null)
        {
            Debug.LogError("FirstVuplexBrowserToBeShared not found in the scene.");
            return;
        }

        worldCanvas2 = GameObject.Find("SecVuplexBrowserToBeShared")?.GetComponent<Canvas>();
        if (worldCanvas2 == null)
        {
            Debug.LogError("SecVuplexBrowserToBeShared not found in the scene.");
            return;
        }

        worldCanvas3 = GameObject.Find("ThirdVuplexBrowserToBeShared")?.GetComponent<Canvas>();
        if (worldCanvas3 == null)
        {
            Debug.LogError("ThirdVuplexBrowserToBeShared not found in the scene.");
            return;
        }

        worldCanvas4 = GameObject.Find("FourthVuplexBrowserToBeShared")?.GetComponent<Canvas>();
        if (worldCanvas4 == null)
        {
            Debug.LogError("FourthVuplexBrowserToBeShared not found in the scene.");
            return;
        }

        worldCanvas5 = GameObject.Find("FifthVuplexBrowserToBeShared")?.GetComponent<Canvas>();
        if (worldCanvas5 == null)
        {
            Debug.LogError("FifthVuplexBrowserToBeShared not found in the scene.");
            return;
        }

        worldCanvas6 = GameObject.Find("SixthVuplexBrowserToBeShared")?.GetComponent<Canvas>();
        if (worldCanvas6 == null)
        {
            Debug.LogError("SixthVuplexBrowserToBeShared not found in the scene.");
            return;
        }

        allCanvases = new Canvas[] { worldCanvas1, worldCanvas2, worldCanvas3, worldCanvas4, worldCanvas5, worldCanvas6 };

        foreach (var c in allCanvases)
        {
            if (c != null)
            {
                // Passing true also finds web views on inactive children.
                var webViewPrefab = c.GetComponentInChildren<CanvasWebViewPrefab>(true);
                if (webViewPrefab != null)
                {
                    webViewPrefabs.Add(webViewPrefab);
                    webViewPrefab.Clicked += OnVuplexClicked;
                }
            }
        }


        AssignCameraToCanvas();
    }

    void Update()
    {
        if (!isLocalPlayer || !vuplexFocused) return;

        // A left click inside any canvas keeps the focus, so the user can keep working inside the
        // browsers.
        if (Input.GetMouseButtonDown(0))
        {
            bool clickOnCanvas = false;
            foreach (var c in allCanvases)
            {
                if (c != null)
                {
                    RectTransform rt = c.GetComponent<RectTransform>();
                    // Projects the canvas rectangle through the player camera and tests whether
                    // the mouse position falls inside it.
                    if (rt != null && RectTransformUtility.RectangleContainsScreenPoint(rt, Input.mousePosition, playerCamera))
                    {
                        clickOnCanvas = true;
                        break;
                    }
                }
            }

            // Only a click outside all six canvases gives control back to movement.
            if (!clickOnCanvas)
            {
                vuplexFocused = false;
                if (SimplePlayerMovement.Instance != null)
                {
                    SimplePlayerMovement.Instance.BlockAllInput(false);
                }
            }
        }
    }

    private void OnVuplexClicked(object sender, ClickedEventArgs eventArgs)
    {
        vuplexFocused = true;
        if (SimplePlayerMovement.Instance != null)
        {
            SimplePlayerMovement.Instance.BlockAllInput(true);
        }
    }

    /// <summary>
    /// Unsubscribes so the scene's web views, which can outlive this player, do not call a
    /// destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var webViewPrefab in webViewPrefabs)
        {
            if (webViewPrefab != null)
            {
                webViewPrefab.Clicked -= OnVuplexClicked;
            }
        }
    }

    [Command]
    void CmdAssignCameraToCanvas()
    {
        // Runs on the server and sends the assignment to every client.
        RpcAssignCameraToCanvas();
    }

    [ClientRpc]
    void RpcAssignCameraToCanvas()
    {
        // All seven references must be set; remote player copies fail this check because their
        // camera was never found.
        if (playerCamera != null && worldCanvas1 != null && worldCanvas2 != null
            && worldCanvas3 != null && worldCanvas4 != null && worldCanvas5 != null && worldCanvas6 != null)
        {
            worldCanvas1.worldCamera = playerCamera;
            worldCanvas2.worldCamera = playerCamera;
            worldCanvas3.worldCamera = playerCamera;
            worldCanvas4.worldCamera = playerCamera;
            worldCanvas5.worldCamera = playerCamera;
            worldCanvas6.worldCamera = playerCamera;

            Debug.Log("Assigned player camera to world canvas.");
        }
    }

    void AssignCameraToCanvas()
    {
        // A host already runs as the server and sends the ClientRpc itself, while a client asks
        // the server through the Command.
        if (isServer)
        {
            RpcAssignCameraToCanvas();
        }
        else
        {
            CmdAssignCameraToCanvas();
        }
    }
}
