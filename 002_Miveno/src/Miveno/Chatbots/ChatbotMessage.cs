using System.Linq;
using TMPro;
using UnityEngine;

namespace Miveno.Chatbots
{
    /// <summary>
    /// Root of a chat bubble: the TMP child "Message" holds the text, "MessageOwner" the speaker
    /// (hidden for info bubbles, whose owner is null).
    /// </summary>
    public class ChatbotMessage : MonoBehaviour
    {
        public MessageAlignment Alignment { get; private set; }

        /// <summary>Extra space above the bubble (the first bubble of a transcript gets some).</summary>
        public int ExtraTopPadding { get; private set; }

        public void Init(string text, MessageAlignment alignment, string owner)
        {
            Alignment = alignment;
            var message = Child("Message");
            if (message != null) message.text = text;
            var ownerText = Child("MessageOwner");
            if (ownerText != null)
            {
                ownerText.text = owner;
                ownerText.gameObject.SetActive(!string.IsNullOrEmpty(owner));
            }
        }

        public void SetExtraTopPadding(int pixels) { ExtraTopPadding = pixels; }

        /// <summary>Fits the bubble to its changed text.</summary>
        public void ResizeAfterTextChange() { }

        private TMP_Text Child(string childName) =>
            GetComponentsInChildren<TMP_Text>(true).FirstOrDefault(t => t.gameObject.name == childName);
    }
}
