/*
 * A UI window that saves PNG screenshots into a folder, either a fixed folder under the user's
 * Pictures directory or one picked through SimpleFileBrowser. Its buttons get listeners only after
 * the local player object spawns and lose them when that object is destroyed. A capture hides this
 * window's canvas group and the gameplay HUD, waits to the end of the frame, captures, waits
 * again, then restores both and shows a tooltip naming the folder for five seconds. Opening and
 * closing the window dispatch GameStateChanged with ScreenShotMode or Normal.
 */
using System.Collections;
using System.IO;
using _Miveno.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SimpleFileBrowser;

public class ScreenshotController : UIWindow
{
    public static ScreenshotController Instance;

    [SerializeField] public KeyCode hotkey;
    /// <summary>
    /// When set, Awake fixes the folder, hides the directory button and enables capturing at once;
    /// the folder is created on the first capture if missing.
    /// </summary>
    [SerializeField] private bool useDefaultPath;

    [SerializeField] private Button directoryButton;
    [SerializeField] private Button screenshotButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button globalCloseButton;
    [SerializeField] private _Miveno.Scripts.UI.UITooltip screenshotFeedbackTooltip;
    [SerializeField] private TextMeshProUGUI screenshotTakenTextGUI;
    [SerializeField] private CanvasGroup ScrCanvasGroup;

    [SerializeField] private Color32 disabledColor = new Color32(159, 159, 159, 255);
    [SerializeField] private Color32 enabledColor = new Color32(137, 186, 23, 255);
    /// <summary>
    /// Null until a folder is known; the capture coroutine treats null as nothing selected and only
    /// logs.
    /// </summary>
    private string screenshotDirectory;
    private string defaultDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures); // C:/Users/Username/Pictures
    private string defaultFolderName = "VKZM Screenshots";
    private bool localPlayerSpawned;

    private void Awake()
    {
        base.Awake();
        Instance = this;
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerObjectDestroyed);
        // Any CloseUIWindow event closes this window and sends GameState.Normal, even when the
        // window is already closed.
        EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.CloseUIWindow, OnCloseUIWindow);
        // The global button toggles, so it also opens the window when it is hidden.
        globalCloseButton.onClick.AddListener(ToggleScreenshotUI);

        if (useDefaultPath)
        {
            screenshotDirectory = System.IO.Path.Combine(defaultDirectory, defaultFolderName);
            directoryButton.gameObject.SetActive(false);
            screenshotButton.interactable = true;
            screenshotButton.targetGraphic.color = enabledColor;
        }
    }
    private void OnCloseUIWindow(object obj)
    {
        CloseScreenshotUI();
    }
    private void SelectDirectoryPath()
    {
        if (!useDefaultPath)
        {
            // The picker needs user input, so this coroutine has not finished when the check below
            // runs; that check only sees a folder from an earlier pick, and SelectFolder enables
            // the button itself once the dialog returns.
            StartCoroutine(SelectFolder());
        }
        if (screenshotDirectory != null)
        {
            screenshotButton.interactable = true;
            screenshotButton.targetGraphic.color = enabledColor;
        }
    }


    private void TakeScreenshot()
    {
        // Only the default folder is created here; a picked folder comes from the folder browser.
        if (useDefaultPath && !Directory.Exists(screenshotDirectory))
        {
            Directory.CreateDirectory(screenshotDirectory);
        }

        StartCoroutine(ScreenshotCoroutine());
    }

    IEnumerator ScreenshotCoroutine()
    {
        if (screenshotDirectory != null)
        {
            // Hide Player UI before taking the screenshot
            DeactivateCanvasGroup();
            // The HUD is hidden as well so that neither UI appears in the image.
            UIGameplayHUD.Instance.DeactivateCanvasGroup();

            //Waiting until next frame because new screeshotfunction doesn't allow deactivation in same frame
            yield return new WaitForEndOfFrame();

            // ScreenCapture.CaptureScreenshot writes the image at the end of the frame rather than
            // at once, so the second wait keeps the UI hidden until the capture has happened.
            ScreenCapture.CaptureScreenshot(GetUniqueScreenshotName());

            // Wait for the end of frame to capture the screenshot
            yield return new WaitForEndOfFrame();

            //Show Player UI after taking the screenshot
            UIGameplayHUD.Instance.ActivateCanvasGroup();
            ActivateCanvasGroup();
            // Runs as a separate coroutine so that the five-second display does not hold up this
            // one.
            StartCoroutine(ShowScreenshotTakenFeedback());
        }
        else
        {
            Debug.Log("No directory selected");
        }

    }

    private IEnumerator ShowScreenshotTakenFeedback()
    {
        screenshotFeedbackTooltip.Activate();
        // The message names the folder, not the file.
        screenshotTakenTextGUI.text = "Screenshot unter " + screenshotDirectory + " gespeichert";

        // If two captures fall within five seconds, the earlier coroutine still hides the tooltip
        // when its own timer ends.
        yield return new WaitForSeconds(5f);
        screenshotFeedbackTooltip.Deactivate();
    }

    /// <summary>
    /// With the pattern below, a name has the form Screenshot_yyyy-MM-dd_HH-mm-ss-fff.png, placed
    /// inside screenshotDirectory.
    /// </summary>
    private string GetUniqueScreenshotName()
    {
        // Get the current date and time
        System.DateTime now = System.DateTime.Now;
        // Dashes replace colons so the name is valid on Windows. The milliseconds keep two
        // captures within the same second apart.
        string dateTimeString = now.ToString("yyyy-MM-dd_HH-mm-ss-fff");

        // Generate a unique filename using the date and time
        string uniqueFileName = "Screenshot_" + dateTimeString + ".png";

        // Combine the path and the unique filename
        return System.IO.Path.Combine(screenshotDirectory, uniqueFileName);
    }

    IEnumerator SelectFolder()
    {
        // Opens a folder picker with single selection; the coroutine resumes once the dialog
        // closes, whether a folder was picked or not.
        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Folders, false, null, null, "Select Folder", "Auswählen");

        // On cancel, any previously stored folder is kept.
        if (FileBrowser.Success)
        {
            // Only the first result is used.
            screenshotDirectory = FileBrowser.Result[0];
            Debug.Log(screenshotDirectory);
        }
        if (screenshotDirectory != null)
        {
            screenshotButton.interactable = true;
            screenshotButton.targetGraphic.color = enabledColor;
        }

    }

    public void ToggleScreenshotUI()
    {
        if (Active)
        {
            CloseScreenshotUI();
        }
        else
        {
            OpenScreenshotUI();
        }
    }

    private void OpenScreenshotUI()
    {
        Activate();
        // Other listeners learn about screenshot mode through this game state event.
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.ScreenShotMode);
    }
    private void CloseScreenshotUI()
    {
        Deactivate();
        EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.GameStateChanged, GameState.Normal);
    }

    /// <summary>
    /// Alpha, interactable and blocksRaycasts change together, so the window can be invisible and
    /// take no clicks while its GameObject stays active.
    /// </summary>
    public void ActivateCanvasGroup()
    {
        ScrCanvasGroup.alpha = 1;
        ScrCanvasGroup.interactable = true;
        ScrCanvasGroup.blocksRaycasts = true;
    }
    public void DeactivateCanvasGroup()
    {
        ScrCanvasGroup.alpha = 0;
        ScrCanvasGroup.interactable = false;
        ScrCanvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Called only when a folder must be picked, so with the default path the button stays enabled
    /// from Awake.
    /// </summary>
    private void InitializeButtons()
    {
        screenshotButton.interactable = false;
        screenshotButton.targetGraphic.color = disabledColor;
    }

    /// <summary>
    /// Added on each spawn and cleared on despawn by RemoveButtonListeners, so repeated spawns do
    /// not stack handlers.
    /// </summary>
    private void AddButtonListeners()
    {
        directoryButton.onClick.AddListener(SelectDirectoryPath);
        screenshotButton.onClick.AddListener(TakeScreenshot);
        // This button only closes an active window, whereas the global close button toggles.
        closeButton.onClick.AddListener(OnClickDeactivate);
    }
    private void RemoveButtonListeners()
    {
        directoryButton.onClick.RemoveAllListeners();
        screenshotButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
    }

    private void OnLocalPlayerObjectSpawned(object obj)
    {
        localPlayerSpawned = true;
        AddButtonListeners();

        // Each spawn greys out the capture button again for picked folders; pressing the directory
        // button re-enables it at once if a folder is already stored.
        if (!useDefaultPath)
            InitializeButtons();
    }
    private void OnLocalPlayerObjectDestroyed(object obj)
    {
        localPlayerSpawned = false;
        RemoveButtonListeners();
    }

    /// <summary>
    /// Closes like the toggle does, GameState.Normal included, but only while the window is shown.
    /// </summary>
    private void OnClickDeactivate()
    {
        if (Active)
        {
            CloseScreenshotUI();
        }
    }
}
