/*
 * Connects a browser toolbar's buttons to the web view of a CanvasWebViewPrefab. It handles typed
 * URLs, back, forward, reload and fixed quick-access pages, and toggles between a stream viewer
 * and the page that was open before it. It also switches a WebSocketTest component on and off.
 * Start checks part of the Inspector wiring and then registers every click handler. Two private
 * flags decide which way each toggle goes next.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using TMPro;
using UnityEngine.Networking;
using System.Threading.Tasks;



public class BrowserButtonsController : MonoBehaviour
{
    /// <summary>
    /// Only the first instance that runs Awake assigns this, and nothing here resets it, so later
    /// instances leave it unchanged.
    /// </summary>
    public static BrowserButtonsController Instance;

    [SerializeField] private Button BrowserEasyAccessMoodle;
    [SerializeField] private Button BrowserEasyAccessMath;
    public Button BrowserGoButton;
    public Button BrowserBackButton;
    public Button BrowserAnsehenButton;
    public Button BrowserForwardButton;
    public Button BrowserRefreshButton;
    [SerializeField] private Button BrowserBookmarkButton;
    public Button BrowserShareButton;
    public CanvasWebViewPrefab webBrowser;
    public TMP_InputField BrowserInputField;
    [SerializeField]
    private WebSocketTest WebSocket;
    /// <summary>
    /// This flag, not the component's own enabled state, decides which way the next share click
    /// toggles the WebSocket component; both begin as off.
    /// </summary>
    private bool isSharing = false;

    /// <summary>
    /// Shown while the stream viewer is open; hideImage is shown after the user returns to the
    /// earlier page.
    /// </summary>
    public Sprite eyeImage;
    public Sprite hideImage;

    public Sprite shareImage;
    public Sprite stopShareImage; 
    private string mathQuickAccessURL = "https://phet.colorado.edu/en/simulations/filter?subjects=biology,math-and-statistics&type=html";
    private string moodleQuickAccessURL = "https://moodle.school.example";
    private string BrowserlesezeichenURL = "https://classroom.school.example/download/mobile/";
    /// <summary>
    /// Holds the page that was open when the stream viewer opened, so the next Ansehen click can
    /// reload it.
    /// </summary>
    private string prevUrl;
    /// <summary>
    /// Starts true, so the first Ansehen click opens the viewer rather than closing it.
    /// </summary>
    private bool streamViewerClosed = true; 

    /// <summary>
    /// The first toolbar, the shared browser's (awake from the room's start), stays the instance;
    /// the panels' toolbars come and go with their browsers.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Brings the browser, with the file just loaded, to the user (AssetLibraryObject opens a
    /// linked file, then calls this): its panel moves in front of the user's camera.
    /// </summary>
    public void OnTransferButtonClicked()
    {
        Transform view = Camera.main.transform;
        // Moves the whole parent Canvas, not just the web view, 2 units along the camera's forward
        // axis and turns it to match the camera; a camera at (0, 1.6, 0) facing +z puts the panel
        // at (0, 1.6, 2).
        webBrowser.GetComponentInParent<Canvas>().transform.SetPositionAndRotation(view.position + view.forward * 2f, view.rotation);
    }

    void Start()
    {
        Debug.Log(this.name);
        // Check whether the input fields are assigned in the Inspector
        if (BrowserForwardButton == null)
        {
            Debug.LogError("Browser Forward Button not found!");
            return;
        }

        if (BrowserRefreshButton == null)
        {
            Debug.LogError("Browser Refresh Button not found!");
            return;
        }

        if (BrowserEasyAccessMath == null)
        {
            Debug.LogError("BrowserEasyAccessMath Input Field not found!");
            return;
        }

        if (BrowserEasyAccessMoodle == null)
        {
            Debug.LogError("BrowserEasyAccessMoodle Input Field not found!");
            return;
        }

        if (BrowserShareButton == null)
        {
            Debug.LogError("Browser Share Button not found!");
            return;
        }



        // Attach the methods to the buttons
        BrowserGoButton.onClick.AddListener(OnGoButtonClick);
        // CanGoBack and CanGoForward return tasks, so these lambdas await them and the click
        // handler returns before the history check finishes.
        BrowserBackButton.onClick.AddListener(async () => await OnBackButtonClick());
        BrowserForwardButton.onClick.AddListener(async () => await OnForwardButtonClick());
        BrowserRefreshButton.onClick.AddListener(OnRefreshButtonClick);
        BrowserEasyAccessMath.onClick.AddListener(OnBrowserEasyAccessMath);
        BrowserEasyAccessMoodle.onClick.AddListener(OnBrowserEasyAccessMoodle);
        BrowserShareButton.onClick.AddListener((OnBrowserShareClick));
        BrowserBookmarkButton.onClick.AddListener((OnBrowserBookmarkClicked));
        // The Ansehen button is optional, so only toolbars that have one get the stream-viewer
        // toggle.
        if(BrowserAnsehenButton != null) 
        {
            BrowserAnsehenButton.onClick.AddListener((OnBrowserAnsehenClick));
        }
    }
    void OnBrowserBookmarkClicked()
    {
        webBrowser.WebView.LoadUrl(BrowserlesezeichenURL);
    }
    void OnBrowserAnsehenClick()
    {
        if (streamViewerClosed)
        {
            // The current URL is saved before the viewer URL replaces it.
            prevUrl = webBrowser.WebView.Url;
            webBrowser.WebView.LoadUrl(Config.Instance.NetworkSettings.StreamViewerUrl); 
            BrowserAnsehenButton.image.sprite = eyeImage;
            streamViewerClosed = false; 
        }
        else
        {
            // Loads a fixed page instead when no previous URL was recorded.
            if (prevUrl != null)
            {
                webBrowser.WebView.LoadUrl(prevUrl); 
            }
            else
            {
                webBrowser.WebView.LoadUrl("https://www.google.com"); 
            }
            BrowserAnsehenButton.image.sprite = hideImage;
            streamViewerClosed = true; 
        }
    }
    void OnBrowserShareClick()
    {
        // Flipping enabled makes Unity call the component's OnEnable or OnDisable.
        if (isSharing)
        {
            WebSocket.enabled = false;
            isSharing = false;
        }
        else
        {
            WebSocket.enabled = true;
            isSharing = true;
        }
    }

    async Task OnBackButtonClick()
    {
        Debug.Log("Back button clicked!");
        // At the start of the history the check fails and the click does nothing.
        if (await webBrowser.WebView.CanGoBack())
        {
            webBrowser.WebView.GoBack();
        }
    }

    async Task OnForwardButtonClick()
    {
        Debug.Log("Forward button clicked!");
        if(await webBrowser.WebView.CanGoForward())
            {
            webBrowser.WebView.GoForward();
            }
    }

    void OnRefreshButtonClick()
    {
        Debug.Log("Refresh button clicked!");
        webBrowser.WebView.Reload(); 
    }

    void OnBrowserEasyAccessMath()
    {
        Debug.Log("EasyAccessMath Pressed......");
        webBrowser.WebView.LoadUrl(mathQuickAccessURL);
    }
    void OnBrowserEasyAccessMoodle()
    {
        webBrowser.WebView.LoadUrl(moodleQuickAccessURL);
    }
    void OnGoButtonClick()
    {
        // The field's text goes to LoadUrl unchanged, so it must already be a URL the web view can
        // load.
        webBrowser.WebView.LoadUrl(BrowserInputField.text);
    }
}
