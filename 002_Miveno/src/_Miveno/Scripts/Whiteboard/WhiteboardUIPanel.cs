/*
 * Screen-space panel for working with one whiteboard at a time. Opening it with a WhiteboardObject
 * parameter binds that board: its browser window moves from the world screen into this panel, the
 * playback, upload and download controls are wired, and other HUD windows are closed. While the
 * panel is active, Update resizes the progress bar for audio or video content every frame.
 * Deactivation reverses the binding in order: it returns the window to the board's world
 * transform, restores the board's audio to full 3D volume and clears the reference.
 */
using System.Collections;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using Miveno;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace _Miveno.Scripts.Whiteboard
{
    
    public class WhiteboardUIPanel : UIPanel
    {
        /// <summary>
        /// Set in Awake; WhiteboardObject uses it to refresh the controls when file content loads
        /// while this panel is open.
        /// </summary>
        public static WhiteboardUIPanel Instance;
        
        [SerializeField] private GameObject BrowserButton, BrowserEasyAccessMath, BrowserForwardButton, winBrowserInputField, BrowserReloadButton,
            BrowserGoButton, BrowserShareButton, BrowserStopShareButton;

        [SerializeField] private Button closeButton, uploadButton, webBrowserButton, downloadButton;
        [SerializeField] private GameObject errorWindow;
        [SerializeField] private TMP_Text errorText;

        [SerializeField] private RectTransform browserScreenParent;

        /// <summary>
        /// Set only by OnActivate when its parameter is a WhiteboardObject and reset to null by
        /// OnDeactivate; Update and the control setup methods read it, so they rely on activation
        /// having set it.
        /// </summary>
        public WhiteboardObject currentWhiteboardObject;

        [SerializeField] private GameObject contentControls;
        [SerializeField] private Button playPauseButton;
        [SerializeField] private Button stopButton;
        [SerializeField] private Image timelineBackground;
        [SerializeField] private Image timelineProgress;
        [SerializeField] private Sprite playImage;
        [SerializeField] private Sprite pauseImage;
        [SerializeField] private Toggle loopToggle;

        private void Awake()
        {
            base.Awake(); // Ensure the base Awake method is called
            Instance = this;
            closeButton.onClick.AddListener(OnCloseButtonClicked);
            errorWindow.SetActive(false);
            // Configures the progress image once; the bar's length is later set through its width,
            // not its fill amount.
            SetupTimeline();
        }

        private void Update()
        {
            // Runs every frame while the panel is open; content types other than video and audio
            // leave the bar untouched.
            if (!Active)
                return;

            if(currentWhiteboardObject.loadedContentType == ContentType.Video)
                UpdateVideoTimeline();
            else if (currentWhiteboardObject.loadedContentType == ContentType.Audio)
                UpdateAudioTimeline();
        }
        
        public IEnumerator ToggleWhiteboardInfoPanel(string infoMessage, Color infoColor)
        {
            errorWindow.GetComponent<Image>().color = infoColor;
            errorText.text = infoMessage;
            errorWindow.SetActive(true);

            // The message stays visible for four seconds, so this must be started as a coroutine
            // on an active object.
            yield return new WaitForSeconds(4f);

            errorWindow.SetActive(false);
        }

        protected override void OnActivate(UIPanel previousPanel = null, object parameter = null)
        {
            base.OnActivate(previousPanel, parameter);
            // The pattern match binds only a WhiteboardObject; any other parameter opens the panel
            // without touching currentWhiteboardObject.
            if (parameter != null && parameter is WhiteboardObject whiteboardObject)
            {
                currentWhiteboardObject = whiteboardObject;
                // Each activation adds this handler; OnDeactivate removes it.
                currentWhiteboardObject.OnMediaContentChanged += OnMediaContentChanged;
                WhiteboardCanvasToScreenSpace();
                ToggleBrowserController();
                ToggleContentTypeDependentControls();
                // Add close listeners to non-ui-panel windows
                CloseOpenWindows();
                // These listeners are added on each activation and cleared with RemoveAllListeners
                // in OnDeactivate, so one activation adds exactly one of each.
                uploadButton.onClick.AddListener(WhiteboardController.Instance.UploadFile);
                downloadButton.onClick.AddListener(WhiteboardController.Instance.DownloadFile);
                errorWindow.SetActive(false);
            }
        }

        private void CloseOpenWindows()
        {
            if(DatabaseFileListUI.Instance.Active)
                DatabaseFileListUI.Instance.ToggleDatabaseFileListUI();
            
            if(AssetLibraryUIManager.Instance.Active)
                AssetLibraryUIManager.Instance.ToggleAssetLibraryUI();
            
            EmotePanelController.Instance.Deactivate(0f);
            ScreenshotController.Instance.Deactivate(0f);
            // The HUD is hidden instantly here and reactivated in OnDeactivate when a board was
            // bound.
            UIGameplayHUD.Instance.Deactivate(0f);
        }

        private void OnMediaContentChanged(ContentType contentType, string contentUrl)
        {
            ToggleBrowserController();
        }

        void ToggleBrowserController()
        {
            _ = currentWhiteboardObject.loadedContentType;
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Teardown runs only for a bound board. The window is reparented while the reference
            // is still set, and the event handler is removed before the reference is cleared,
            // because each step reads currentWhiteboardObject.
            if (currentWhiteboardObject != null)
            {   
                playPauseButton.onClick.RemoveAllListeners();
                stopButton.onClick.RemoveAllListeners();
                WhiteboardCanvasToWorldSpace();
                // Brings back the HUD that CloseOpenWindows hid.
                UIGameplayHUD.Instance.Activate(null, null, 0f);
                // Undoes the 2D, 0.7-volume setting made by the control setup, restoring full 3D
                // audio on the board.
                currentWhiteboardObject.audioSource.spatialBlend = 1f;
                currentWhiteboardObject.audioSource.volume = 1f;
                currentWhiteboardObject.OnMediaContentChanged -= OnMediaContentChanged;
                currentWhiteboardObject = null;
                WhiteboardController.Instance.RemoveCurrentWhiteboard();
                uploadButton.onClick.RemoveAllListeners();
                downloadButton.onClick.RemoveAllListeners();
            }
            
        }

        public void ToggleContentTypeDependentControls()
        {
            // All listeners are removed first, so repeated calls from activation and from file
            // loads do not stack handlers; it also means assigning loopToggle.isOn below triggers
            // no listener.
            playPauseButton.onClick.RemoveAllListeners();
            stopButton.onClick.RemoveAllListeners();
            loopToggle.onValueChanged.RemoveAllListeners();

            switch (currentWhiteboardObject.loadedContentType)
            {
                case ContentType.Audio:
                    contentControls.SetActive(true);
                    SetupAudioControls();
                    break;
                case ContentType.Video:
                    contentControls.SetActive(true);
                    SetupVideoControls();
                    break;
                default:
                    // Image, document, file and none content hide the playback controls; their old
                    // listeners were already removed above.
                    contentControls.SetActive(false);
                    break;
            }
        }

        private void SetupAudioControls()
        {
            // The lambdas capture this local, so they keep controlling this board's source until
            // the listeners are removed.
            AudioSource audioSource = currentWhiteboardObject.audioSource;
            // The icon shows the playing state at setup time; afterwards only these button
            // handlers change it.
            playPauseButton.image.sprite = audioSource.isPlaying ? pauseImage : playImage;
            playPauseButton.onClick.AddListener(() =>
            {
                if (audioSource.isPlaying)
                {
                    audioSource.Pause();
                    playPauseButton.image.sprite = playImage;
                }
                else
                {
                    audioSource.Play();
                    playPauseButton.image.sprite = pauseImage;
                }
            });

            // Stop is done as a pause plus a rewind to time zero.
            stopButton.onClick.AddListener(() =>
            {
                audioSource.Pause();
                audioSource.time = 0;
                playPauseButton.image.sprite = playImage;
            });
            
            loopToggle.isOn = audioSource.loop;
            loopToggle.onValueChanged.AddListener(value => { audioSource.loop = value; }); 
            // Makes the board's audio non-spatial at 0.7 volume while the panel is open;
            // OnDeactivate resets both values to 1.
            currentWhiteboardObject.audioSource.spatialBlend = 0f;
            currentWhiteboardObject.audioSource.volume = 0.7f;
        }

        private void SetupVideoControls()
        {
            // The VideoPlayer is taken from the video controller object, so that object is
            // expected to carry one.
            VideoPlayer videoPlayer =
                currentWhiteboardObject.videoController.GetComponent<VideoPlayer>();
            playPauseButton.image.sprite = videoPlayer.isPlaying ? pauseImage : playImage;
            playPauseButton.onClick.AddListener(() =>
            {
                if (videoPlayer.isPlaying)
                {
                    videoPlayer.Pause();
                    playPauseButton.image.sprite = playImage;
                }
                else
                {
                    videoPlayer.Play();
                    playPauseButton.image.sprite = pauseImage;
                }
            });

            stopButton.onClick.AddListener(() =>
            {
                videoPlayer.Pause();
                videoPlayer.time = 0;
                playPauseButton.image.sprite = playImage;
            });

            loopToggle.isOn = videoPlayer.isLooping;
            loopToggle.onValueChanged.AddListener(value => { videoPlayer.isLooping = value; }); 
            // The board's AudioSource is adjusted here as well, in the same way as for audio
            // content.
            currentWhiteboardObject.audioSource.spatialBlend = 0f;
            currentWhiteboardObject.audioSource.volume = 0.7f;
        }

        private void WhiteboardCanvasToScreenSpace()
        {
            currentWhiteboardObject.browserWindow.SetParent(browserScreenParent);
            // Index 0 makes the window the first child, so Unity UI draws it behind the panel's
            // other children, such as the controls.
            currentWhiteboardObject.browserWindow.SetSiblingIndex(0);
            currentWhiteboardObject.browserWindow.SetOffsetToZero();
            currentWhiteboardObject.browserWindow.ZeroOutTransform();
        }

        private void WhiteboardCanvasToWorldSpace()
        {
            // No sibling index is set on the way back; the window simply returns under the board's
            // world screen transform.
            currentWhiteboardObject.browserWindow.SetParent(currentWhiteboardObject.worldScreenTransform);
            currentWhiteboardObject.browserWindow.SetOffsetToZero();
            currentWhiteboardObject.browserWindow.ZeroOutTransform();
        }

        void OnCloseButtonClicked()
        {
            uploadButton.enabled = true;
            downloadButton.enabled = true;
            // Closing goes through the event hub rather than deactivating the panel directly.
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.CloseUIPanel,
                new ClosePanelEventArgs(PanelID.WhiteboardPanel, true));
        }
        private void SetupTimeline()
        {
            timelineProgress.fillMethod = Image.FillMethod.Horizontal;
            timelineProgress.fillOrigin = 0;
            timelineProgress.type = Image.Type.Filled;
        }
        
        private void UpdateVideoTimeline()
        {

            VideoPlayer videoPlayer =
                currentWhiteboardObject.videoController.GetComponent<VideoPlayer>();
            // Example: 30 s played of a 120 s video gives a ratio of 0.25; with a 400-unit-wide
            // background the bar becomes 100 wide.
            float ratio = (float)(videoPlayer.time / videoPlayer.length);
            timelineProgress.rectTransform.sizeDelta = new Vector2(
                timelineBackground.rectTransform.sizeDelta.x * ratio,
                timelineProgress.rectTransform.sizeDelta.y);
        }

        private void UpdateAudioTimeline()
        {
            AudioSource audioSource =
                currentWhiteboardObject.audioSource;
            // The type is set before the clip has downloaded; example 15 s of a 60 s clip gives a
            // ratio of 0.25.
            if (audioSource.clip == null)
                return;
            float ratio = audioSource.time / audioSource.clip.length;
            timelineProgress.rectTransform.sizeDelta = new Vector2(
                timelineBackground.rectTransform.sizeDelta.x * ratio,
                timelineProgress.rectTransform.sizeDelta.y);
        }
    }
}
