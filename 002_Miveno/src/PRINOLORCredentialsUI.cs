/*
 * Collects a character ID and passes it to the connection manager's SendCredentials, showing a
 * loading panel meanwhile. The ID is either typed by the user or taken from a chosen AI
 * conversation partner. Opening the window attaches button listeners and clears the previous input
 * and error; closing removes the listeners. A failure reported through the manager's static event
 * stops the loading panel and shows the error text, so the user is back at the input panel. The
 * first instance becomes the static Instance, and any later copy destroys its GameObject.
 */
using _Miveno.Scripts.AssetLibrary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window that takes a character ID and hands it to PRINOLORConnectionManager, switching between the
/// input panel and a loading panel while the connection is attempted.
/// </summary>
public class PRINOLORCredentialsUI : UIWindow
{
    /// <summary>
    /// Set by the first instance to run Awake; the interrupt window reaches this window through it.
    /// </summary>
    public static PRINOLORCredentialsUI Instance;

    [Header("UI Components")]
    [SerializeField] private Button[] closeButtons;

    [Header("Credentials")]
    [SerializeField] private GameObject credentialsInput;
    [SerializeField] private TMP_InputField userIDInputField;
    [SerializeField] private GameObject userIDErrorText;
    [SerializeField] private Button confirmButton;

    [Header("Loading")]
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private AnimatedLoadingSymbols animatedLoadingSymbols;

    /// <summary>
    /// Partner for the next conversation; it is stored even when it is rejected as not being an AI
    /// character, and the close button resets it to null.
    /// </summary>
    private AssetLibraryObject conversationPartner;
    /// <summary>
    /// Trimmed ID last accepted by validation or taken from the partner; this is the value
    /// SendCredentials receives.
    /// </summary>
    private string userID;
    private const int INVALID_USER_ID = -1;

    #region Initialization

    private void Awake()
    {
        base.Awake();
        // Destroy is deferred to the end of the frame, so a duplicate still subscribes below; its
        // OnDestroy removes that handler again.
        InitializeSingleton();
        // The failure handler is attached in Awake and detached only in OnDestroy, so errors arrive
        // even while the window is closed.
        SubscribeToEvents();
    }

    private void Start()
    {
        // Start runs after every Awake, so serialized references are checked once they are in
        // place; missing ones are only logged and do not stop the code that follows.
        ValidateSerializedFields();
        InitializeUI();
    }

    /// <summary>The static event outlives the window: a destroyed window leaves it.</summary>
    private void OnDestroy()
    {
        base.OnDestroy();
        PRINOLORConnectionManager.OnConnectionFailed -= OnConnectionFailed;
    }

    private void InitializeSingleton()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning("Multiple instances of PRINOLORCredentialsUI found. Destroying duplicate.");
            Destroy(gameObject);
        }
    }

    private void SubscribeToEvents()
    {
        PRINOLORConnectionManager.OnConnectionFailed += OnConnectionFailed;
    }

    #endregion

    #region Public API

    public void ToggleCredentialsUI()
    {
        if (Active)
        {
            CloseCredentialsUI();
        }
        else
        {
            OpenCredentialsUI();
        }
    }

    /// <summary>
    /// Reached both from the manager's event and directly from SendCredentialsToService when there
    /// is no manager. The loading panel is stopped only while the animation reports loading, but
    /// the error text is shown in every case.
    /// </summary>
    public void OnConnectionFailed(string errorMessage)
    {
        Debug.Log($"AiCharacterCredentialsUI: Connection failed with error message: {errorMessage}");

        if (animatedLoadingSymbols.IsLoading)
        {
            StopLoadingScreen();
        }

        ShowUserIDErrorMessage();
    }

    /// <summary>
    /// Passing null only clears the partner. For an AI partner, the ID comes from the partner
    /// itself first and from an AvatarConfiguration on the same object second. If either source
    /// gives an ID, it is confirmed at once and the connection starts without typing; otherwise the
    /// user must type an ID.
    /// </summary>
    public void SetConversationPartner(AssetLibraryObject convPartner)
    {
        conversationPartner = convPartner;

        if (conversationPartner == null)
        {
            Debug.Log("KCSICredentialsUI: Conversation Partner set to null");
            return;
        }

        if (conversationPartner.IsAiCharacter() == false)
        {
            Debug.LogError("KCSICredentialsUI: Selected AssetLibraryObject is not configured as an ai character and no conversation can be started with it.");
            return;
        }

        // Try to get character ID from the conversation partner
        string characterId = conversationPartner.GetCharacterId();

        if (string.IsNullOrEmpty(characterId))
        {
            // If no character ID, try to get from avatar configuration
            AvatarConfiguration avatarConfiguration = conversationPartner.GetComponent<AvatarConfiguration>();
            if (avatarConfiguration != null)
            {
                characterId = avatarConfiguration.GetId();
            }
        }

        if (!string.IsNullOrEmpty(characterId))
        {
            userID = characterId;
            // Writing the field matters because OnConfirmButtonClicked re-reads and trims the
            // field text, which replaces userID.
            userIDInputField.text = characterId;
            OnConfirmButtonClicked();
        }
    }

    public AssetLibraryObject GetConversationPartner()
    {
        return conversationPartner;
    }

    #endregion

    #region UI State Management

    /// <summary>
    /// Listeners exist only while the window is open, so clicks on a closed window do nothing.
    /// ResetUI clears the previous ID and hides the error text.
    /// </summary>
    private void OpenCredentialsUI()
    {
        Activate();
        AddButtonListeners();
        ResetUI();
    }

    /// <summary>
    /// Mirrors OpenCredentialsUI, so a later open does not stack a second set of listeners.
    /// </summary>
    private void CloseCredentialsUI()
    {
        RemoveButtonListeners();
        Deactivate();
    }

    private void InitializeUI()
    {
        loadingScreen.SetActive(false);
        credentialsInput.SetActive(true);
    }

    private void ResetUI()
    {
        HideUserIdErrorMessage();
        ResetInputFields();
    }

    private void ResetInputFields()
    {
        userIDInputField.text = string.Empty;
        userIDInputField.text = string.Empty;
        userID = "";
    }
    #endregion

    #region Event Handlers

    private void AddButtonListeners()
    {
        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnConfirmButtonClicked);
        }

        if (closeButtons != null)
        {
            foreach (var button in closeButtons)
            {
                button.onClick.AddListener(OnClosedButtonClicked);
            }
        }
    }

    private void RemoveButtonListeners()
    {
        if (confirmButton != null)
        {
            confirmButton.onClick.RemoveListener(OnConfirmButtonClicked);
        }

        if (closeButtons != null)
        {
            foreach (var button in closeButtons)
            {
                button.onClick.RemoveListener(OnClosedButtonClicked);
            }
        }
    }

    /// <summary>
    /// Called by the confirm button and also directly by SetConversationPartner.
    /// </summary>
    private void OnConfirmButtonClicked()
    {
        if (ValidateAndParseUserID())
        {
            SendCredentialsToService();
        }
    }

    /// <summary>
    /// Clears the partner before closing; SetConversationPartner with null only logs and returns.
    /// </summary>
    private void OnClosedButtonClicked()
    {
        SetConversationPartner(null);
        CloseCredentialsUI();
    }

    #endregion

    #region Validation

    /// <summary>
    /// The previous error is hidden first, so a retry starts clean. Input is trimmed, so "  42 "
    /// becomes "42" and whitespace-only input fails and shows the error.
    /// </summary>
    private bool ValidateAndParseUserID()
    {
        HideUserIdErrorMessage();

        string userIDText = userIDInputField.text?.Trim();

        if (string.IsNullOrEmpty(userIDText))
        {
            ShowUserIDErrorMessage();
            return false;
        }

        userID = userIDText;
        return true;
    }

    #endregion

    #region Service Communication

    /// <summary>
    /// With no manager, the failure path runs straight away and the loading panel is never shown.
    /// Otherwise the loading panel replaces the input until StopLoadingScreen runs.
    /// </summary>
    private void SendCredentialsToService()
    {
        if (PRINOLORConnectionManager.Instance == null)
        {
            Debug.LogError("PRINOLORConnectionManager instance is null");
            OnConnectionFailed("PRINOLORConnectionManager instance is null");
            return;
        }

        StartLoadingScreen();
        PRINOLORConnectionManager.Instance.SendCredentials(userID);
    }

    #endregion

    #region Loading States

    private void StartLoadingScreen()
    {
        credentialsInput.SetActive(false);
        loadingScreen.SetActive(true);

        if (animatedLoadingSymbols != null)
        {
            animatedLoadingSymbols.StartLoadingAnimation();
        }
    }

    /// <summary>
    /// Public, so code outside this window can return it to the input panel; OnConnectionFailed
    /// uses it as well.
    /// </summary>
    public void StopLoadingScreen()
    {
        if (animatedLoadingSymbols != null)
        {
            animatedLoadingSymbols.StopLoadingAnimation();
        }

        credentialsInput.SetActive(true);
        loadingScreen.SetActive(false);
    }

    #endregion

    #region UI Updates

    private void ShowUserIDErrorMessage()
    {
        if (userIDErrorText != null)
        {
            userIDErrorText.SetActive(true);
        }
    }

    private void HideUserIdErrorMessage()
    {
        if (userIDErrorText != null)
        {
            userIDErrorText.SetActive(false);
        }
    }

    #endregion

    #region Validation Methods

    /// <summary>
    /// Only logs problems. closeButtons is not checked here; it is null-guarded where listeners are
    /// added or removed.
    /// </summary>
    private void ValidateSerializedFields()
    {
        if (credentialsInput == null)
        {
            Debug.LogError("credentialsInput is not assigned");
        }

        if (userIDInputField == null)
        {
            Debug.LogError("userIDInputField is not assigned");
        }

        if (userIDErrorText == null)
        {
            Debug.LogError("userIDErrorText is not assigned");
        }

        if (confirmButton == null)
        {
            Debug.LogError("confirmButton is not assigned");
        }

        if (loadingScreen == null)
        {
            Debug.LogError("loadingScreen is not assigned");
        }

        if (animatedLoadingSymbols == null)
        {
            Debug.LogError("animatedLoadingSymbols is not assigned");
        }
    }
    #endregion
}
