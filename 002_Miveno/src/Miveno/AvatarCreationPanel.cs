/*
 * Hosts the avatar creator as a UI panel. When the creator reports a saved avatar, the panel
 * builds a model URL from its id, stores it as the user's avatar, and opens the main menu with
 * avatar selection. The exit button opens the main menu with the avatar preview instead. Leaving
 * the panel resets the creator.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Miveno
{
    public class AvatarCreationPanel : UIPanel
    {
        [Header("Scene References")]
        [SerializeField] private MivenoAvatarCreatorStateMachine avatarCreatorStateMachine;

        [SerializeField] private Button exitCreationButton;
        private void Start()
        {
            // Subscribed once in Start rather than in OnActivate, so activating the panel again
            // does not add a second handler.
            avatarCreatorStateMachine.AvatarSaved += OnAvatarSaved;
            SetupButton();
        }

        protected override void OnActivate(UIPanel previousPanel = null, object parameter = null)
        {
            base.OnActivate(previousPanel, parameter);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            avatarCreatorStateMachine.ResetState();
        }

        protected override void UpdateUI() => base.UpdateUI();
        
        private void SetupButton()
        {
            // Existing listeners are cleared first, so a click runs only ExitAvatarCreation.
            exitCreationButton.onClick.RemoveAllListeners();
            exitCreationButton.onClick.AddListener(ExitAvatarCreation);
        }

        private void ExitAvatarCreation()
        {
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu));
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarPreview, null, false));
        }

        private void OnAvatarSaved(string avatarId)
        {
            string url = "https://models.readyplayer.me/" + avatarId + ".glb";
            // Assigning UserAvatar saves the URL to the profile and raises SelectedAvatarChanged,
            // but only when the value differs from the current one.
            UserAvatarManager.Instance.UserAvatar = url;
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu));
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarSelection, null, false));
        }

    }

}
