/*
 * Runs the chat window for talking to an AI character. Opening it hides other HUD parts, blocks
 * player hotkeys and camera zoom, and binds the window to a conversation partner taken from
 * PRINOLORCredentialsUI. SendMessage resolves a character ID and a session, adds a user bubble and
 * an empty AI bubble, then streams the reply from KIAssistentClient into that bubble through
 * OnChunkReceived, OnStreamComplete and OnStreamError. On completion, [tag] markers are cut from
 * the reply and become timed avatar animations; if the partner has a voice setup, TtsService
 * speaks the text while the caption is revealed at an estimated pace. Holding the talk key records
 * the microphone and sends the transcription as a message. The waitingForReply and _isStreaming
 * flags gate each new send, and _speechGeneration lets late speech callbacks from an earlier reply
 * see that they are stale.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Miveno.Chatbots;
using Miveno.Chatbots.Team.Core;
using Miveno.Chatbots.UI;
using KIAssistent;
using Mirror;
using ReadyPlayerMe;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using _Miveno.Scripts;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.Chatbots;
using _Miveno.Scripts.Chatbots.Tts;
using _Miveno.Scripts.UI;
using _Miveno.Scripts.VoiceChat;

/// <summary>
/// Derives from UIWindow, whose Activate, Deactivate, Active, Awake and OnDestroy members it uses.
/// A conversation (ActiveConversation) can span several opens and closes of the window and ends
/// only in FinishConversation.
/// </summary>
public class ChatbotConversationHandler : UIWindow
{
    /// <summary>
    /// Set in Awake with no check, so if two handlers exist, the one that woke last is the one
    /// other code reaches.
    /// </summary>
    public static ChatbotConversationHandler Instance;
    /// <summary>
    /// Set true on the first open after a finish and cleared only by FinishConversation. Closing
    /// and reopening the window therefore keeps the same partner, character ID, session and
    /// bubbles.
    /// </summary>
    public bool ActiveConversation { get; private set; }

    [Header("Input UI Components")]
    [SerializeField] private TMP_InputField inputField;
    /// <summary>
    /// One-slot queue for SubmitPrompt: a newer prompt replaces an unsent one, and CloseWindow and
    /// FinishConversation drop it.
    /// </summary>
    private string _pendingPrompt;
    /// <summary>
    /// Shows the recording and transcription status texts; CloseWindow blanks it when it drops a
    /// running recording.
    /// </summary>
    [SerializeField] private TextMeshProUGUI inputText;
    [SerializeField] private Button sendButton;

    [Header("Other UI components")]
    [SerializeField] private Button finishConversationButton;
    [SerializeField] private Button[] closeButtons;
    [SerializeField] private Button animationsButton;
    
    [Header("Message Handling")]
    [SerializeField] private GameObject messagePrefab;
    [SerializeField] private Transform contentArea;
    [SerializeField] private GameObject infoMessage;
    [SerializeField] private TextMeshProUGUI infoMessageText;
    /// <summary>
    /// Bubbles made by CreateChatMessage and CreateChatMessageAndReturn; ClearMessages destroys
    /// exactly these. Bubbles made through ChatTranscriptView are not listed here.
    /// </summary>
    private List<GameObject> chatMessageList = new List<GameObject>();
    /// <summary>
    /// Raw input text of the last send, untrimmed; it is what the user bubble shows and what the
    /// request carries.
    /// </summary>
    private string pendingUserMessage = "";

    // Auto-height constraints
    private float minHeight = 30f;
    private float standardHeight = 70f;
    private float maxHeight = 117f;
    private float fixedWidth = 555.5f;
    
    [Header("Owner Labels")]
    [SerializeField] private string userOwnerName = "User";
    /// <summary>
    /// Label on AI bubbles. It is overwritten by OpenWindow(NetworkIdentity),
    /// GatherConversationPartner and SetAiOwnerName, so the inspector value only lasts until one of
    /// those runs.
    /// </summary>
    [SerializeField] private string aiOwnerName = "Ai";
    [Header("Loading")]
    [SerializeField] private AnimatedLoadingSymbols animatedLoadingSymbols;
    [Header("Scroll/State")]
    private ScrollRect scrollRect;
    /// <summary>
    /// True from a send until OnStreamComplete, OnStreamError, MessageSendingStatus(false) or
    /// ChatbotAnswerReceived clears it. While it is set, SendMessage, prompt flushing and the talk
    /// hotkey do nothing.
    /// </summary>
    private bool waitingForReply = false;
    /// <summary>
    /// Set by the Escape path in Update and read by CloseWindow; DeferUnblockHotkeysAfterEscape
    /// clears it once the key is up.
    /// </summary>
    private bool _closingFromEscape;

    [Header("Audio / OpenAI")]
    [SerializeField] private KeyCode talkHotkey = KeyCode.T;
    
    [Header("Other UI to Hide")]
    [SerializeField] private GameObject PlayerInteractionsWindow;
    [SerializeField] private GameObject ChatUI;
    [SerializeField] private GameObject OptionsWindow;
    [SerializeField] private GameObject EmotesPanel;
    [SerializeField] private GameObject DigitalClock;
    [SerializeField] private GameObject OptionsAndTutorialButtons;

    [Header("Persistence")]
    [SerializeField] private bool clearChatOnClose = false;

    /// <summary>
    /// Visibility of the hidden HUD objects as it was when the window opened, written by
    /// CacheOtherUIStates and put back by RestoreOtherUIStates. A null object keeps its old flag
    /// untouched.
    /// </summary>
    private bool _wasPlayerInteractionsActive;
    private bool _wasChatUIActive;
    private bool _wasOptionsWindowActive;
    private bool _wasEmotesPanelActive;
    private bool _wasDigitalClockActive;
    private bool _wasOptionsAndTutorialButtonsActive;
    
    /// <summary>
    /// The avatar being talked to. It supplies the character ID, the AvatarConfiguration for voice,
    /// the AvatarAnimationConfiguration for gestures and the AudioSource that speech plays on. It
    /// is null before the first open and after FinishConversation.
    /// </summary>
    private AssetLibraryObject conversationPartner;
    
    /// <summary>
    /// Session ID for conversation continuity. Reset for each new conversation.
    /// </summary>
    string sessionId;
    
    /// <summary>
    /// Currently selected character ID for the KI-Assistent
    /// </summary>
    string currentCharacterId;
    
    /// <summary>
    /// Reference to the currently streaming AI message text component
    /// </summary>
    TMP_Text _currentStreamingText;

    /// <summary>True while a reply is being streamed.</summary>
    private bool _isStreaming;

    /// <summary>
    /// Created in Start when contentArea is a RectTransform. When present, it owns bubbles,
    /// scrolling and caption reveal; the CreateChatMessage path is what runs without it.
    /// </summary>
    private ChatTranscriptView _transcript;
    /// <summary>
    /// The running RevealCaptionRoutine, kept so that a new reply's reveal can stop the previous
    /// one before starting.
    /// </summary>
    private Coroutine _revealCoroutine;
    /// <summary>
    /// Microphone buffer from StartRecording, read by StopRecordingAndTranscribe after the device
    /// stops.
    /// </summary>
    private AudioClip _recordingClip;
    private bool _isRecording;
    /// <summary>
    /// Bumped by StopAvatarSpeech. Speech callbacks and reveal loops capture its value when they
    /// start and give up once it differs, so an interrupted reply cannot reveal text or trigger
    /// gestures later.
    /// </summary>
    private int _speechGeneration;
    /// <summary>
    /// Last value passed through SetTypingLock, so player input and the lock banner only change
    /// when input focus changes, not every frame.
    /// </summary>
    private bool _typingLocked;
    
    /// <summary>
    /// Hides the base Awake with new and calls it first. The ScrollRect is found here, before
    /// Start, because Start passes it to ChatTranscriptView.Configure and EnsureLayoutConfiguration
    /// reads it.
    /// </summary>
    private new void Awake()
    {
        base.Awake();
        Instance = this;
        infoMessage.SetActive(false);
        if (contentArea != null)
        {
            scrollRect = contentArea.GetComponentInParent<ScrollRect>();
        }
        
        // Subscribe to conversation interrupt
        PRINOLORInterruptConversationUI.OnInterruptConversation += FinishConversation;

        // Overwrites whatever placeholder text the prefab carries with the hint about typing or
        // holding the talk key.
        if (inputField != null && inputField.placeholder != null)
        {
            var placeholderText = inputField.placeholder.GetComponent<TextMeshProUGUI>();
            if (placeholderText != null) placeholderText.text = "Nachricht eingeben... (oder 'T' halten zum Sprechen)";
        }
    }

    /// <summary>The static event outlives the window: a destroyed window leaves it.</summary>
    private void OnDestroy()
    {
        base.OnDestroy();
        PRINOLORInterruptConversationUI.OnInterruptConversation -= FinishConversation;
    }

    /// <summary>
    /// Entry point for a toggle: closes the window if UIWindow reports it active, otherwise opens
    /// it.
    /// </summary>
    public void ToggleChatbotConversationHandlerWindow()
    {
        if (Active) { CloseWindow(); return; }
        OpenWindow();
    }
    
    
    /// <summary>
    /// Order matters here: HUD states are cached before the HUD is hidden. Caching after hiding
    /// would record everything as inactive, and RestoreOtherUIStates would then leave it all
    /// hidden.
    /// </summary>
    void OpenWindow()
    {
        Activate(null, null, 0f);
        AddButtonListeners();
        CacheOtherUIStates();
        SetOtherUIVisible(false);
        
        //Block Player Movement
        SimplePlayerMovement.Instance.BlockCameraZoom(true);
        // while the conversation UI is open, block player hotkeys (movement/camera)
        HotkeyController.Instance.BlockHotkeys(true);
        // Only the first open of a conversation gathers the partner and resets the session;
        // reopening after a plain close keeps both.
        if (!ActiveConversation)
        {
            ActiveConversation = true;
            GatherConversationPartner();
        }
        // Re-enabled on every open, even while a reply from before the close is still streaming.
        // The waitingForReply and _isStreaming checks in SendMessage still block a second send.
        sendButton.interactable = true;
    }

    /// <summary>
    /// Closing hides the window but does not end the conversation. The partner, the session and,
    /// unless clearChatOnClose is set, the bubbles stay for the next open; only a pending prompt
    /// and a running recording are dropped.
    /// </summary>
    void CloseWindow()
    {
        _pendingPrompt = null;
        // A recording still running when the window closes is dropped, not transcribed.
        if (_isRecording)
        {
            _isRecording = false;
            // Stops the default device and leaves the clip unread; the input field is enabled
            // again because StartRecording disabled it.
            Microphone.End(null);
            if (inputField != null) inputField.interactable = true;
            if (inputText != null) inputText.text = "";
        }
        if (clearChatOnClose)
        {
            ClearMessages();
        }
        RemoveButtonListeners();
        //Unblock Player Movement
        SimplePlayerMovement.Instance.BlockCameraZoom(false);
        // Clears the lock that SetTypingLock may have set. _typingLocked is reset with it, so the
        // next focus after reopening sets the lock again instead of being skipped as unchanged.
        SimplePlayerMovement.Instance.BlockAllInput(false);
        _typingLocked = false;
        MovementLockBanner.Hide();
        // After an Escape close, the hotkey block stays until DeferUnblockHotkeysAfterEscape sees
        // the key released; every other close path unblocks at once.
        if (_closingFromEscape)
        {
            StartCoroutine(DeferUnblockHotkeysAfterEscape());
        }
        else
        {
            HotkeyController.Instance.BlockHotkeys(false);
        }
        
        RestoreOtherUIStates();
        Deactivate(0);
    }
    
    /// <summary>
    /// Called on each open and undone by RemoveButtonListeners on close, so listeners do not pile
    /// up across opens.
    /// </summary>
    void AddButtonListeners()
    {
        if (inputField != null)
        {
            inputField.onValueChanged.AddListener(OnInputValueChanged);
            inputField.onSelect.AddListener(OnInputSelected);
            inputField.onDeselect.AddListener(OnInputDeselected);
        }
        if(sendButton != null) sendButton.onClick.AddListener(SendMessage);
        if(finishConversationButton != null) finishConversationButton.onClick.AddListener(FinishConversation);
        if(animationsButton != null) animationsButton.onClick.AddListener(OpenAvatarMenu);
        if (closeButtons != null)
        {
            foreach (var closeButton in closeButtons)
            {
                if(closeButton != null) closeButton.onClick.AddListener(CloseWindow);
            }
        }
    }
    /// <summary>
    /// RemoveAllListeners clears every listener added at runtime to these events, including any
    /// added by other scripts, not only the ones AddButtonListeners set. Listeners set in the
    /// inspector stay.
    /// </summary>
    void RemoveButtonListeners()
    {
        if (inputField != null)
        {
            inputField.onValueChanged.RemoveAllListeners();
            inputField.onSelect.RemoveAllListeners();
            inputField.onDeselect.RemoveAllListeners();
        }
        if(sendButton != null) sendButton.onClick.RemoveAllListeners();
        if(finishConversationButton != null) finishConversationButton.onClick.RemoveAllListeners();
        if (closeButtons != null)
        {
            foreach (var closeButton in closeButtons)
            {
                if(closeButton != null) closeButton.onClick.RemoveAllListeners();
            }
        }
        if(animationsButton != null) animationsButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Opens the partner's avatar menu, from which its gesture menu opens.
    /// </summary>
    void OpenAvatarMenu()
    {
        // Without a partner there is no avatar to show the menu for, so the button does nothing.
        if (conversationPartner == null) return;
        AvatarMenuOptionsUI.Instance.SetAvatar(conversationPartner);
        AvatarMenuOptionsUI.Instance.ToggleAvatarMenuOptionsUI();
    }

    /// <summary>
    /// The per-frame order matters. Escape closes and returns before anything else; then the typing
    /// lock and the pending prompt are handled, then the talk key. Enter comes last because it
    /// needs an active window and an input field.
    /// </summary>
    void Update()
    {
        // Global Escape to close even when not focused on input
        if (Active && Input.GetKeyDown(KeyCode.Escape))
        {
            _closingFromEscape = true;
            CloseWindow();
            return;
        }
        if (Active)
        {
            // Player movement input is blocked exactly while the input field has focus, so typed
            // letters don't move the avatar.
            SetTypingLock(inputField != null && inputField.isFocused);
        }
        if (Active) TryFlushPendingPrompt();
        
        // Audio recording hotkey (Hold T)
        if (Active && Input.GetKeyDown(talkHotkey) && !_isRecording && !waitingForReply && !_isStreaming)
        {
            // The talk key is ignored while typing, so pressing it in the input field types the
            // letter instead of recording.
            if (inputField == null || !inputField.isFocused)
            {
                StartRecording();
            }
        }
        
        // Key release stops and transcribes only a recording this window started;
        // StopRecordingAndTranscribe also checks _isRecording.
        if (Active && Input.GetKeyUp(talkHotkey) && _isRecording)
        {
            StopRecordingAndTranscribe();
        }

        if (!Active || inputField == null) return;

        // Handle Enter key (Shift+Enter allows manual newlines)
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // With the field unfocused, the first Enter press only focuses it; a second press
            // sends.
            if (!inputField.isFocused)
            {
                FocusInput();
                return;
            }
            else if (shift)
            {
                // Insert newline at caret
                int caret = inputField.caretPosition;
                // Example: the text "Hi you" with the caret at 2 becomes "Hi\n you", and the caret
                // moves to 3. The clamp keeps a caret beyond the end of the text inside range.
                string current = inputField.text ?? string.Empty;
                inputField.text = current.Insert(Mathf.Clamp(caret, 0, current.Length), "\n");
                inputField.caretPosition = Mathf.Min(caret + 1, inputField.text.Length);
                return;
            }
            else
            {
                // Plain Enter sends; SendMessage itself refuses empty text or a send while a reply
                // is pending.
                SendMessage();
            }
        }
        // Frames that returned early above (no input field, Enter only focusing, Shift+Enter) skip
        // this scroll tick.
        if (Active && _transcript != null)
        {
            _transcript.TickScroll();
        }
    }

    /// <summary>
    /// Focuses and activates the input field for typing.
    /// </summary>
    public void FocusInput()
    {
        // Public, so other UI can put the cursor in the chat box. Select plus ActivateInputField
        // gives the field keyboard focus, and the placeholder is refreshed right after.
        if (inputField == null) return;
        inputField.Select();
        inputField.ActivateInputField();
        UpdatePlaceholderVisibility();
    }

    /// <summary>
    /// The banner is anchored to ResolveChatBox so it sits on the visible chat panel, and it is
    /// hidden again when focus leaves the field.
    /// </summary>
    private void SetTypingLock(bool locked)
    {
        if (_typingLocked == locked) return;
        _typingLocked = locked;
        if (SimplePlayerMovement.Instance != null)
            SimplePlayerMovement.Instance.BlockAllInput(locked);
        if (locked)
            MovementLockBanner.Show(ResolveChatBox());
        else
            MovementLockBanner.Hide();
    }

    /// <summary>
    /// Prefers a direct child named "Background"; Transform.Find with a plain name only searches
    /// direct children. Falls back to this object's own RectTransform.
    /// </summary>
    private RectTransform ResolveChatBox()
    {
        var background = transform.Find("Background") as RectTransform;
        return background != null ? background : transform as RectTransform;
    }

    private void ClearInputField()
    {
        inputField.text = "";
        ResetInputFieldHeight();
        UpdatePlaceholderVisibility();
    }

    private void ResetInputFieldHeight()
    {
    }
    
    /// <summary>
    /// Update the placeholder visibility based on input field focus state
    /// </summary>
    void UpdatePlaceholderVisibility()
    {
        // Example: an unfocused field holding "Hallo" hides the placeholder, an unfocused empty
        // field shows it, and a focused field always hides it.
        if (inputField == null) return;
        
        Graphic placeholder = inputField.placeholder;
        if (placeholder == null) return;
        
        // Hide placeholder when input is focused, show when not focused
        bool isInputFocused = inputField.isFocused;
        bool hasText = !string.IsNullOrEmpty(inputField.text);
        
        // Only show placeholder when not focused and no text
        placeholder.gameObject.SetActive(!isInputFocused && !hasText);
    }
    
    /// <summary>
    /// Called when input field value changes to update placeholder
    /// </summary>
    void OnInputValueChanged(string newValue)
    {
        // All three input handlers only re-run the placeholder check; they are attached in
        // AddButtonListeners and removed on close.
        UpdatePlaceholderVisibility();
    }
    
    /// <summary>
    /// Called when input field is selected (focused)
    /// </summary>
    void OnInputSelected(string value)
    {
        UpdatePlaceholderVisibility();
    }
    
    /// <summary>
    /// Called when input field is deselected (unfocused)
    /// </summary>
    void OnInputDeselected(string value)
    {
        UpdatePlaceholderVisibility();
    }
    
    /// <summary>
    /// activeSelf records each object's own flag, not whether a parent hides it, which is exactly
    /// what SetActive restores.
    /// </summary>
    void CacheOtherUIStates()
    {
        if (PlayerInteractionsWindow != null) _wasPlayerInteractionsActive = PlayerInteractionsWindow.activeSelf;
        if (ChatUI != null) _wasChatUIActive = ChatUI.activeSelf;
        if (OptionsWindow != null) _wasOptionsWindowActive = OptionsWindow.activeSelf;
        if (EmotesPanel != null) _wasEmotesPanelActive = EmotesPanel.activeSelf;
        if (DigitalClock != null) _wasDigitalClockActive = DigitalClock.activeSelf;
        if (OptionsAndTutorialButtons != null) _wasOptionsAndTutorialButtonsActive = OptionsAndTutorialButtons.activeSelf;
    }

    /// <summary>
    /// Only called with false in this file. Restoring goes through RestoreOtherUIStates instead, so
    /// objects that were already hidden stay hidden.
    /// </summary>
    void SetOtherUIVisible(bool visible)
    {
        if (PlayerInteractionsWindow != null) PlayerInteractionsWindow.SetActive(visible);
        if (ChatUI != null) ChatUI.SetActive(visible);
        if (OptionsWindow != null) OptionsWindow.SetActive(visible);
        if (EmotesPanel != null) EmotesPanel.SetActive(visible);
        if (DigitalClock != null) DigitalClock.SetActive(visible);
        if (OptionsAndTutorialButtons != null) OptionsAndTutorialButtons.SetActive(visible);
    }

    void RestoreOtherUIStates()
    {
        if (PlayerInteractionsWindow != null) PlayerInteractionsWindow.SetActive(_wasPlayerInteractionsActive);
        if (ChatUI != null) ChatUI.SetActive(_wasChatUIActive);
        if (OptionsWindow != null) OptionsWindow.SetActive(_wasOptionsWindowActive);
        if (EmotesPanel != null) EmotesPanel.SetActive(_wasEmotesPanelActive);
        if (DigitalClock != null) DigitalClock.SetActive(_wasDigitalClockActive);
        if (OptionsAndTutorialButtons != null) OptionsAndTutorialButtons.SetActive(_wasOptionsAndTutorialButtonsActive);
    }

    /// <summary>
    /// Overload that prepares the window for a given NetworkIdentity without calling Activate. It
    /// sets the AI label and makes sure this object is active, on a Canvas that draws over others
    /// and receives clicks. Example: an identity named "Guide(Clone)" with no AssetLibraryObject
    /// display name gives the label "Guide".
    /// </summary>
    public void OpenWindow(NetworkIdentity identity)
    {
        if (identity == null)
        {
            return;
        }
        // Fallback: derive owner from the player's name
        var raw = identity.name; // e.g., "Name(Clone)"
        // Computed before the lookup so it can serve as the label when no AssetLibraryObject name
        // is found.
        var cleaned = raw.Replace("(Clone)", "").Trim();

        // Prefer AssetLibraryObject DisplayName if available for better naming
        var assetLibraryObject = identity.GetComponent<AssetLibraryObject>() ?? identity.GetComponentInChildren<AssetLibraryObject>();
        if (assetLibraryObject != null && !string.IsNullOrEmpty(assetLibraryObject.DisplayName))
        {
            aiOwnerName = assetLibraryObject.DisplayName;
        }
        else
        {
            aiOwnerName = cleaned;
        }

        // Ensure we're visible/active
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // Make sure canvas/raycaster/layering are in place
        var canvas = GetComponent<Canvas>();
        if (canvas == null) canvas = gameObject.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        // With overrideSorting set, this Canvas uses its own sortingOrder of 30000 instead of its
        // parent's, drawing above canvases with lower orders.
        canvas.sortingOrder = 30000; // highest to overlay
        // Without a GraphicRaycaster, the buttons and input field on the new Canvas would receive
        // no pointer events.
        if (GetComponent<UnityEngine.UI.GraphicRaycaster>() == null)
        {
            gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }
    }
    
    /// <summary>
    /// Reads the input field, so TryFlushPendingPrompt and the transcription callback fill the
    /// field before calling it. Any early return leaves the field text in place for another try.
    /// </summary>
    void SendMessage()
    {
        // Any earlier notice is hidden first, even when the send is then refused for empty text or
        // a pending reply.
        if (infoMessage.activeSelf)
        {
            infoMessage.SetActive(false);
        }

        string chatbotMessage = inputField.text.Trim();

        // Trimmed text only decides whether there is anything to send, so input of only spaces is
        // refused.
        if (waitingForReply || _isStreaming || string.IsNullOrEmpty(chatbotMessage))
            return;
        
        // Check if KIAssistent is available
        if (KIAssistentClient.Instance == null)
        {
            Debug.LogError("PRINOLORConversationHandler: KIAssistentClient not found in scene!");
            infoMessage.SetActive(true);
            infoMessageText.text = "Fehler: KI-Assistent nicht verfügbar.";
            return;
        }
        
        // Get character ID for this conversation (late binding fallback)
        string characterId = currentCharacterId;
        // Fallback order: the ID set through SetCurrentCharacterId or GatherConversationPartner,
        // then the partner's stored ID, then its AvatarConfiguration ID, then the client's
        // default. The result is not saved back to currentCharacterId.
        if (string.IsNullOrEmpty(characterId) && conversationPartner != null)
        {
             // Try fallback to asset library or attached config
             characterId = conversationPartner.GetCharacterId();
             if (string.IsNullOrEmpty(characterId))
             {
                 var config = conversationPartner.GetComponent<AvatarConfiguration>();
                 if (config != null) characterId = config.GetId();
             }
        }
        
        // Use default character if none specified
        if (string.IsNullOrEmpty(characterId))
        {
            characterId = KIAssistentClient.Instance.GetDefaultCharacterId();
        }
        
        if (string.IsNullOrEmpty(characterId))
        {
            Debug.LogError("PRINOLORConversationHandler: No character ID configured!");
            infoMessage.SetActive(true);
            infoMessageText.text = "Fehler: Kein KI-Charakter konfiguriert.";
            return;
        }
        
        // Generate session ID if not already set (starts fresh conversation each time UI opens)
        if (string.IsNullOrEmpty(sessionId))
        {
            // Made once per conversation. GatherConversationPartner and FinishConversation reset
            // it to null, and OnStreamComplete may replace it with the server's ID.
            sessionId = KIAssistentClient.Instance.GenerateSessionId();
            Debug.Log($"PRINOLORConversationHandler: New session ID: {sessionId}");
        }
        
        // Store user message for potential restore
        pendingUserMessage = inputField.text;
        
        // Both flags are set before the request starts and cleared in OnStreamComplete or
        // OnStreamError. Until then they block sends, prompt flushing and recording.
        waitingForReply = true;
        _isStreaming = true;
        sendButton.interactable = false;
        // The previous reply's voice and caption reveal end here, so they cannot run on the new
        // bubble or speak over the new reply; its caption shows in full.
        StopAvatarSpeech();
        if (_currentStreamingText != null) _currentStreamingText.maxVisibleCharacters = int.MaxValue;

        // Create user chat message (colored bubble, right-aligned)
        if (_transcript != null)
            _transcript.AddUserBubble(pendingUserMessage, userOwnerName);
        else
            CreateChatMessage(pendingUserMessage, MessageAlignment.RIGHT, userOwnerName);

        // Create AI message placeholder with streaming cursor
        if (_transcript != null)
        {
            // The AI bubble starts as the "▌" cursor. OnChunkReceived keeps the cursor at the end
            // as text arrives, and OnStreamComplete replaces everything.
            _currentStreamingText = _transcript.AddAiBubble(aiOwnerName);
            if (_currentStreamingText != null) _currentStreamingText.text = "▌";
        }
        else
        {
            GameObject aiMessageObj = CreateChatMessageAndReturn("▌", MessageAlignment.LEFT, aiOwnerName);
            // Without a ChatTranscriptView, the streaming target is the child TMP_Text named
            // "Message", falling back to a TMP_Text on the bubble root.
            // The search starts empty, so a reply never streams into the previous bubble.
            _currentStreamingText = null;
            foreach (var text in aiMessageObj.GetComponentsInChildren<TMP_Text>())
            {
                if (text.gameObject.name == "Message")
                {
                    _currentStreamingText = text;
                    break;
                }
            }
            if (_currentStreamingText == null)
            {
                _currentStreamingText = aiMessageObj.GetComponent<TMP_Text>();
            }
        }
        
        // Start streaming request
        KIAssistentClient.Instance.SendMessageStreaming(
            characterId: characterId,
            message: pendingUserMessage,
            sessionId: sessionId,
            onChunk: OnChunkReceived,
            onComplete: OnStreamComplete,
            onError: OnStreamError
        );
        
        // By this point the text lives in pendingUserMessage and the bubble, so clearing the field
        // loses nothing; focus returns to it for the next message.
        ClearInputField();
        FocusInput();
    }

    /// <summary>
    /// Queues a prompt to be sent as soon as the window is open and no reply is pending.
    /// </summary>
    public void SubmitPrompt(string prompt)
    {
        // Null or empty prompts are ignored and do not cancel one that is already waiting.
        if (string.IsNullOrEmpty(prompt)) return;
        _pendingPrompt = prompt;
        TryFlushPendingPrompt();
    }

    /// <summary>
    /// Polled from Update each frame while active, so a prompt submitted while the window is closed
    /// or a reply is running goes out as soon as both clear. The slot is emptied before
    /// SendMessage, so a refused send is not retried.
    /// </summary>
    private void TryFlushPendingPrompt()
    {
        if (string.IsNullOrEmpty(_pendingPrompt)) return;
        if (!Active || inputField == null) return;
        if (waitingForReply || _isStreaming) return;

        string prompt = _pendingPrompt;
        _pendingPrompt = null;
        // SendMessage reads the field, so the prompt takes the same path as typed text and
        // replaces whatever was typed.
        inputField.text = prompt;
        SendMessage();
    }

    /// <summary>
    /// Layout components are set up before the transcript is configured with contentArea,
    /// scrollRect (found in Awake) and messagePrefab.
    /// </summary>
    private void Start()
    {
        EnsureLayoutConfiguration();
        if (contentArea is RectTransform contentRect)
        {
            // Reuses a ChatTranscriptView already on this object or adds one. If contentArea is
            // not a RectTransform, _transcript stays null and the CreateChatMessage path is used.
            _transcript = gameObject.GetComponent<ChatTranscriptView>() ?? gameObject.AddComponent<ChatTranscriptView>();
            _transcript.Configure(contentRect, scrollRect, messagePrefab);
        }
    }
    
    /// <summary>
    /// Called when a chunk of text is received during streaming
    /// </summary>
    void OnChunkReceived(string chunk)
    {
        // Determine if TTS is enabled (has valid voice ID)
        bool hasTts = false;
        // Voice is assumed when the partner has an AvatarConfiguration with a non-empty
        // openAiVoiceId and TtsService reports being configured. This check runs again for every
        // chunk.
        if (conversationPartner != null)
        {
             var config = conversationPartner.GetComponent<AvatarConfiguration>();
             if (config != null && !string.IsNullOrEmpty(config.openAiVoiceId) && TtsService.Instance.IsConfigured())
             {
                 hasTts = true;
             }
        }

        if (_currentStreamingText != null)
        {
            if (!hasTts)
            {
                 // Default behavior: Stream text immediately
                 string currentText = _currentStreamingText.text;
                 // Example: "Hal▌" plus the chunk "lo" gives "Hallo▌". The cursor is stripped
                 // before appending, so only one stays at the end.
                 if (currentText.EndsWith("▌"))
                     currentText = currentText.Substring(0, currentText.Length - 1);
                     
                 _currentStreamingText.text = currentText + chunk + "▌";
                 
                 ScrollToBottomIfPossible();
            }
            else
            {
                // If TTS is enabled, we hold back text until completion to sync with voice
                // and show a simple "Thinking..." instead.
                if (_currentStreamingText.text != "<i>Thinking...</i>")
                {
                    // Chunks are not kept here, because OnStreamComplete receives the full text.
                    // The comparison avoids rewriting the same caption for every chunk.
                    _currentStreamingText.text = "<i>Thinking...</i>"; 
                }
            }
        }
    }
    
    /// <summary>
    /// Called when streaming is complete
    /// </summary>
    void OnStreamComplete(string fullText, TokenUsage usage, string issuedSessionId)
    {
        // The flags and the send button are released first, so the user can send again while the
        // reply is still being spoken; SendMessage then stops that speech.
        _isStreaming = false;
        waitingForReply = false;
        sendButton.interactable = true;
        
        // Update session ID from server
        if (!string.IsNullOrEmpty(issuedSessionId) && issuedSessionId != sessionId)
        {
            // The server's session ID replaces the one made in SendMessage, so later messages
            // continue that server session.
            Debug.Log($"PRINOLORConversationHandler: Adopting server session ID: {issuedSessionId}");
            sessionId = issuedSessionId;
        }
        
        // 1. Clean text and parse animations
        string cleanText = "";
        // Each entry pairs a tag's inner text with its character position in the text once all
        // tags are removed.
        var triggeredAnimations = new List<(string tag, int index)>();
        
        // Find [tag] markers and record where each one starts in the clean text
        var matches = Regex.Matches(fullText, @"\[(.*?)\]");
        // currentOffset sums the lengths of the tags already passed, turning positions in fullText
        // into positions in the clean text. Example: in "Hi [wave]there [nod]ok", "[wave]" at 3
        // stays 3. "[nod]" at 15, minus 6, gives 9, where "ok" starts in "Hi there ok".
        int currentOffset = 0;
        
        foreach (Match match in matches)
        {
            // The lazy pattern ends each tag at the first "]", so "[a][b]" yields two tags and
            // "[]" yields an empty tag name.
            string tag = match.Groups[1].Value;
            // The index in the CLEAN text where this animation starts
            int cleanStartIndex = match.Index - currentOffset;
            
            if (cleanStartIndex < 0) cleanStartIndex = 0;
            
            triggeredAnimations.Add((tag, cleanStartIndex));
            
            // Update offset for next tags
            currentOffset += match.Length;
        }
        
        // Uses the same pattern as the scan above, so each recorded tag corresponds to exactly one
        // removed span.
        cleanText = Regex.Replace(fullText, @"\[(.*?)\]", "");
        cleanText = cleanText.Trim();
        
        // 2. Handle TTS if enabled
        AvatarConfiguration config = null;
        if (conversationPartner != null)
        {
            // Check if it's an Avatar with TTS config
            config = conversationPartner.GetComponent<AvatarConfiguration>();
        }
        
        string openAiVoice = (config != null) ? config.openAiVoiceId : null;
        string elVoice = (config != null) ? config.GetElevenLabsVoiceId() : null;

        // The voice branch needs only an AvatarConfiguration and a configured TtsService. Either
        // voice ID may be null here, and both are passed to StreamSpeech.
        if (config != null && TtsService.Instance.IsConfigured())
        {
            // Captures the current generation. If SendMessage or FinishConversation calls
            // StopAvatarSpeech before the speech callbacks run, those callbacks see a different
            // value and do nothing.
            int speechGen = _speechGeneration;
            var bubble = _currentStreamingText != null
                ? _currentStreamingText.GetComponentInParent<ChatbotMessage>()
                : null;
            if (_currentStreamingText != null)
            {
                _currentStreamingText.text = cleanText;
                // The full clean text goes in now so the bubble can be sized for it.
                // maxVisibleCharacters 0 hides it until RevealCaptionRoutine or the error path
                // shows it.
                _currentStreamingText.maxVisibleCharacters = 0;
                if (bubble != null) bubble.ResizeAfterTextChange();
            }

            // Notify transcript of the new caption, then reveal.
            if (_transcript != null && _currentStreamingText != null)
            {
                _transcript.NotifyStreamingCaptionChanged(bubble, _currentStreamingText);
                _transcript.BeginReveal(_currentStreamingText);
            }

            // Audio Source Setup
            AudioSource audioSource = null;
            // The partner's AudioSource, created if missing, is set fully 3D (spatialBlend 1) and
            // given the room's range, so the voice comes from the avatar's position.
            if (conversationPartner != null)
            {
                audioSource = conversationPartner.GetComponent<AudioSource>();
                if (audioSource == null) audioSource = conversationPartner.gameObject.AddComponent<AudioSource>();
                audioSource.spatialBlend = 1f;
                RoomAudioRange.Apply(audioSource);
            }

            // Estimated clip duration for the reveal ticker
            float estDuration = Mathf.Max(1f, cleanText.Length / 15f);
            // estDuration is about 15 characters per second with a 1 second minimum. Example: 45
            // characters give 3 seconds, and 10 characters give 0.67, raised to 1. The estimate
            // paces both the caption reveal and gesture timing.
            TtsService.Instance.StreamSpeech(
                cleanText,
                elVoice,
                openAiVoice,
                audioSource,
                onStart: () => {
                    // Gestures and caption reveal start together from onStart. A previous reveal
                    // is stopped first, so two loops never write the same caption at once.
                    if (speechGen != _speechGeneration) return;
                    // Reveal must not block animation triggering
                    TriggerAnimations(triggeredAnimations, estDuration, cleanText.Length);
                    if (_revealCoroutine != null) StopCoroutine(_revealCoroutine);
                    _revealCoroutine = StartCoroutine(RevealCaptionRoutine(_currentStreamingText, estDuration, speechGen));
                },
                onPlaybackStart: () => { },
                onError: (err) => {
                    // On a speech error, the whole caption is shown at once and gestures still
                    // play on the estimated timing, so the reply is not left hidden.
                    if (speechGen != _speechGeneration) return;
                    Debug.LogError($"TTS Error: {err}");
                    if (_currentStreamingText != null) _currentStreamingText.maxVisibleCharacters = int.MaxValue;
                    if (_transcript != null) _transcript.EndReveal();
                    TriggerAnimations(triggeredAnimations, estDuration, cleanText.Length);
                }
            );
        }
        else
        {
            // No TTS: Set full text generally
            if (_currentStreamingText != null)
            {
                // Without voice, the final text replaces the streamed one, removing the cursor and
                // the tags that were visible while streaming.
                _currentStreamingText.text = cleanText;

                // Resize bubble now that the text has its final value.
                var bubble = _currentStreamingText.GetComponentInParent<ChatbotMessage>();
                if (bubble != null) bubble.ResizeAfterTextChange();
            }
            
            // Estimate duration: ~15 chars per second
            float estDuration = cleanText.Length / 15f;
            
            // There is no 1 second minimum here. An empty reply gives 0 seconds, so a default
            // gesture fires once with no wait and tagged ones fire at once.
            TriggerAnimations(triggeredAnimations, estDuration, cleanText.Length);
        }
        
        // Log token usage
        if (usage != null && usage.total_tokens > 0)
        {
            Debug.Log($"PRINOLORConversationHandler: Tokens used - {usage.total_tokens} (in: {usage.input_tokens}, out: {usage.output_tokens})");
        }
    }

    /// <summary>
    /// Needs both a partner and an AvatarAnimationConfiguration on it; otherwise the tags are
    /// dropped. With no tags a default talk gesture plays; otherwise each tag plays at the point
    /// proportional to where it sat in the text.
    /// </summary>
    private void TriggerAnimations(List<(string tag, int index)> animationTags, float totalDuration, int totalTextLength)
    {
        if (conversationPartner == null) return;
        
        AvatarAnimationConfiguration animConfig = conversationPartner.GetComponent<AvatarAnimationConfiguration>();
        if (animConfig == null) return;
        
        // Dynamic gesturing: when the reply carries no tags, play default talk
        // gestures spread over the reply.
        if (animationTags.Count == 0)
        {
            StartCoroutine(PlayDefaultTalkGesture(animConfig, totalDuration));
            return;
        }

        StartCoroutine(PlayAnimationsSequence(animationTags, animConfig, totalDuration, totalTextLength));
    }

    /// <summary>
    /// Chooses the animation whose key is "Reden", ignoring case, or else the first entry in the
    /// dictionary's enumeration order. With no usable value, nothing plays.
    /// </summary>
    private IEnumerator PlayDefaultTalkGesture(AvatarAnimationConfiguration animConfig, float totalDuration)
    {
        string trigger = null;
        foreach (var pair in animConfig.Animations)
        {
            if (string.Equals(pair.Key, "Reden", System.StringComparison.OrdinalIgnoreCase))
            { trigger = pair.Value; break; }
        }
        if (trigger == null)
        {
            foreach (var pair in animConfig.Animations) { trigger = pair.Value; break; }
        }
        if (string.IsNullOrEmpty(trigger)) yield break;

        // One gesture every ~3 seconds
        int shots = totalDuration > 0f ? Mathf.Clamp(Mathf.RoundToInt(totalDuration / 3f), 1, 6) : 1;
        Debug.Log($"[AI Animation] No tags in reply — default talk gesture '{trigger}' x{shots} over {totalDuration:F1}s");

        // Example: 10 seconds gives round(3.33) = 3 shots, one every 3.33 seconds. 20 seconds
        // gives 7, clamped to 6, and 1 second gives 0, raised to 1. Each trigger fires before its
        // wait, so the first plays at once.
        for (int s = 0; s < shots; s++)
        {
            animConfig.CmdTriggerAnimation(trigger);
            yield return new WaitForSeconds(totalDuration / Mathf.Max(1, shots));
        }
    }
    
    /// <summary>
    /// Tags play in text order, at the fraction index / length of totalDuration, measured from when
    /// the coroutine started. Example: a tag at character 30 of 60 with 4 seconds fires 2 seconds
    /// in. A tag whose time has already passed fires right away, so tags never reorder.
    /// </summary>
    private IEnumerator PlayAnimationsSequence(
        List<(string tag, int index)> tags,
        AvatarAnimationConfiguration animConfig,
        float totalDuration,
        int totalTextLength)
    {
        float startTime = Time.time;
        
        foreach (var tagInfo in tags)
        {
            string tag = tagInfo.tag;
            int charIndex = tagInfo.index;
            
            // Calculate when this animation should trigger
            float percentage = 0f;
            if (totalTextLength > 0)
            {
                percentage = (float)charIndex / totalTextLength;
            }
            
            float targetTime = percentage * totalDuration;
            float elapsed = Time.time - startTime;
            
            // Waiting only for the remaining gap keeps the schedule from drifting as earlier waits
            // and triggers take time.
            if (targetTime > elapsed)
            {
                yield return new WaitForSeconds(targetTime - elapsed);
            }
            
            // Find animation name
            string animName = null;
            // Tag lookup ignores case, so "[Wave]" matches a key "wave". Unmatched tags log the
            // available keys and are skipped.
            foreach(var pair in animConfig.Animations)
            {
                if (string.Equals(pair.Key, tag, System.StringComparison.OrdinalIgnoreCase))
                {
                    animName = pair.Value;
                    break;
                }
            }
            
            if (!string.IsNullOrEmpty(animName))
            {
                Debug.Log($"[AI Animation] Triggering at {Time.time - startTime:F2}s: {tag} -> {animName}");
                animConfig.CmdTriggerAnimation(animName);
            }
            else
            {
                Debug.LogWarning($"[AI Animation] Tag '{tag}' not found in configuration.");
                // List available keys for debugging
                string availableKeys = string.Join(", ", animConfig.Animations.Keys);
                Debug.LogWarning($"[AI Animation] Available keys: {availableKeys}");
            }
        }
    }
    
    /// <summary>
    /// Called when streaming encounters an error
    /// </summary>
    void OnStreamError(string error)
    {
        // Releases the same flags as OnStreamComplete, so the user can retry at once; no speech or
        // gestures start.
        _isStreaming = false;
        waitingForReply = false;
        sendButton.interactable = true;
        
        Debug.LogError($"PRINOLORConversationHandler: Stream error: {error}");
        
        // Show error message
        infoMessage.SetActive(true);
        infoMessageText.text = "Fehler: " + error;
        
        // Update current message to show error occurred
        if (_currentStreamingText != null)
        {
            // Keeps whatever text had streamed, drops the cursor and appends the error marker. The
            // red colour is set on this bubble's text only; later bubbles are separate instances
            // of the prefab.
            string currentText = _currentStreamingText.text;
            if (currentText.EndsWith("▌"))
                currentText = currentText.Substring(0, currentText.Length - 1);
            _currentStreamingText.text = currentText + " [FEHLER]";
            _currentStreamingText.color = Color.red;
        }
    }
    
    /// <summary>
    /// Public callback for a send result: true does nothing, and false shows the notice and
    /// re-enables sending. Only waitingForReply is cleared here; _isStreaming is left to the
    /// streaming callbacks.
    /// </summary>
    public void MessageSendingStatus(bool status)
    {
        if (!status)
        {
            Debug.Log("PRINOLORConversationHandler: Message could not be send.");
            infoMessage.SetActive(true);
            infoMessageText.text = "Leider konnte die Nachricht nicht gesendet werden. Versuche es nach einer kurzen Weile erneut.";
            waitingForReply = false;
            sendButton.interactable = true;
        }
    }

    /// <summary>
    /// Public callback taking a whole reply at once. It adds a left-aligned bubble through
    /// CreateChatMessage, outside the transcript and without tag, voice or gesture handling.
    /// IsNullOrEmpty here is the string extension from WebSocketSharp.
    /// </summary>
    public void ChatbotAnswerReceived(string reply)
    {
        if (!reply.IsNullOrEmpty())
        {
            CreateChatMessage(reply, MessageAlignment.LEFT, aiOwnerName);
            waitingForReply = false;
            sendButton.interactable = true;
            return;
        }
        
        Debug.Log("PRINOLORConversationHandler: Received message was empty.");
        infoMessage.SetActive(true);
        infoMessageText.text = "Es gab einen Fehler beim Empfangen der Nachricht. Versuche es bitte erneut.";
        waitingForReply = false;
        sendButton.interactable = true;
    }
    
    /// <summary>
    /// Overload with no owner label; on the fallback path, the owner text object is then hidden.
    /// </summary>
    void CreateChatMessage(string text, MessageAlignment alignment) { CreateChatMessage(text, alignment, null); }
    void CreateChatMessage(string text, MessageAlignment alignment, string owner)
    {
        // Without a prefab or content area, nothing is created and the message appears only in the
        // log.
        if (messagePrefab == null || contentArea == null)
        {
            Debug.LogError("PRINOLORConversationHandler: messagePrefab or contentArea is not assigned.");
            return;
        }
        
        // The child count before adding tells whether this is the first bubble, which gets 5 extra
        // top padding.
        int before = contentArea.childCount;
        GameObject newMessage = Instantiate(messagePrefab);
        newMessage.transform.SetParent(contentArea, false);
        newMessage.SetActive(true);
        var msgRect = newMessage.GetComponent<RectTransform>();
        if (msgRect != null)
        {
            // Position, rotation and scale start from neutral values before the layout group
            // places the bubble.
            msgRect.anchoredPosition3D = Vector3.zero;
            msgRect.localRotation = Quaternion.identity;
            msgRect.localScale = Vector3.one;
        }
        
        try 
        {
            var msg = newMessage.GetComponent<ChatbotMessage>();
            if (msg != null)
            {
                if (before == 0)
                {
                    msg.SetExtraTopPadding(5);
                }
                msg.Init(text, alignment, owner);
            }
            else
            {
                // Fallback for prefabs without ChatbotMessage: text objects whose name contains
                // "MessageOwner" get the owner, and every other text object, inactive ones
                // included, gets the message.
                var texts = newMessage.GetComponentsInChildren<TextMeshProUGUI>(true);
                foreach (var t in texts)
                {
                    if (t.gameObject.name.Contains("MessageOwner", System.StringComparison.OrdinalIgnoreCase))
                    {
                        t.text = owner ?? string.Empty;
                        t.gameObject.SetActive(!string.IsNullOrEmpty(owner));
                    }
                    else
                    {
                        t.text = text; 
                    }
                }
            }

            var newRect = newMessage.transform as RectTransform;
            if (newRect != null)
            {
                // Rebuilds the bubble's own layout now and also marks it for the next pass. The
                // content area is then rebuilt below, and again after a few frames.
                LayoutRebuilder.ForceRebuildLayoutImmediate(newRect);
                LayoutRebuilder.MarkLayoutForRebuild(newRect);
            }
        }
        catch(System.Exception e)
        {
            Debug.LogError("PRINOLORConversationHandler: Exception during message init: " + e.Message + "\n" + e.StackTrace);
        }
        // Added to the list even if init threw, so ClearMessages still destroys it.
        chatMessageList.Add(newMessage);
        try
        {
            // Layout errors are swallowed so that a failed rebuild does not stop the coroutine and
            // scroll that follow.
            Canvas.ForceUpdateCanvases();
            LayoutRebuild();
        }
        catch { }
        StartCoroutine(ForceLayoutUpdateNextFrame());
        ScrollToBottomIfPossible();
        Debug.Log($"PRINOLORConversationHandler: Added message to '{contentArea.name}'. Children before={before}, after={contentArea.childCount}");
    }
    
    /// <summary>
    /// Creates a chat message and returns the GameObject for later reference.
    /// </summary>
    GameObject CreateChatMessageAndReturn(string text, MessageAlignment alignment, string owner)
    {
        // Same steps as CreateChatMessage, except that the transform is not reset and the instance
        // is returned; returns null when the prefab or content area is missing.
        if (messagePrefab == null || contentArea == null)
        {
            Debug.LogError("PRINOLORConversationHandler: messagePrefab or contentArea is not assigned.");
            return null;
        }
        
        int before = contentArea.childCount;
        GameObject newMessage = Instantiate(messagePrefab);
        newMessage.transform.SetParent(contentArea, false);
        newMessage.SetActive(true);
        
        try 
        {
            var msg = newMessage.GetComponent<ChatbotMessage>();
            if (msg != null)
            {
                if (before == 0)
                {
                    msg.SetExtraTopPadding(5);
                }
                msg.Init(text, alignment, owner);
            }
            else
            {
                var texts = newMessage.GetComponentsInChildren<TextMeshProUGUI>(true);
                foreach (var t in texts)
                {
                    if (t.gameObject.name.Contains("MessageOwner", System.StringComparison.OrdinalIgnoreCase))
                    {
                        t.text = owner ?? string.Empty;
                        t.gameObject.SetActive(!string.IsNullOrEmpty(owner));
                    }
                    else
                    {
                        t.text = text; 
                    }
                }
            }

            var newRect = newMessage.transform as RectTransform;
            if (newRect != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(newRect);
                LayoutRebuilder.MarkLayoutForRebuild(newRect);
            }
        }
        catch(System.Exception e)
        {
            Debug.LogError("PRINOLORConversationHandler: Exception during message init: " + e.Message + "\n" + e.StackTrace);
        }
        chatMessageList.Add(newMessage);
        try
        {
            Canvas.ForceUpdateCanvases();
            LayoutRebuild();
        }
        catch { }
        StartCoroutine(ForceLayoutUpdateNextFrame());
        ScrollToBottomIfPossible();
        return newMessage;
    }
    
    // #region Audio Recording & STT

    public void ToggleRecording()
    {
        // For a button: stops and transcribes when recording, otherwise starts. Unlike the hotkey
        // path in Update, it does not look at waitingForReply or _isStreaming.
        if (_isRecording)
            StopRecordingAndTranscribe();
        else
            StartRecording();
    }

    public void StartRecording()
    {
        // With no microphone device, nothing changes and _isRecording stays false.
        if (Microphone.devices.Length == 0)
        {
            Debug.LogError("No microphone found!");
            return;
        }

        // Records from the default device (null) into a non-looping 60 second clip at 44100 Hz;
        // sound after 60 seconds is not kept.
        _isRecording = true;
        // Start recording (max 60s)
        _recordingClip = Microphone.Start(null, false, 60, 44100);

        if (inputField != null)
        {
            inputField.text = "";
            // The field is disabled so typing cannot mix with the recording; the transcription
            // callbacks or CloseWindow enable it again.
            inputField.interactable = false;
        }
        
        if (inputText != null)
        {
            inputText.text = "Recording... (Click to Stop)";
        }
        
        ResetInputFieldHeight();
    }

    public void StopRecordingAndTranscribe()
    {
        if (!_isRecording) return;

        // Read before Microphone.End stops the device. The position counts samples written and is
        // passed with the clip to TranscribeAudio. Example: 3 seconds at 44100 Hz give 132300.
        int position = Microphone.GetPosition(null);
        _isRecording = false;
        Microphone.End(null);

        if (inputText != null)
        {
            inputText.text = "Transcribing...";
        }
        
        // A position of 0 falls back to the full clip length, 60 × 44100 = 2646000 samples.
        if (position <= 0)
        {
             // Fallback if position fails (e.g. microphone disconnected)
             position = _recordingClip.samples; // Approximation
        }

        Debug.Log($"Recorded samples: {position}");

        OpenAIAudioClient.Instance.TranscribeAudio(_recordingClip, position,
            (transcription) => {
                // On success, the text goes into the field and is sent right away through the
                // normal SendMessage checks.
                if (inputField != null)
                {
                    inputField.interactable = true;
                    inputField.text = transcription;
                    SendMessage(); // Auto-send on hold-release transcript
                }
            },
            (error) => {
                // On failure, the field is enabled again, the error text shows in inputText and
                // nothing is sent.
                Debug.LogError("STT Error: " + error);
                if (inputField != null) inputField.interactable = true;
                if (inputText != null) inputText.text = "Error transcribing.";
            }
        );
    }
    
    // #endregion

    private void PlayAudioOnAvatar(AudioClip clip)
    {
        // Uses the same AudioSource setup as the voice path in OnStreamComplete: the partner's own
        // source, created if missing, fully 3D and given the room's range.
        if (conversationPartner == null) return;
        
        var audioSource = conversationPartner.GetComponent<AudioSource>();
        if (audioSource == null)
        {
             audioSource = conversationPartner.gameObject.AddComponent<AudioSource>();
        }
        
        audioSource.spatialBlend = 1f; // 3D sound
        RoomAudioRange.Apply(audioSource);

        audioSource.clip = clip;
        audioSource.Play();
    }
    
    /// <summary>
    /// Stops avatar speech immediately.
    /// </summary>
    private void StopAvatarSpeech()
    {
        // The generation is bumped before the partner check, so pending speech callbacks and
        // reveals are invalidated even when there is no partner to silence.
        _speechGeneration++;
        if (conversationPartner == null) return;

        var audioSource = conversationPartner.GetComponent<AudioSource>();
        // Only a playing source is stopped and has its clip cleared; an idle source is left as it
        // is.
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Stop();
            audioSource.clip = null;
        }
    }
    
    /// <summary>
    /// Sets the AI owner name for display in chat messages.
    /// </summary>
    public void SetAiOwnerName(string name)
    {
        // Takes effect for bubbles created afterwards; existing bubbles keep the label they were
        // made with.
        aiOwnerName = name;
    }
    
    /// <summary>
    /// Sets the character ID for KI-Assistent API calls.
    /// </summary>
    public void SetCurrentCharacterId(string id)
    {
        // GatherConversationPartner overrides this only when the partner carries a stored ID;
        // FinishConversation clears it.
        currentCharacterId = id;
    }
    
    
    /// <summary>
    /// Sets the conversation partner which will be the BotAvatar that is talked to.
    /// </summary>
    public void SetConversationPartner(AssetLibraryObject convPartner)
    {
        // Only swaps the reference; IsInActiveConversation on either partner is not changed here.
        conversationPartner = convPartner;
    }
    
    /// <summary>
    /// Gets the conversation partner on opening the UI.
    /// </summary>
    private void GatherConversationPartner()
    {
        // The partner is the one PRINOLORCredentialsUI holds. With none, the error is logged and
        // the label, character ID, session and camera stay as they were.
        conversationPartner = PRINOLORCredentialsUI.Instance.GetConversationPartner();
        if (conversationPartner == null)
        {
            Debug.LogError("PRINOLORConversationHandler: AssetLibraryObject conversationPartner cannot be null");
            return;
        }
        // Marks the partner as busy; FinishConversation clears the flag.
        conversationPartner.IsInActiveConversation = true;
        
        // Get owner name from AssetLibraryObject DisplayName or avatar's gameobject name
        if (!string.IsNullOrEmpty(conversationPartner.DisplayName))
        {
            aiOwnerName = conversationPartner.DisplayName;
        }
        else
        {
            // Example: a partner object named "Guide(Clone)" with no display name gets the label
            // "Guide".
            aiOwnerName = conversationPartner.gameObject.name.Replace("(Clone)", "").Trim();
        }
        
        // Get character ID from AssetLibraryObject stored values
        string storedCharacterId = conversationPartner.GetCharacterId();
        // An empty stored ID leaves an ID set earlier through SetCurrentCharacterId in place; if
        // both are empty, SendMessage falls back further.
        if (!string.IsNullOrEmpty(storedCharacterId))
        {
            currentCharacterId = storedCharacterId;
        }
        
        // Reset session ID - new conversation starts new session
        sessionId = null;
        
        // Log available animation tags
        var animConfig = conversationPartner.GetComponent<AvatarAnimationConfiguration>();
        if (animConfig != null && animConfig.Animations.Count > 0)
        {
            var keys = string.Join(", ", animConfig.Animations.Keys);
            Debug.Log($"[AI Animations] Available for {conversationPartner.name}: {keys}");
        }
        
        FocusCameraOnPartner();
    }

    /// <summary>
    /// Pulls the camera onto the conversation partner.
    /// </summary>
    private void FocusCameraOnPartner()
    {
        // Does nothing without a partner, a player or a camera rig.
        if (conversationPartner == null || SimplePlayerMovement.Instance == null ||
            SimplePlayerMovement.Instance.CameraRig == null) return;

        // Sets zoom 1 and a yaw facing the partner. The height difference is dropped, so the
        // camera only turns around the vertical axis.
        SimplePlayerMovement.Instance.CameraRig.SetZoomLevel(1f);

        Vector3 toPartner = conversationPartner.transform.position - SimplePlayerMovement.Instance.transform.position;
        toPartner.y = 0f;
        // Skips rotation when partner and player are within about 0.03 units horizontally (0.001
        // squared), where LookRotation has no usable direction.
        if (toPartner.sqrMagnitude > 0.001f)
        {
            Quaternion frame = Quaternion.LookRotation(toPartner);
            SimplePlayerMovement.Instance.CameraRig.ForceRotation(frame.eulerAngles.y);
        }
    }
    
    /// <summary>
    /// Ends the conversation fully. Speech stops first, and its generation bump cancels reveals and
    /// pending callbacks; then state is reset, the partner is released in both places that hold it,
    /// bubbles are cleared and the window closes. It also runs when PRINOLORInterruptConversationUI
    /// raises its event.
    /// </summary>
    void FinishConversation()
    {
        // Stop any ongoing speech before closing
        StopAvatarSpeech();
        
        ActiveConversation = false;
        waitingForReply = false;
        _isStreaming = false;
        // With the streaming target dropped, a reply still arriving writes nowhere, because the
        // chunk and completion handlers skip a null caption.
        _currentStreamingText = null;
        _pendingPrompt = null;
        if (conversationPartner != null)
            conversationPartner.IsInActiveConversation = false;
        // Clear references; actual state lives in AssetLibraryObject
        SetConversationPartner(null);
        PRINOLORCredentialsUI.Instance.SetConversationPartner(null);
        currentCharacterId = null;
        sessionId = null;
        
        // Clear chat history for next conversation
        ClearChatHistory();
        
        CloseWindow();
    }

    /// <summary>
    /// Destroys all chat message GameObjects without closing the window.
    /// </summary>
    void ClearMessages()
    {
        // Destroy takes effect after the current frame's update, so the objects vanish then; the
        // list is emptied at once.
        foreach (var messageObj in chatMessageList)
        {
            Destroy(messageObj);
        }
        chatMessageList.Clear();
    }

    /// <summary>
    /// Clears all chat messages from the UI.
    /// Called when conversation is finished to start fresh next time.
    /// </summary>
    public void ClearChatHistory()
    {
        ClearMessages();
        // With a transcript the bubbles are its children, not in chatMessageList.
        if (_transcript != null) _transcript.Clear();
        // Errors from the rebuild or the scroll are swallowed, so clearing cannot throw out of
        // FinishConversation before CloseWindow runs.
        try { LayoutRebuild(); ScrollToBottomIfPossible(); } catch { }
    }
    
    /// <summary>
    /// Starts loading animation to spin the pleh symbol.
    /// </summary>
    void StartLoadingAnimation()
    {
        // Shows the symbol object before starting its animation; StopLoadingAnimation does the
        // reverse in the opposite order.
        Debug.Log("PRINOLORConversationHandler: Started Loading");
        animatedLoadingSymbols.gameObject.SetActive(true);
        animatedLoadingSymbols.StartLoadingAnimation();
    }
    
    /// <summary>
    /// Stops loading animation to spin the pleh symbol.
    /// </summary>
    void StopLoadingAnimation()
    {
        Debug.Log("PRINOLORConversationHandler: Stop Loading");
        animatedLoadingSymbols.StopLoadingAnimation();
        animatedLoadingSymbols.gameObject.SetActive(false);
    }

    /// <summary>
    /// On the fallback path, a vertical normalized position of 0 is the bottom of the ScrollRect,
    /// where the newest bubble sits.
    /// </summary>
    void ScrollToBottomIfPossible()
    {
        if (_transcript != null)
        {
            _transcript.ScrollToBottom();
        }
        else if (scrollRect != null)
        {
            scrollRect.verticalNormalizedPosition = 0f;
        }
    }

    /// <summary>Ticker for the bubble currently being spoken.</summary>
    private IEnumerator RevealCaptionRoutine(TMP_Text caption, float duration, int gen)
    {
        // A null caption ends the reveal at once so the transcript is not left in reveal mode.
        if (caption == null)
        {
            if (_transcript != null) _transcript.EndReveal();
            yield break;
        }
        // ForceMeshUpdate makes textInfo.characterCount reflect the caption just set; the Max
        // keeps the total at least 1.
        caption.ForceMeshUpdate();
        int total = Mathf.Max(1, caption.textInfo.characterCount);
        float start = Time.time;
        while (Time.time - start < duration)
        {
            // Leaves as soon as speech was stopped or the caption destroyed. The caption keeps
            // whatever part was visible, and SendMessage shows the previous bubble in full itself.
            if (gen != _speechGeneration || caption == null)
            {
                if (_transcript != null) _transcript.EndReveal();
                yield break;
            }
            // Example: 90 characters over 6 seconds show 30 after 2 seconds. Each frame recomputes
            // from elapsed time, so slow frames jump ahead rather than lag.
            float t = Mathf.Clamp01((Time.time - start) / duration);
            caption.maxVisibleCharacters = Mathf.FloorToInt(t * total);
            yield return null;
        }
        // At the end the cap is lifted entirely, which also undoes any rounding short of the last
        // character.
        if (caption != null) caption.maxVisibleCharacters = int.MaxValue;
        if (_transcript != null) _transcript.EndReveal();
    }
  
    /// <summary>
    /// Waits until the scroll content has its final size, then pins to the bottom.
    /// </summary>
    private IEnumerator ForceLayoutUpdateNextFrame()
    {
        // A few frames: prefab instantiation + content size fitter settle over frames
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        // After the waits, the canvas and content area are rebuilt, and the scroll follows one
        // frame later, once the ScrollRect has seen the new content height.
        Canvas.ForceUpdateCanvases();
        LayoutRebuild();
        yield return null;
        ScrollToBottomIfPossible();
    }

    /// <summary>
    /// Rebuilds only the content area's layout, immediately rather than in the canvas's next pass.
    /// </summary>
    void LayoutRebuild()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentArea as RectTransform);
    }
    
    
    /// <summary>
    /// Ensures the content area is visible and laid-out like other windows.
    /// Configures Content with vertical layout, scroll, sizing constraints.
    /// </summary>
    void EnsureLayoutConfiguration()
    {
        // Existing layout settings on the content area are overwritten here, not only added when
        // missing.
        if (contentArea == null) return;
        
        var vlg = contentArea.GetComponent<VerticalLayoutGroup>();
        if (vlg == null) vlg = contentArea.gameObject.AddComponent<VerticalLayoutGroup>();
        // Top padding 8, bottom 15, and 15 between bubbles. Children get full width and their
        // preferred height, and the ContentSizeFitter grows the content to fit them, which gives
        // the ScrollRect something to scroll.
        vlg.padding = new RectOffset(0, 0, 8, 15);
        vlg.spacing = 15;
        vlg.childAlignment = TextAnchor.UpperLeft;
        vlg.childControlWidth = true;
        vlg.childControlHeight = true;
        vlg.childForceExpandWidth = true;
        vlg.childForceExpandHeight = false;
        
        var fitter = contentArea.GetComponent<ContentSizeFitter>();
        if (fitter == null) fitter = contentArea.gameObject.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        
        if (scrollRect != null)
        {
            scrollRect.vertical = true;
            scrollRect.scrollSensitivity = 60f;
            // A clear Image with raycastTarget gives the ScrollRect a target for drag and wheel
            // events in the empty parts of the view.
            var viewportImage = scrollRect.GetComponent<Image>();
            if (viewportImage == null) viewportImage = scrollRect.gameObject.AddComponent<Image>();
            viewportImage.color = Color.clear;
            viewportImage.raycastTarget = true;
            // An unassigned scrollbar is taken from the first Scrollbar among the ScrollRect's
            // children, inactive ones included, and kept always visible.
            if (scrollRect.verticalScrollbar == null)
            {
                var existingScrollbar = scrollRect.transform.GetComponentInChildren<Scrollbar>(true);
                if (existingScrollbar != null)
                {
                    scrollRect.verticalScrollbar = existingScrollbar;
                    scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
                }
            }
        }
        
        // The same clear raycast Image on the content, so drags that start between bubbles still
        // reach the ScrollRect.
        var img = contentArea.GetComponent<Image>();
        if (img == null) img = contentArea.gameObject.AddComponent<Image>();
        img.color = Color.clear;
        img.raycastTarget = true;
    }
    
    /// <summary>
    /// Releases the hotkey block once Escape is physically released, then one
    /// frame later, so a fresh Escape keystroke is handled normally.
    /// </summary>
    IEnumerator DeferUnblockHotkeysAfterEscape()
    {
        while (Input.GetKey(KeyCode.Escape))
            yield return null;
        yield return null;
        HotkeyController.Instance.BlockHotkeys(false);
        // Cleared only here, so the flag stays set until the deferred unblock has run.
        _closingFromEscape = false;
    }
}
