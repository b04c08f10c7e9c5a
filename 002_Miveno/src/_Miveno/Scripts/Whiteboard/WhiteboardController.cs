using UnityEngine;

namespace _Miveno.Scripts.Whiteboard
{
    /// <summary>
    /// Handles the whiteboard open in the WhiteboardUIPanel: uploading and downloading its file.
    /// </summary>
    public class WhiteboardController : MonoBehaviour
    {
        public static WhiteboardController Instance;

        private void Awake()
        {
            Instance = this;
        }

        public void UploadFile()
        {
        }

        public void DownloadFile()
        {
        }

        /// <summary>Called when the whiteboard panel closes.</summary>
        public void RemoveCurrentWhiteboard()
        {
        }
    }
}
