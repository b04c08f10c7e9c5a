/*
 * Lets the user browse preset avatars in a male window and a female window, preview the
 * highlighted one, and confirm it as their avatar. Filter decides which window is active. Each
 * window's SelectionChanged feeds OnAvatarPresetSelectionChanged, which sets PreviewAvatarUrl, and
 * that setter loads a preview only when the URL changes. The confirm button's color and text show
 * whether the previewed avatar is already the user's. Confirming stores the URL, lets both windows
 * reorder their buttons, and returns to the preview and main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Miveno
{
    public class AvatarSelectionPanel : UIPanel
    {
        private bool isCustomAvatarSelected;

        private string previewAvatarUrl;
        private string PreviewAvatarUrl
        {
            get => previewAvatarUrl;
            set
            {
                // Equal values are ignored, so reselecting the previewed preset neither reloads it
                // nor flashes the loading indicator.
                if(previewAvatarUrl != value)
                {
                    previewAvatarUrl = value;
                    avatarPreviewLoadingIndicator.SetActive(true);
                    AvatarPreviewBox.Instance.LoadAvatarPreview(previewAvatarUrl, OnPreviewAvatarLoaded, CameraCaptureMode.FullBodyCamera);
                }
            }
        }


        [Header("Scene References")]

        [SerializeField]
        private AvatarPresetSelectionUIWindow MaleAvatarPresetSelectionWindow;

        [SerializeField]
        private AvatarPresetSelectionUIWindow FemaleAvatarPresetSelectionWindow;

        [SerializeField]
        private Button ShowMalePresetsButton;

        [SerializeField]
        private Button ShowFemalePresetsButton;

        [SerializeField]
        private Button CancelAvatarButton;

        [SerializeField]
        private Button ConfirmAvatarButton;

        [SerializeField]
        private GameObject avatarPreviewLoadingIndicator;

        [SerializeField]
        private TextMeshProUGUI confirmAvatarButtonText;

        [Header("Settings")]
        [SerializeField]
        private Color ConfirmAvatarButtonSelectedColor;
        
        [SerializeField]
        private Color ConfirmAvatarButtonUnselectedColor;
        
        [SerializeField]
        private string ConfirmAvatarButtonSelectedText;
        
        [SerializeField]
        private string ConfirmAvatarButtonUnselectedText;

        private void Start()
        {
            // Each button's listeners are cleared before one handler is added.
            CancelAvatarButton.onClick.RemoveAllListeners();
            CancelAvatarButton.onClick.AddListener(CloseThisPanel);

            ConfirmAvatarButton.onClick.RemoveAllListeners();
            ConfirmAvatarButton.onClick.AddListener(OnClickConfirm);

            ShowMalePresetsButton.onClick.RemoveAllListeners();
            ShowMalePresetsButton.onClick.AddListener(OnClickShowMalePresetsBtn);

            ShowFemalePresetsButton.onClick.RemoveAllListeners();
            ShowFemalePresetsButton.onClick.AddListener(OnClickShowFemalePresetsBtn);


            // Both windows report to the same handler, so whichever one raises a selection drives
            // the preview.
            MaleAvatarPresetSelectionWindow.SelectionChanged += OnAvatarPresetSelectionChanged;
            FemaleAvatarPresetSelectionWindow.SelectionChanged += OnAvatarPresetSelectionChanged;
        }

        private void CloseThisPanel()
        {
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.CloseUIPanel, new ClosePanelEventArgs(PanelID.AvatarSelection, false));
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarPreview, null, false));
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu, null, false));
        }
        
        protected override void OnActivate(UIPanel previousPanel = null, object parameter = null)
        {
            base.OnActivate(previousPanel, parameter);
            // Starts from the user's saved avatar. The setter loads it only if it differs from the
            // last preview.
            PreviewAvatarUrl = UserAvatarManager.Instance.UserAvatar;
            // filter starts as None, so the first activation switches to Female and activates that
            // window. Later activations keep whichever gender was last shown.
            if(Filter == OutfitGenderFilter.None)
                Filter = OutfitGenderFilter.Female;
            if(string.IsNullOrEmpty(PreviewAvatarUrl))
            {
                Debug.Log("User Avatar is empty");
                return;
            }
            Debug.Log($"User Avatar is: {PreviewAvatarUrl}");
        }

        public override void Deactivate(float overrideFadeTime = 0)
        {
            base.Deactivate(overrideFadeTime);
        }

        /// <summary>
        /// Starts at None, so the first assignment of Male or Female runs OnPresetFilterChanged.
        /// </summary>
        private OutfitGenderFilter filter = OutfitGenderFilter.None;
        private OutfitGenderFilter Filter
        {
            get => filter;
            set
            {
                // Pressing the button for the gender already shown does nothing.
                if (filter != value)
                {
                    filter = value;
                    OnPresetFilterChanged(filter);
                }
            }
        }

        private void OnPresetFilterChanged(OutfitGenderFilter presetFilter)
        {
            switch (presetFilter)
            {
                case OutfitGenderFilter.None:
                    MaleAvatarPresetSelectionWindow.Deactivate();
                    FemaleAvatarPresetSelectionWindow.Deactivate();
                    break;
                case OutfitGenderFilter.Male:
                    // The window's own activation re-announces the user's avatar, and the next
                    // line applies the same preset directly. The preview setter absorbs the
                    // repeat.
                    MaleAvatarPresetSelectionWindow.Activate(null, PreviewAvatarUrl);
                    FemaleAvatarPresetSelectionWindow.Deactivate();
                    // GetCurrentSelectedPreset returns null when the user's avatar is not in this
                    // window. The handler ignores null, so the preview stays on the previous
                    // avatar.
                    OnAvatarPresetSelectionChanged(MaleAvatarPresetSelectionWindow.GetCurrentSelectedPreset());
                    break;
                case OutfitGenderFilter.Female:
                    MaleAvatarPresetSelectionWindow.Deactivate();
                    FemaleAvatarPresetSelectionWindow.Activate(null, PreviewAvatarUrl);
                    OnAvatarPresetSelectionChanged(FemaleAvatarPresetSelectionWindow.GetCurrentSelectedPreset());
                    break;
            }
        }

        private void OnAvatarPresetSelectionChanged(AvatarPreset preset)
        {
            // Null leaves both the preview and the confirm button unchanged.
            if (preset != null)
            {
                Debug.Log("PreviewAvatarUrl Selection changed: " + preset.ReadyPlayerMeURL);
                PreviewAvatarUrl = preset.ReadyPlayerMeURL;
                // Example: previewing the avatar the user already has shows the selected color and
                // text. Any other preset shows the unselected pair.
                bool isSameAvatar = preset.ReadyPlayerMeURL == UserAvatarManager.Instance.UserAvatar;
                ChangeConfirmButtonState(isSameAvatar);
            }
        }

        private void OnPreviewAvatarLoaded(string avatarUrl)
        {
            avatarPreviewLoadingIndicator.SetActive(false);
        }

        protected override void UpdateUI() => base.UpdateUI();

        private void OnClickShowMalePresetsBtn()
        {
            Filter = OutfitGenderFilter.Male;
        }        
        
        private void OnClickShowFemalePresetsBtn()
        {
            Filter = OutfitGenderFilter.Female;
        }

        private void OnClickConfirm()
        {
            // Saves the profile and raises SelectedAvatarChanged, but only when the URL differs
            // from the stored one.
            UserAvatarManager.Instance.UserAvatar = PreviewAvatarUrl;
            // Both windows are told, and each ignores a URL it has no button for.
            MaleAvatarPresetSelectionWindow.OnConfirmedSelectedAvatar(PreviewAvatarUrl);
            FemaleAvatarPresetSelectionWindow.OnConfirmedSelectedAvatar(PreviewAvatarUrl);
            // Preview and user avatar now match, so the button shows its selected state.
            ChangeConfirmButtonState(true);
            CloseThisPanel();
        }

        /// <summary>
        /// true means the previewed avatar is already the user's avatar.
        /// </summary>
        private void ChangeConfirmButtonState(bool buttonState)
        {
            ConfirmAvatarButton.image.color = buttonState ? ConfirmAvatarButtonSelectedColor : ConfirmAvatarButtonUnselectedColor;
            confirmAvatarButtonText.text = buttonState ? ConfirmAvatarButtonSelectedText : ConfirmAvatarButtonUnselectedText;
        }


    }
}
