using System;
using _Miveno.Scripts.Whiteboard;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;

/*
 * This script is attached to the "LoadURL" Button prefab.
 * It enables loading a clipboard URL in all browsers for all users.
 */

public class LoadURLforAll : NetworkBehaviour
{
    /// <summary>
    /// The browser this button loads into; found among the parents in Start, so the button must sit
    /// under a CanvasWebViewPrefab.
    /// </summary>
    private CanvasWebViewPrefab canvasWebViewPrefab;
    private BrowserPanelButtonController browserPanelButtonController;
    private Button LoadURLButton;
    private WhiteboardUIPanel whiteboardUIPanel;

    /// <summary>
    /// Supplies the canvas index sent with the relay command; without it the Yes button logs an
    /// error and sends nothing.
    /// </summary>
    private VuplexGroupInfo vuplexGroupInfo;

    [Header("Confirmation Dialog UI")]
    [Tooltip("The parent GameObject of the confirmation dialog.")]
    public GameObject confirmationDialog;
    public GameObject mainUICanvas;
    [Tooltip("The Text component in the confirmation dialog for the confirmation message.")]
    public TextMeshProUGUI confirmationDialogText;
    [Tooltip("The Button for confirming the URL load.")]
    public Button confirmationYesButton;
    [Tooltip("The Button for canceling the URL load.")]
    public Button confirmationNoButton;

    [Tooltip("The Button for toggling private browser URL sharing.")]
    public Toggle TogglePrivateBrowserURLShareButton;

    public Image border;
    public Image background;

    /// <summary>
    /// Runs once per button instance, so the click listener is added only once even if the
    /// Inspector also wires it.
    /// </summary>
    private void Start()
    {
        whiteboardUIPanel = WhiteboardUIPanel.Instance;

        // Get the Button component attached to this GameObject
        LoadURLButton = GetComponent<Button>();

        // Ensure the Button component is not null
        if (LoadURLButton == null)
        {
            Debug.LogError("Button component not found on this GameObject!");
            return;
        }

        Debug.Log("Button initialized on GameObject: " + gameObject.name);

        // Add listener for button click (safety in addition to Inspector wiring)
        LoadURLButton.onClick.AddListener(OnLoadURLForAll);

        // Automatically find the WebView Prefab in the parent
        canvasWebViewPrefab = GetComponentInParent<CanvasWebViewPrefab>(true);

        // A missing browser is only logged; LoadUrl later returns early and WaitAndLoadUrl keeps
        // waiting until one appears.
        if (canvasWebViewPrefab == null)
        {
            Debug.LogError("CanvasWebViewPrefab not found in parent!");
        }

        browserPanelButtonController = GetComponentInParent<BrowserPanelButtonController>(true);

        vuplexGroupInfo = GetComponentInParent<VuplexGroupInfo>(true);

        // Hide confirmation dialog initially
        if (confirmationDialog != null)
        {
            confirmationDialog.SetActive(false);
        }

        // Initialize private browser toggle state visuals and listener
        if (TogglePrivateBrowserURLShareButton != null)
        {
            TogglePrivateBrowserURLShareButton.onValueChanged.AddListener(OnPrivateBrowserToggleChanged);
            // Applied once by hand so the colours match the toggle's starting state, since
            // onValueChanged does not fire for the initial value.
            OnPrivateBrowserToggleChanged(TogglePrivateBrowserURLShareButton.isOn);
        }
    }

    /// <summary>
    /// Check if the URL is valid.
    /// </summary>
    private bool IsValidUrl(string inputUrl, out string fixedUrl)
    {
        // A null input would make fixedUrl null and StartsWith throw, so callers reject null or
        // blank text before calling this.
        fixedUrl = inputUrl?.Trim();

        if (!fixedUrl.StartsWith("http://") && !fixedUrl.StartsWith("https://"))
        {
            fixedUrl = "https://" + fixedUrl;
        }

        return Uri.TryCreate(fixedUrl, UriKind.Absolute, out Uri uriResult)
               && uriResult.Scheme == Uri.UriSchemeHttps;
    }

    /// <summary>
    /// Handle button click event (for all browsers).
    /// </summary>
    public void OnLoadURLForAll()
    {
        Debug.Log("OnLoadURLForAll event triggered");

        // The URL comes from the system clipboard, not a text field, so the user copies it before
        // clicking.
        string clipboardContent = GUIUtility.systemCopyBuffer;

        if (!string.IsNullOrWhiteSpace(clipboardContent) && IsValidUrl(clipboardContent, out string fixedUrl))
        {
            ShowConfirmationDialog(fixedUrl);
        }
        else
        {
            Debug.LogWarning("Clipboard URL is empty or invalid.");
        }
    }

    /// <summary>
    /// Shows the confirmation dialog with the given URL.
    /// </summary>
    private void ShowConfirmationDialog(string url)
    {
        if (confirmationDialog == null || confirmationDialogText == null || confirmationYesButton == null || confirmationNoButton == null)
        {
            Debug.LogError("Confirmation dialog UI is not fully assigned in the Inspector.");
            return;
        }

        // Set the confirmation message
        confirmationDialogText.text = url ?? "";

        // Clear previous listeners
        confirmationYesButton.onClick.RemoveAllListeners();
        // The same dialog buttons are reused for each URL, so old listeners are removed to stop an
        // earlier URL from being sent again.
        confirmationNoButton.onClick.RemoveAllListeners();

        // OnClick event for the Yes button - calls PlayerComponent.CmdRelayLoadUrlToRoom
        confirmationYesButton.onClick.AddListener(() =>
        {
            confirmationDialog.SetActive(false);
            // Both Yes and No restore the main canvas that was hidden when the dialog opened.
            mainUICanvas.SetActive(true);

            // Get the current player component
            var networkPlayer = NetworkClient.connection?.identity?.GetComponent<PlayerComponent>();
            // The relay command must go through the local player's own object, because Mirror
            // commands are sent from objects the client owns.
            if (networkPlayer == null)
            {
                Debug.LogError("[ShowConfirmationDialog] Could not find local PlayerComponent!");
            }
            else if (vuplexGroupInfo == null)
            {
                Debug.LogError("[ShowConfirmationDialog] vuplexGroupInfo is null!");
            }
            else
            {
                // Send to target game object on all clients (via server)
                networkPlayer.CmdRelayLoadUrlToRoom(url, vuplexGroupInfo.canvasIndexNumber, TogglePrivateBrowserURLShareButton.isOn);
            }

            // Reset the private browser toggle
            TogglePrivateBrowserURLShareButton.isOn = false;
            // The toggle is reset after each send, so every shared URL is public unless private
            // mode is chosen again.
            OnPrivateBrowserToggleChanged(false);
        });

        // OnClick event for the No button
        confirmationNoButton.onClick.AddListener(() =>
        {
            confirmationDialog.SetActive(false);
            mainUICanvas.SetActive(true);
            Debug.Log("User canceled loading the URL.");

            // Reset the private browser toggle
            TogglePrivateBrowserURLShareButton.isOn = false;
            OnPrivateBrowserToggleChanged(false);
        });

        // Hide mainUI and show the confirmation dialog
        mainUICanvas.SetActive(false);
        confirmationDialog.SetActive(true);
    }

    /// <summary>
    /// Loads at once and gives up if the WebView does not exist yet; WaitAndLoadUrl waits instead.
    /// </summary>
    public void LoadUrl(string url)
    {
        if (canvasWebViewPrefab == null || canvasWebViewPrefab.WebView == null)
        {
            Debug.LogWarning("WebView not ready, cannot load URL yet.");
            return;
        }
        Debug.Log("Loading URL for everyone : " + url);
        canvasWebViewPrefab.WebView.LoadUrl(url);
    }


    /// <summary>
    /// Runs on each client when the room relay arrives, for a private URL on the sender's client
    /// alone; isPrivate picks the private whiteboard path over the shared browser.
    /// </summary>
    public void OnTargetLoadUrl(string url, bool isPrivate)
    {
        Debug.Log($"[OnTargetLoadUrl] Called on client {gameObject.name} (netId={GetComponent<NetworkIdentity>()?.netId ?? 0}), url={url}, toggleIsOn={TogglePrivateBrowserURLShareButton.isOn}");
    
        if (isPrivate)
        {
            if (whiteboardUIPanel == null)
            {
                // The cached panel may have been null in Start if the singleton was not up yet, so
                // it is looked up again here.
                whiteboardUIPanel = WhiteboardUIPanel.Instance;
            }

            if (whiteboardUIPanel == null)
            {
                Debug.LogError("WhiteboardUIPanel.Instance is null! Cannot load URL to private browser.");
            }
            StartCoroutine(WaitAndLoadUrl(url));
        }
        else
        {
            // Load in the Vuplex browser and activate it if it is deactivated
            Debug.Log($"[OnTargetLoadUrl] Loading in shared Vuplex browser: {url}");

            // Make sure the browser UI is active on all clients
            if (browserPanelButtonController != null)
            {
                // Turning the browser on may be what creates the WebView, so this must come before
                // the wait below.
                browserPanelButtonController.OnBrowserOnButton();
            }
            else
            {
                Debug.LogWarning("browserPanelButtonController is null in TargetLoadUrl");
            }

            // Wait until WebView is actually created before loading the URL
            StartCoroutine(WaitAndLoadUrl(url));
        }
    }
    
    /// <summary>
    /// Waits with no time limit; if no WebView ever appears, the coroutine keeps polling until this
    /// object is disabled or destroyed.
    /// </summary>
    private System.Collections.IEnumerator WaitAndLoadUrl(string url)
    {
        // Wait until WebView exists
        yield return new WaitUntil(() => canvasWebViewPrefab != null && canvasWebViewPrefab.WebView != null);

        // Wait one more frame just to be safe (WebView initialization may take a frame)
        yield return null;

        Debug.Log($"Loading URL after WebView ready: {url}");
        canvasWebViewPrefab.WebView.LoadUrl(url);
    }


    
    /// <summary>
    /// Changes button color based on private browser toggle state.
    /// </summary>
    private void OnPrivateBrowserToggleChanged(bool isOn)
    {
        if (background != null)
        {
            if (isOn)
            {
                // Green shows that private sharing is on.
                background.color = new Color(0.3568628f, 0.6784314f, 0.2313726f); // 5BAD3B
                // The border is only coloured inside the background check, so it must be assigned
                // whenever background is.
                border.color = new Color(0.3568628f, 0.6784314f, 0.2313726f); // 5BAD3B
            }
            else
            {
                // A faint grey shows the default shared mode.
                background.color = new Color(0.8313726f, 0.8313726f, 0.8313726f, 0.09803922f); // D4D4D4 with ~10% opacity
                border.color = new Color(0.8313726f, 0.8313726f, 0.8313726f, 0.09803922f); // D4D4D4 with ~10% opacity
            }
        }
    }
}
