using System;
using UnityEngine;

namespace Miveno.Chatbots.UI
{
    /// <summary>
    /// Asks how to talk to an AI character: alone (local) or as a presentation for everyone.
    /// hasExisting tells that a presentation is already running.
    /// </summary>
    public class ChatModePickerUI : MonoBehaviour
    {
        public static void Show(string title, string description, bool hasExisting, Action onLocal, Action onPresentation)
        {
        }
    }
}
