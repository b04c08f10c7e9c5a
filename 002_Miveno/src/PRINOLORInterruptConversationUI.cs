/*
 * Confirmation window for choosing a new partner while a conversation is under way. The caller
 * stores the partner with SetNewConversationPartner and opens the window with the toggle.
 * Interrupt raises the static OnInterruptConversation, toggles the credentials window and hands it
 * the partner, which can start a connection immediately. Continue or any close button only closes.
 * Each close clears the stored partner and removes the listeners.
 */
using System;
using _Miveno.Scripts.AssetLibrary;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks whether to end the current conversation for a new partner; choosing to interrupt passes
/// that partner to PRINOLORCredentialsUI.
/// </summary>
public class PRINOLORInterruptConversationUI : UIWindow
{
    public static PRINOLORInterruptConversationUI Instance;

    [Header("Buttons")]
    [SerializeField] private Button interruptButton;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button[] closeButtons;

    private AssetLibraryObject newConversationPartner;

    /// <summary>
    /// Raised before the credentials window is toggled and given the partner, so handlers run
    /// before the new connection attempt.
    /// </summary>
    public static event Action OnInterruptConversation;

    private void Awake()
    {
        base.Awake();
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

    void Start()
    {
        ValidateSerializedFields();
    }

    public void TogglePRINOLORInterruptConversationUI()
    {
        if (Active)
        {
            CloseWindow();
        }
        else
        {
            OpenWindow();
        }
    }

    /// <summary>
    /// A non-AI partner is rejected by closing the window, which clears the partner that was just
    /// stored.
    /// </summary>
    public void SetNewConversationPartner(AssetLibraryObject newConvPartner)
    {
        newConversationPartner = newConvPartner;

        if (newConversationPartner == null)
        {
            Debug.Log("PRINOLORInterruptConversationUI: Conversation Partner set to null");
            return;
        }

        if (newConversationPartner.IsAiCharacter() == false)
        {
            Debug.LogError("PRINOLORInterruptConversationUI: Selected AssetLibraryObject is not configured as an ai character and no conversation can be started with it.");
            CloseWindow();
        }
    }

    private void OpenWindow()
    {
        Activate();
        AddButtonListeners();
    }

    /// <summary>
    /// Because the partner is cleared here, every open needs a fresh SetNewConversationPartner
    /// before Interrupt is clicked.
    /// </summary>
    private void CloseWindow()
    {
        newConversationPartner = null;
        RemoveButtonListeners();
        Deactivate();
    }

    #region Validation

    private void ValidateSerializedFields()
    {
        if (interruptButton == null)
        {
            Debug.LogError("interruptButton is not assigned");
        }

        if (continueButton == null)
        {
            Debug.LogError("continueButton is not assigned");
        }

        foreach (var closeButton in closeButtons)
        {
            if (closeButton == null)
            {
                Debug.LogError("closeButton is not assigned");
            }
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Added on each open and removed on each close, so repeated opens do not stack listeners.
    /// </summary>
    private void AddButtonListeners()
    {
        interruptButton.onClick.AddListener(OnInterruptButtonClicked);
        continueButton.onClick.AddListener(OnContinueButtonClicked);
        foreach (var button in closeButtons)
        {
            button.onClick.AddListener(CloseWindow);
        }
    }

    private void RemoveButtonListeners()
    {
        interruptButton.onClick.RemoveListener(OnInterruptButtonClicked);
        continueButton.onClick.RemoveListener(OnContinueButtonClicked);
        foreach (var button in closeButtons)
        {
            button.onClick.RemoveListener(CloseWindow);
        }
    }

    /// <summary>
    /// The toggle runs first, so the credentials window's reset clears its field before
    /// SetConversationPartner writes and confirms the new ID. If the credentials window is already
    /// open, the toggle closes it instead. CloseWindow runs last because it clears the partner that
    /// was just handed over.
    /// </summary>
    private void OnInterruptButtonClicked()
    {
        OnInterruptConversation?.Invoke();
        PRINOLORCredentialsUI.Instance.ToggleCredentialsUI();
        PRINOLORCredentialsUI.Instance.SetConversationPartner(newConversationPartner);
        CloseWindow();
    }

    private void OnContinueButtonClicked()
    {
        CloseWindow();
    }

    #endregion
}
