using TMPro;
using UnityEngine;

namespace _Miveno.Scripts.UI
{
    /// <summary>
    /// Banner telling the player that movement is locked while typing in a chat box: one banner,
    /// shown along the top edge of the chat box that has the focus.
    /// </summary>
    public static class MovementLockBanner
    {
        private static GameObject s_banner;

        public static void Show(RectTransform chatBox)
        {
            if (s_banner == null)
            {
                s_banner = new GameObject("MovementLockBanner", typeof(RectTransform));
                var text = s_banner.AddComponent<TextMeshProUGUI>();
                text.text = "Laufen gesperrt, solange du tippst";
                text.fontSize = 16f;
                text.alignment = TextAlignmentOptions.Center;
                text.raycastTarget = false;
            }
            var rect = (RectTransform)s_banner.transform;
            rect.SetParent(chatBox, false);
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0f);
            rect.sizeDelta = new Vector2(0f, 26f);
            rect.anchoredPosition = new Vector2(0f, 4f);
            s_banner.SetActive(true);
        }

        public static void Hide()
        {
            if (s_banner != null)
                s_banner.SetActive(false);
        }
    }
}
