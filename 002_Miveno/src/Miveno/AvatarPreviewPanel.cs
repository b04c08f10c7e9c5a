/*
 * Shows the user's avatar in the shared preview box, together with the nickname. The custom button
 * toggles a confirmation banner whose confirm opens the avatar creation panel. The preset button
 * swaps this panel for avatar selection. A loading indicator stays on from each activation until
 * the preview box reports the avatar loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using _Miveno.Scripts.AssetLibrary;

namespace Miveno {
	public class AvatarPreviewPanel : UIPanel
	{
		[Header("Scene References")]

		[SerializeField]
		private GameObject avatarPreviewLoadingIndicator;

		[SerializeField]
		private Button customAvatarSelectionBtn;

		[SerializeField]
		private Button presetAvatarSelectionBtn;

		[SerializeField]
		private GameObject avatarPreBanner;

		[SerializeField]
		private Button preBannerConfirmButton;

		[SerializeField]
		private Button preBannerCancelButton;

		[SerializeField]
		private TMP_Text nicknameText;

		void Start() {
			customAvatarSelectionBtn.onClick.RemoveAllListeners();
			customAvatarSelectionBtn.onClick.AddListener(TogglePreBanner);

			presetAvatarSelectionBtn.onClick.RemoveAllListeners();
			presetAvatarSelectionBtn.onClick.AddListener(OnClickPresetAvatar);

			// The cancel button and the custom button share TogglePreBanner, so every press flips
			// the banner.
			preBannerCancelButton.onClick.AddListener(TogglePreBanner);

			preBannerConfirmButton.onClick.AddListener(OnClickCustomAvatar);

			// The banner starts hidden, so the first press of the custom button shows it.
			avatarPreBanner.SetActive(false);
		}

		private void TogglePreBanner() {
			if(avatarPreBanner.activeSelf) {
				avatarPreBanner.SetActive(false);
			}
			else {
				avatarPreBanner.SetActive(true);
			}
		}
		protected override void OnActivate(UIPanel previousPanel = null, object parameter = null)
		{
			base.OnActivate(previousPanel, parameter);
			avatarPreviewLoadingIndicator.SetActive(true);
			// The preview reloads on every activation, so an avatar changed elsewhere appears when
			// returning here.
			AvatarPreviewBox.Instance.LoadAvatarPreview(UserAvatarManager.Instance.UserAvatar, OnPreviewLoaded, CameraCaptureMode.FullBodyCamera);
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();
		}

		private void OnPreviewLoaded(string avatarUrl)
		{
			avatarPreviewLoadingIndicator.SetActive(false);
			nicknameText.text = MainManager.Instance.UserProfileSettings.username;
		}

		private void OnClickCustomAvatar()
		{
			EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarCreation));
			// The banner is visible whenever confirm can be pressed, so this toggle hides it.
			TogglePreBanner();
		}

		private void OnClickPresetAvatar()
		{
			EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.CloseUIPanel, new ClosePanelEventArgs(PanelID.AvatarPreview, false));
			EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarSelection,null,false));
		}
	}
}
