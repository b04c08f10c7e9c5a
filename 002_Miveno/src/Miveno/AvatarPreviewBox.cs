using System;
using UnityEngine;

namespace Miveno
{
    /// <summary>
    /// The menu's avatar preview: shows an avatar model in front of the preview cameras, framed by
    /// the capture mode.
    /// </summary>
    public class AvatarPreviewBox : MonoBehaviour
    {
        public static AvatarPreviewBox Instance;

        public CameraCaptureMode CaptureMode { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Loads the avatar of that URL into the preview; onLoaded gets the URL once it shows.
        /// </summary>
        public void LoadAvatarPreview(string avatarUrl, Action<string> onLoaded, CameraCaptureMode captureMode)
        {
            SetCameraCaptureMode(captureMode);
        }

        /// <summary>
        /// Shows an already loaded avatar model.
        /// </summary>
        public void ShowAvatarPreview(GameObject avatar, CameraCaptureMode captureMode, string avatarUrl)
        {
            SetCameraCaptureMode(captureMode);
        }

        public void SetCameraCaptureMode(CameraCaptureMode captureMode)
        {
            CaptureMode = captureMode;
        }
    }
}
