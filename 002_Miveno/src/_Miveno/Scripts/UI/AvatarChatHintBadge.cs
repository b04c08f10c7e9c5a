using UnityEngine;

namespace _Miveno.Scripts.UI
{
    /// <summary>
    /// Small chat hint over an AI avatar or marker while hovered, inviting a click. Callers repeat
    /// Show while hovering and call Hide when the interaction starts.
    /// </summary>
    public class AvatarChatHintBadge : MonoBehaviour
    {
        /// <summary>
        /// Shows the badge yOffset above the anchor, with the label (null: icon only).
        /// </summary>
        public static void Show(Transform anchor, float yOffset, string label)
        {
        }

        public static void Hide()
        {
        }
    }
}
