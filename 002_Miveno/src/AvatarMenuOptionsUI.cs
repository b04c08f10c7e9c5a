/*
 * Shows a pop-up window for one avatar, set through SetAvatar, with buttons that open its
 * animations window or start a conversation with it. Opening the window activates it, attaches the
 * button listeners and starts a one-second coroutine; closing it clears windowOpen, detaches the
 * listeners and deactivates it. Pointer enter and exit events track whether the cursor is over the
 * window. LateUpdate uses that flag to close the window on a left click elsewhere, but only once
 * the delay has set windowOpen.
 */
using System.Collections;
using _Miveno.Scripts.AssetLibrary;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EventSystems = UnityEngine.EventSystems;

/// <summary>
/// This class will control a UI that allows the user to open
/// an animations menu or a conversation menu for a selected ai avatar.
/// </summary>
public class AvatarMenuOptionsUI : UIWindow, EventSystems.IPointerEnterHandler, EventSystems.IPointerExitHandler
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    public static AvatarMenuOptionsUI Instance;
    [SerializeField]
    private Button animationsMenuButton;
    [SerializeField]
    private Button conversationMenuButton;
    [SerializeField]
    private Button closeButton;
    /// <summary>
    /// True between a pointer enter and the next pointer exit on this object.
    /// </summary>
    private bool onWindow = false;
    private AssetLibraryObject aiAvatar;
    /// <summary>
    /// Becomes true one second after opening and false on close; it gates closing by an outside
    /// click.
    /// </summary>
    private bool windowOpen;

    private void Awake()
    {
        base.Awake();
        Instance = this;
    }

    private void LateUpdate()
    {
        if ((!onWindow) && windowOpen && Input.GetMouseButtonDown(0))
        {
            CloseAvatarMenuOptionsUI();
        }
    }

    public void OnPointerEnter(EventSystems.PointerEventData pointerEventData)
    {
        Debug.Log("Cursor Entering " + name + " GameObject");
        onWindow = true;
    }

    public void OnPointerExit(EventSystems.PointerEventData pointerEventData)
    {
        Debug.Log("Cursor Exiting " + name + " GameObject");
        onWindow = false;
    }

    public void ToggleAvatarMenuOptionsUI()
    {
        // The inherited Active state decides the direction, not windowOpen, so a toggle within the
        // first second still closes.
        if (Active)
        {
            CloseAvatarMenuOptionsUI();
        }
        else
        {
            OpenAvatarMenuOptionsUI();
        }
    }

    private void OpenAvatarMenuOptionsUI()
    {
        Activate();
        // Listeners are added on each open and removed on each close, so alternating calls keep
        // one subscription per button.
        AddButtonListeners();
        StartCoroutine(WaitForWindowToOpen());
    }

    private void CloseAvatarMenuOptionsUI()
    {
        windowOpen = false;
        RemoveButtonListeners();
        Deactivate();
    }

    private void AddButtonListeners()
    {
        animationsMenuButton.onClick.AddListener(OnAnimationsButtonClicked);
        conversationMenuButton.onClick.AddListener(OnConversationButtonClicked);
        closeButton.onClick.AddListener(CloseAvatarMenuOptionsUI);
    }

    private void RemoveButtonListeners()
    {
        animationsMenuButton.onClick.RemoveListener(OnAnimationsButtonClicked);
        conversationMenuButton.onClick.RemoveListener(OnConversationButtonClicked);
        closeButton.onClick.RemoveListener(CloseAvatarMenuOptionsUI);
    }

    private void OnAnimationsButtonClicked()
    {
        if (aiAvatar == null)
        {
            Debug.LogError("AvatarMenuOptionsUI: AiAvatar was not setup properly and the animations window cannot be opened.");
            return;
        }

        // The components come from the avatar's game object and are passed on as found.
        AvatarConfiguration avatarConfiguration = aiAvatar.gameObject.GetComponent<AvatarConfiguration>();
        AvatarAnimationConfiguration avatarAnimationConfiguration = aiAvatar.gameObject.GetComponent<AvatarAnimationConfiguration>();

        AvatarAnimationsUI.Instance.ToggleAvatarAnimationsUI();
        AvatarAnimationsUI.Instance.SetAvatar(avatarConfiguration, avatarAnimationConfiguration);
        CloseAvatarMenuOptionsUI();
    }

    private void OnConversationButtonClicked()
    {
        OpenAiAvatarConversationMenu();
        CloseAvatarMenuOptionsUI();
    }

    public void OpenAiAvatarConversationMenu()
    {
        // Does nothing while the credentials or conversation window is showing. Otherwise a
        // running conversation with this avatar reopens its window, a running conversation with
        // another avatar shows the interrupt prompt for this one, and no conversation shows the
        // credentials window for it.
        if (!PRINOLORCredentialsUI.Instance.Active && !ChatbotConversationHandler.Instance.Active)
        {
            if (ChatbotConversationHandler.Instance.ActiveConversation && aiAvatar.IsInActiveConversation)
            {
                ChatbotConversationHandler.Instance.ToggleChatbotConversationHandlerWindow();
            }
            else if (ChatbotConversationHandler.Instance.ActiveConversation && !aiAvatar.IsInActiveConversation)
            {
                PRINOLORInterruptConversationUI.Instance.TogglePRINOLORInterruptConversationUI();
                PRINOLORInterruptConversationUI.Instance.SetNewConversationPartner(aiAvatar);
            }
            else
            {
                PRINOLORCredentialsUI.Instance.ToggleCredentialsUI();
                PRINOLORCredentialsUI.Instance.SetConversationPartner(aiAvatar);
            }
        }
    }

    public void SetAvatar(AssetLibraryObject assetLibraryObject)
    {
        aiAvatar = assetLibraryObject;
    }

    private IEnumerator WaitForWindowToOpen()
    {
        // WaitForSeconds uses scaled time, so a zero time scale keeps windowOpen false.
        yield return new WaitForSeconds(1f);
        windowOpen = true;
    }
}
