/*
 * Drives the in-game bar of buttons. It does nothing until the event hub reports that the local
 * player object spawned. Then it hides the buttons the user has no rights for, wires the click
 * handlers, resets highlights, listens to the side panels and shows itself; the destroyed event
 * undoes the listeners and hides it again. Voice-chat events, panel open/close callbacks and the
 * first sync all set button colours through ChangeButtonHighlight. Menu-style clicks raise
 * OpenUIPanel events and hide the HUD, while toggle clicks go to the singleton controller of each
 * window.
 */
using Miveno;
using _Miveno.Scripts;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.UI;
using _Miveno.Scripts.VoiceChat;
using UnityEngine;
using UnityEngine.UI;


namespace _Miveno.Scripts.UI
{
    public class UIGameplayHUD : UIWindow
    {
        /// <summary>
        /// Assigned in Awake with no duplicate check, so other code reaches whichever HUD ran Awake
        /// last.
        /// </summary>
        public static UIGameplayHUD Instance;

        [SerializeField] private CanvasGroup HUDcanvasGroup;

        [Header("Buttons")]
        [SerializeField] private Button menuButton;
        [SerializeField] private Button tutorialButton;
        [SerializeField] private Button emoteButton;
        [SerializeField] private Button screenshotButton;
        [SerializeField] private Button assetLibraryButton;
        [SerializeField] private Button microphoneButton;
        [SerializeField] private Button announcementButton;
        [SerializeField] private Button browserButton;
        [SerializeField] private GameObject PlayerInteractionButtonsLayout;

        [SerializeField] private Color defaultColor;
        [SerializeField] private Color selectedColor;
        [SerializeField] private Color highlightColor;

        [Header("UI Panel References")]
        [SerializeField] private UIPanel OptionsPanel;
        [SerializeField] private UIWindow TutorialWindow;
        [SerializeField] private UIWindow AssetLibraryWindow;
        [SerializeField] private UIWindow EmotePanelWindow;
        [SerializeField] private UIWindow ScreenshotWindow;
        [SerializeField] private UIWindow FirstLoginWindow;
        [SerializeField] private UIWindow BrowserWindow;

        [Space(10)]
        [Header("Icon & Sprite References")]

        [SerializeField] private Image microphoneImage;
        [SerializeField] private Sprite mutedMicrophoneSprite;
        [SerializeField] private Sprite unmutedMicrophoneSprite;

        [SerializeField] private Image announcementButtonImage;
        [SerializeField] private Sprite announcementEnabledSprite;
        [SerializeField] private Sprite announcementDisabledSprite;

        /// <summary>
        /// Scratch copy for ChangeButtonHighlight: Button.colors is a struct, so it must be copied
        /// out, edited and written back.
        /// </summary>
        private ColorBlock colors;
        /// <summary>
        /// Background width while the announcement button is shown; shortWidth is 75 units narrower
        /// and applies when it is hidden, and the height stays 80 in both cases.
        /// </summary>
        float fullWidth = 480f;
        float shortWidth = 405f;

        private void Awake()
        {
            base.Awake(); // Call base class's Awake
            // The global event subscriptions below outlive each spawn/destroy cycle; they are
            // removed in OnDestroy.
            Instance = this; // Initialize singleton instance

            // Subscribe to global events
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerSpawned);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerDestroyed);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicStateChanged, OnMicStateChanged);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.AnnouncementStateChanged, OnAnnouncementStateChanged);
        }

        private void OnDestroy()
        {
            base.OnDestroy();
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerSpawned);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerDestroyed);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.MicStateChanged, OnMicStateChanged);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.AnnouncementStateChanged, OnAnnouncementStateChanged);
            // Removing the panel delegates here as well covers a HUD destroyed while the player
            // still exists; removing a handler that was never added leaves a C# event unchanged.
            RemoveStateChangedDelegates();
        }

        private void OnLocalPlayerSpawned(object obj)
        {
            // Visibility is set before InitializeButtons, whose child search skips inactive
            // objects, so buttons hidden here are not re-coloured there.
            EnableButtonsByPermission();
            AddButtonListeners();
            InitializeButtons();
            AddStateChangedDelegates();
            Activate();

            // The flag is cleared right after the welcome window opens, so a later respawn in the
            // same session does not show it again.
            if (MainManager.Instance.isFirstTimeUser)
            {
                FirstLoginWindow.Activate();
                MainManager.Instance.isFirstTimeUser = false;
            }
        }

        private void OnLocalPlayerDestroyed(object obj)
        {
            // Mirrors the spawn sequence, so the next spawn adds handlers to empty click lists
            // instead of stacking them on the old ones.
            RemoveButtonListeners();
            RemoveStateChangedDelegates();
            Deactivate();
        }

        private void OnMicStateChanged(object obj)
        {
            // obj is unboxed directly, so the sender must pass a boxed bool; another type throws
            // InvalidCastException and null throws NullReferenceException. Unmuted shows the live
            // sprite highlighted, muted shows the muted sprite in the default colour.
            bool isMuted = (bool)obj;
            Debug.Log("Mic Mute State Changed: " + isMuted);
            microphoneImage.sprite = isMuted ? mutedMicrophoneSprite : unmutedMicrophoneSprite;
            ChangeButtonHighlight(!isMuted, microphoneButton);
        }

        private void OnAnnouncementStateChanged(object obj)
        {
            // Unlike the mic handler, the flag is used as-is: true picks the enabled sprite and
            // highlights the button.
            bool isEnabled = (bool)obj;
            announcementButtonImage.sprite = isEnabled ? announcementEnabledSprite : announcementDisabledSprite;
            ChangeButtonHighlight(isEnabled, announcementButton);
        }

        private void OnPanelActiveStateChanged(bool state)
        {
            // The state argument is ignored and each button's colour is recomputed from its
            // panel's Active flag, so one callback corrects every button; closing the tutorial
            // while the emote panel is open leaves only the emote button highlighted.
            ChangeButtonHighlight(OptionsPanel.Active, menuButton);
            ChangeButtonHighlight(TutorialWindow.Active, tutorialButton);
            ChangeButtonHighlight(AssetLibraryWindow.Active, assetLibraryButton);
            ChangeButtonHighlight(EmotePanelWindow.Active, emoteButton);
            ChangeButtonHighlight(ScreenshotWindow.Active, screenshotButton);
            ChangeButtonHighlight(BrowserWindow.Active, browserButton);
        }

        private void EnableButtonsByPermission()
        {
            Debug.Log("[RoleDebug] EnableButtonsByPermission(): Current role = '" + MainManager.Instance.UserProfileSettings.role + "'");

            bool hasPrefabRights = MainManager.Instance.HasPrefabRights();
            bool hasVoiceChatRights = MainManager.Instance.HasVoiceChatRights();
            bool hasAnnouncementRights = MainManager.Instance.HasAnnouncementRights();
            bool hasEmoteRights = MainManager.Instance.HasEmoteRights();

            Debug.Log($"[RoleDebug] EnableButtonsByPermission(): prefab={hasPrefabRights}, voice={hasVoiceChatRights}, announcement={hasAnnouncementRights}, emote={hasEmoteRights}");

            // Hiding the GameObject removes the button from the layout, whereas InitializeButtons
            // only switches the Button component.
            assetLibraryButton.gameObject.SetActive(hasPrefabRights);
            microphoneButton.gameObject.SetActive(hasVoiceChatRights);
            announcementButton.gameObject.SetActive(hasAnnouncementRights);
            emoteButton.gameObject.SetActive(hasEmoteRights);

            // Only the announcement right changes the width: with it the rect becomes 480×80,
            // without it 405×80, whatever the other rights are.
            SetButtonBackgroundWidth(hasAnnouncementRights);
        }

        private void SetButtonBackgroundWidth(bool announcementButtonState)
        {
            RectTransform backgroundRect = PlayerInteractionButtonsLayout.GetComponent<RectTransform>();

            if (announcementButtonState)
                backgroundRect.sizeDelta = new Vector2(fullWidth, 80);
            else
                backgroundRect.sizeDelta = new Vector2(shortWidth, 80);
        }

        private void AddButtonListeners()
        {
            menuButton.onClick.AddListener(OpenMenu);
            tutorialButton.onClick.AddListener(ToggleTutorialWindow);

            // The device list is read once per spawn; with no input device the button opens the
            // options menu instead of toggling mute, until the next spawn reads the list again.
            if (Microphone.devices.Length > 0)
            {
                microphoneButton.onClick.AddListener(ToggleMicrophone);
            }
            else
            {
                microphoneButton.onClick.AddListener(OpenAudioSettings);
            }

            announcementButton.onClick.AddListener(ToggleAnnouncement);
            emoteButton.onClick.AddListener(ToggleEmotePanel);
            screenshotButton.onClick.AddListener(ToggleScreenshotWindow);
            assetLibraryButton.onClick.AddListener(ToggleAssetLibraryWindow);
        }

        private void RemoveButtonListeners()
        {
            // RemoveAllListeners clears listeners added from code, undoing the AddListener calls,
            // while persistent calls set in the Inspector remain.
            menuButton.onClick.RemoveAllListeners();
            tutorialButton.onClick.RemoveAllListeners();
            microphoneButton.onClick.RemoveAllListeners();
            announcementButton.onClick.RemoveAllListeners();
            emoteButton.onClick.RemoveAllListeners();
            screenshotButton.onClick.RemoveAllListeners();
            assetLibraryButton.onClick.RemoveAllListeners();
        }

        private void AddStateChangedDelegates()
        {
            OptionsPanel.ActiveStateChanged += OnPanelActiveStateChanged;
            TutorialWindow.ActiveStateChanged += OnPanelActiveStateChanged;
            EmotePanelWindow.ActiveStateChanged += OnPanelActiveStateChanged;
            ScreenshotWindow.ActiveStateChanged += OnPanelActiveStateChanged;
            AssetLibraryWindow.ActiveStateChanged += OnPanelActiveStateChanged;
        }

        private void RemoveStateChangedDelegates()
        {
            OptionsPanel.ActiveStateChanged -= OnPanelActiveStateChanged;
            TutorialWindow.ActiveStateChanged -= OnPanelActiveStateChanged;
            EmotePanelWindow.ActiveStateChanged -= OnPanelActiveStateChanged;
            ScreenshotWindow.ActiveStateChanged -= OnPanelActiveStateChanged;
            AssetLibraryWindow.ActiveStateChanged -= OnPanelActiveStateChanged;
        }

        private void InitializeButtons()
        {
            // Called without includeInactive, the search skips inactive objects, so only visible
            // buttons tagged GameplayHUDButton are reset to the default colour.
            foreach (Button button in GetComponentsInChildren<Button>())
            {
                if (button.CompareTag("GameplayHUDButton"))
                {
                    ChangeButtonHighlight(false, button);
                }
            }

            // Setting enabled on the Button component keeps the icon visible but stops it reacting
            // to clicks when the right is missing.
            microphoneButton.enabled = MainManager.Instance.HasVoiceChatRights();

            announcementButton.enabled = MainManager.Instance.HasAnnouncementRights();

            // The current voice state is replayed through the event handlers so the icons match
            // before any event arrives; announcement counts as on when spatial audio is off.
            var voiceManager = VoiceChatManager.Instance;
            if (voiceManager != null)
            {
                OnMicStateChanged(voiceManager.GetOwnMuteStatus());
                OnAnnouncementStateChanged(!voiceManager.SpatialAudio);
            }
        }


        public void ToggleGameplayHudWindow()
        {
            if (Active)
                Deactivate();
            else
                Activate();
        }

        private void ChangeButtonHighlight(bool state, Button targetButton)
        {
            // When active, both the normal and the selected colour become selectedColor, so the
            // highlight stays after focus moves; hover always uses highlightColor.
            colors = targetButton.colors;
            colors.normalColor = state ? selectedColor : defaultColor;
            colors.selectedColor = state ? selectedColor : defaultColor;
            colors.highlightedColor = highlightColor;
            targetButton.colors = colors;
        }

        public void ActivateCanvasGroup()
        {
            // Hides and restores the HUD through its CanvasGroup only, leaving the GameObject
            // active so its scripts and subscriptions keep running; zero alpha with no raycast
            // blocking makes it invisible and click-through.
            HUDcanvasGroup.alpha = 1;
            HUDcanvasGroup.interactable = true;
            HUDcanvasGroup.blocksRaycasts = true;
        }

        public void DeactivateCanvasGroup()
        {
            HUDcanvasGroup.alpha = 0;
            HUDcanvasGroup.interactable = false;
            HUDcanvasGroup.blocksRaycasts = false;
        }

        private void OpenMenu()
        {
            // Open main menu and avatar preview
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu, null, false));
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarPreview, null, false));

            // Close other UI windows if they're active
            if (AssetLibraryWindow.Active)
                AssetLibraryUIManager.Instance.ToggleAssetLibraryUI();

            EmotePanelWindow.Deactivate();
            ScreenshotWindow.Deactivate();

            if (UIColoringObjSelectionMenu.Instance.Active)
                UIColoringObjSelectionMenu.Instance.ToggleUIColoringObjSelectionMenu();

            if (ChatbotConversationHandler.Instance.Active)
                ChatbotConversationHandler.Instance.ToggleChatbotConversationHandlerWindow();
            if(EO_RoundedWallUIManager.Instance.Active)
                EO_RoundedWallUIManager.Instance.ToggleMenu();
            // Finally, deactivate the HUD
            Deactivate();
        }

        private void ToggleEmotePanel()
        {
            EmotePanelController.Instance.ToggleEmotePanel();
        }

        private void ToggleScreenshotWindow()
        {
            ScreenshotController.Instance.ToggleScreenshotUI();
        }

        private void ToggleAssetLibraryWindow()
        {
            AssetLibraryUIManager.Instance.ToggleAssetLibraryUI();
        }

        private void ToggleMicrophone()
        {
            // The icon is not changed here; it updates when MicStateChanged comes back through the
            // event hub.
            if (VoiceChatManager.Instance != null)
            {
                VoiceChatManager.Instance.ToggleOwnMuteState();
            }
            else
            {
                Debug.LogError("VoiceChatManager not found!");
            }
        }

        private void OpenAudioSettings()
        {
            // Open the main menu and then the audio settings panel
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu, null, false));
            // Reached from the microphone button when no input device exists, and it hides the HUD
            // the same way OpenMenu does.
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.OptionsMenu, null, false));

            Deactivate();
        }

        private void ToggleAnnouncement()
        {
            // Unlike ToggleMicrophone, a missing voice manager is ignored without logging.
            if (VoiceChatManager.Instance != null)
            {
                VoiceChatManager.Instance.ToggleAnnouncementState();
            }
        }

        private void ToggleTutorialWindow()
        {
            TutorialUIWindow.Instance.ToggleTutorialWindow();
        }
    }
}
