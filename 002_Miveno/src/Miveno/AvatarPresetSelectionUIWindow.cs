/*
 * Builds a grid of preset buttons, one per URL, from the manager's male list, female list or both,
 * as chosen by the inspector filter, and reports clicks through SelectionChanged. It also keeps a
 * button for the user's custom avatar. Each time the selected avatar changes, the previous custom
 * button is removed, and a URL that is not a preset is fetched from UserAvatarManager, either at
 * once or through a callback once downloaded. Two dictionaries keyed by the same URL hold each
 * preset and its button, and they are added to and removed from together.
 */
using System;
using System.Collections.Generic;
using _Miveno.Scripts.AssetLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno
{
    public class AvatarPresetSelectionUIWindow : UIWindow
    {
        /// <summary>
        /// Preset per URL. Holding a key marks that URL as already shown, and clicks resolve
        /// through this lookup.
        /// </summary>
        private Dictionary<string, AvatarPreset> avatarPresetLookup = new();
        /// <summary>
        /// Button object per URL, under the same keys as avatarPresetLookup.
        /// </summary>
        private Dictionary<string, GameObject> avatarSelectionButton = new();

        [Header("Scene References")]
        [SerializeField] private GridLayoutGroup PresetParent;
        [SerializeField] private RectTransform presetPreviewParents;

        [Header("Asset References")]
        [SerializeField] private GameObject avatarPresetEntryPrefab;

        [Header("Settings")]
        [SerializeField] private OutfitGenderFilter listAvatarManagerPresetsFilter;

        /// <summary>
        /// URL of the last non-preset avatar whose button was requested. It stays set after that
        /// button is destroyed.
        /// </summary>
        private string customAvatarUrl;
        
        /// <summary>
        /// Raised with the preset behind a clicked or re-announced URL. URLs without a button never
        /// reach it.
        /// </summary>
        public Action<AvatarPreset> SelectionChanged;
        
        private void Start()
        {
            switch (listAvatarManagerPresetsFilter)
            {
                // None puts male presets and then female presets in one grid. A URL in both lists
                // gets a single button from the male entry, because InstantiatePresetButton skips
                // URLs it already holds.
                case OutfitGenderFilter.None:
                    foreach (var preset in UserAvatarManager.Instance.MalePresets)
                    {
                        InstantiatePresetButton(preset.ReadyPlayerMeURL, preset);
                    }

                    foreach (var preset in UserAvatarManager.Instance.FemalePresets)
                    {
                        InstantiatePresetButton(preset.ReadyPlayerMeURL, preset);
                    }
                    break;
                case OutfitGenderFilter.Male:
                    foreach (var preset in UserAvatarManager.Instance.MalePresets)
                    {
                        InstantiatePresetButton(preset.ReadyPlayerMeURL, preset);
                    }
                    break;
                case OutfitGenderFilter.Female:
                    foreach (var preset in UserAvatarManager.Instance.FemalePresets)
                    {
                        InstantiatePresetButton(preset.ReadyPlayerMeURL, preset);
                    }
                    break;
            }
            
            // Subscribes, then runs the handler once with the current avatar, so a custom avatar
            // chosen before this window started also gets its button.
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.SelectedAvatarChanged, HandleSelectedUserAvatarChangedEvent);
            HandleSelectedUserAvatarChangedEvent(UserAvatarManager.Instance.UserAvatar);
        }
        
        private void HandleSelectedUserAvatarChangedEvent(object newAvatar)
        {
            Debug.Log("HandleSelectedUserAvatarChangedEvent " + (string)newAvatar);
            // Removes the previous custom button before any new one is made. customAvatarUrl is
            // only ever assigned URLs that were absent from the lookup, so a preset button is not
            // destroyed here.
            if (!string.IsNullOrEmpty(customAvatarUrl) && avatarPresetLookup.ContainsKey(customAvatarUrl))
            {
                Debug.Log("Destroy " + customAvatarUrl);
                Destroy(avatarSelectionButton[customAvatarUrl]);
                avatarPresetLookup.Remove(customAvatarUrl);
                avatarSelectionButton.Remove(customAvatarUrl);
            }

            // Example: if the new URL is already a preset, nothing more happens. An unknown URL
            // becomes the custom avatar.
            if (!string.IsNullOrEmpty((string)newAvatar) && !avatarPresetLookup.ContainsKey((string)newAvatar))
            {
                customAvatarUrl = (string)newAvatar;
                Debug.Log("TryGetAvatarPreset");
                // True means the preset is already cached and is added now. False means the
                // manager downloads it and calls OnCustomAvatarPresetLoaded later.
                if (UserAvatarManager.Instance.TryGetAvatarPreset(customAvatarUrl, out var preset, OnCustomAvatarPresetLoaded))
                {
                    OnCustomAvatarPresetLoaded(customAvatarUrl, preset);
                }
            }
        }

        private void OnCustomAvatarPresetLoaded(string avatarURL, AvatarPreset avatarPreset)
        {
            Debug.Log("OnCustomAvatarPresetLoaded");
            // Keeps the callback from adding a second entry under an existing key, where
            // Dictionary.Add would throw, or a button for a custom avatar replaced while it downloaded.
            if (avatarURL == customAvatarUrl && !avatarPresetLookup.ContainsKey(avatarURL))
            {
                InstantiatePresetButton(avatarURL, avatarPreset);
                // Selects the new button only if it is still the user's avatar once the download
                // finishes.
                if (UserAvatarManager.Instance.UserAvatar == avatarURL)
                {
                    OnClickAvatarPreset(UserAvatarManager.Instance.UserAvatar);
                }
            }
        }

        private void InstantiatePresetButton(string presetURL, AvatarPreset preset)
        {
            if (!avatarPresetLookup.ContainsKey(presetURL))
            {
                GameObject newButton = GameObject.Instantiate(avatarPresetEntryPrefab, presetPreviewParents);
                // The lambda captures this preset, so each button reports its own URL.
                newButton.GetComponent<Button>().onClick.AddListener(()=> OnClickAvatarPreset(preset.ReadyPlayerMeURL));
                newButton.AddComponent<HoverEffect>();
                avatarPresetLookup.Add(preset.ReadyPlayerMeURL, preset);
                avatarSelectionButton.Add(preset.ReadyPlayerMeURL, newButton);
                avatarSelectionButton[preset.ReadyPlayerMeURL].GetComponent<Image>().sprite = preset.GetAvatarProfileImage();
                // The button for the avatar saved in the profile moves to the front of the grid.
                if (presetURL == MainManager.Instance.UserProfileSettings.avatarUrl)
                {
                    newButton.transform.SetAsFirstSibling();
                }
            }
        }
        
        protected override void OnActivate(UIPanel previousPanel = null, object parameter = null)
        {
            base.OnActivate(previousPanel, parameter);
            // Re-announces the current avatar each time the window activates, so the owner
            // previews it. Nothing is raised if that URL has no button here.
            OnClickAvatarPreset(UserAvatarManager.Instance.UserAvatar);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        
        private void OnClickAvatarPreset(string readyPlayerMeURl)
        {
            Debug.Log("On Click avatar: " + readyPlayerMeURl);
            if (avatarPresetLookup.ContainsKey(readyPlayerMeURl))
            {
                SelectionChanged?.Invoke(avatarPresetLookup[readyPlayerMeURl]);
            }
        }

        public void OnConfirmedSelectedAvatar(string readyPlayerMeURl)
        {
            // A URL this window has no button for is ignored, so callers can notify both windows.
            if (avatarPresetLookup.ContainsKey(readyPlayerMeURl))
            {
                avatarSelectionButton[readyPlayerMeURl].transform.SetAsFirstSibling();
            }
        }

        /// <summary>
        /// Returns null when the user's avatar has no button here, for example a male avatar asked
        /// of a female-only window.
        /// </summary>
        public AvatarPreset GetCurrentSelectedPreset()
        {
            if (avatarPresetLookup.ContainsKey(UserAvatarManager.Instance.UserAvatar))
            {
                return avatarPresetLookup[UserAvatarManager.Instance.UserAvatar];
            }

            return null;
        }
    }
}
