using System;
using UnityEngine;

namespace Miveno
{
    /// <summary>
    /// The menu's avatar preview: shows an avatar model on the preview layer in front of the preview cameras, framed by
    /// the capture mode. Models of a URL come from the UserAvatarManager and go back to its pool when replaced.
    /// </summary>
    public class AvatarPreviewBox : MonoBehaviour
    {
        public static AvatarPreviewBox Instance;

        private const string PreviewLayer = "AvatarPreview";

        [Header("Scene References")]
        [SerializeField] private Transform avatarAnchor;

        [Tooltip("One camera per CameraCaptureMode, in its order")]
        [SerializeField] private Camera[] captureCameras;

        public CameraCaptureMode CaptureMode { get; private set; }

        /// <summary>The model shown, and its URL ("" for a model that is not the manager's, e.g. the creator's).</summary>
        public GameObject CurrentAvatar { get; private set; }
        private string currentAvatarUrl;

        /// <summary>The URL last asked for; a model that arrives for an older request is pooled unseen.</summary>
        private string requestedAvatarUrl;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Loads the avatar of that URL into the preview; onLoaded gets the URL once it shows. No URL clears the
        /// preview.
        /// </summary>
        public void LoadAvatarPreview(string avatarUrl, Action<string> onLoaded, CameraCaptureMode captureMode)
        {
            SetCameraCaptureMode(captureMode);
            requestedAvatarUrl = avatarUrl;
            if (string.IsNullOrEmpty(avatarUrl))
            {
                ClearPreview();
                onLoaded?.Invoke(avatarUrl);
                return;
            }

            if (CurrentAvatar != null && currentAvatarUrl == avatarUrl)
            {
                onLoaded?.Invoke(avatarUrl);
                return;
            }

            Action<string, GameObject> show = (url, avatar) =>
            {
                if (url != requestedAvatarUrl)
                {
                    UserAvatarManager.Instance.PoolAvatar(url, avatar);
                    return;
                }

                ShowAvatarPreview(avatar, CaptureMode, url);
                onLoaded?.Invoke(url);
            };
            if (UserAvatarManager.Instance.TryGetAvatarInstance(avatarUrl, out GameObject cached, show))
            {
                show(avatarUrl, cached);
            }
        }

        /// <summary>
        /// Shows an already loaded avatar model.
        /// </summary>
        public void ShowAvatarPreview(GameObject avatar, CameraCaptureMode captureMode, string avatarUrl)
        {
            ClearPreview();
            requestedAvatarUrl = avatarUrl;
            CurrentAvatar = avatar;
            currentAvatarUrl = avatarUrl;
            avatar.transform.SetParent(avatarAnchor, false);
            avatar.transform.localPosition = Vector3.zero;
            avatar.transform.localRotation = Quaternion.identity;
            avatar.SetGameLayerRecursive(LayerMask.NameToLayer(PreviewLayer));
            SetCameraCaptureMode(captureMode);
        }

        public void SetCameraCaptureMode(CameraCaptureMode captureMode)
        {
            CaptureMode = captureMode;
            for (int i = 0; i < captureCameras.Length; i++)
            {
                captureCameras[i].enabled = i == (int)captureMode;
            }
        }

        /// <summary>
        /// Gives the shown model back to the manager's pool; one that is not the manager's stays with its owner.
        /// </summary>
        private void ClearPreview()
        {
            if (CurrentAvatar != null && !string.IsNullOrEmpty(currentAvatarUrl))
            {
                UserAvatarManager.Instance.PoolAvatar(currentAvatarUrl, CurrentAvatar);
            }

            CurrentAvatar = null;
            currentAvatarUrl = null;
        }
    }
}
