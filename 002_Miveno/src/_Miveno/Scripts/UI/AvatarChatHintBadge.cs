using TMPro;
using UnityEngine;

namespace _Miveno.Scripts.UI
{
    /// <summary>
    /// Small chat hint over an AI avatar or marker while hovered, inviting a click. Callers repeat
    /// Show while hovering (the ray is cast every few frames) and call Hide when the interaction
    /// starts; when the calls stop, the badge hides itself. One badge, built on the first Show, on
    /// a world-space canvas turned to the camera.
    /// </summary>
    public class AvatarChatHintBadge : MonoBehaviour
    {
        /// <summary>Seconds without a Show after which the badge hides.</summary>
        private const float ShowFor = 0.2f;
        private const string Icon = "💬";

        private static AvatarChatHintBadge s_instance;

        private TextMeshProUGUI _label;
        private float _lastShow;

        /// <summary>
        /// Shows the badge yOffset above the anchor, with the label (null: icon only).
        /// </summary>
        public static void Show(Transform anchor, float yOffset, string label)
        {
            if (s_instance == null)
            {
                var go = new GameObject("AvatarChatHintBadge", typeof(RectTransform));
                go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
                go.transform.localScale = Vector3.one * 0.01f;
                s_instance = go.AddComponent<AvatarChatHintBadge>();
                s_instance._label = new GameObject("Label", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
                s_instance._label.transform.SetParent(go.transform, false);
                s_instance._label.alignment = TextAlignmentOptions.Center;
                s_instance._label.raycastTarget = false;
            }
            s_instance.transform.position = anchor.position + Vector3.up * yOffset;
            s_instance._label.text = string.IsNullOrEmpty(label) ? Icon : Icon + " " + label;
            s_instance._lastShow = Time.unscaledTime;
            s_instance.gameObject.SetActive(true);
        }

        public static void Hide()
        {
            if (s_instance != null)
                s_instance.gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            if (Time.unscaledTime - _lastShow > ShowFor)
                gameObject.SetActive(false);
            else if (Camera.main != null)
                transform.rotation = Camera.main.transform.rotation;
        }
    }
}
