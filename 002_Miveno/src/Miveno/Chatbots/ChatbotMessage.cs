using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots
{
    /// <summary>
    /// Root of a chat bubble: the TMP child "Message" holds the text, "MessageOwner" the speaker
    /// (hidden for info bubbles, whose owner is null). AI and info bubbles sit left on a plain
    /// background, the user's sit right on the accent colour.
    /// </summary>
    public class ChatbotMessage : MonoBehaviour
    {
        private static readonly Color AiColor = new Color(0.93f, 0.94f, 0.96f, 1f);
        private static readonly Color UserColor = new Color(0.30f, 0.80f, 0.66f, 1f);

        public MessageAlignment Alignment { get; private set; }

        public void Init(string text, MessageAlignment alignment, string owner)
        {
            Alignment = alignment;
            bool right = alignment == MessageAlignment.RIGHT;
            var message = Child("Message");
            if (message != null)
            {
                message.text = text;
                message.alignment = right ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
            }
            var ownerText = Child("MessageOwner");
            if (ownerText != null)
            {
                ownerText.text = owner;
                ownerText.gameObject.SetActive(!string.IsNullOrEmpty(owner));
            }
            var background = GetComponent<Image>();
            if (background != null)
                background.color = right ? UserColor : AiColor;
        }

        /// <summary>Extra space above the bubble (the first bubble of a transcript gets some).</summary>
        public void SetExtraTopPadding(int pixels)
        {
            var layout = GetComponent<LayoutGroup>();
            if (layout != null)
                layout.padding.top += pixels;
        }

        /// <summary>Fits the bubble to its changed text.</summary>
        public void ResizeAfterTextChange()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
        }

        private TMP_Text Child(string childName) =>
            GetComponentsInChildren<TMP_Text>(true).FirstOrDefault(t => t.gameObject.name == childName);
    }
}
