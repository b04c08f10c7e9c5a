using UnityEngine;

namespace _Miveno.Scripts.UI
{
    /// <summary>Banner telling the player that movement is locked while typing in a chat box.</summary>
    public static class MovementLockBanner
    {
        /// <summary>Shows the banner at <paramref name="chatBox"/>. The banner is a later job.</summary>
        public static void Show(RectTransform chatBox) { }

        public static void Hide() { }
    }
}
