using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots.UI
{
    /// <summary>
    /// Sits on a transcript's viewport and pans <see cref="scrollRect"/> while the user drags;
    /// <see cref="ChatTranscriptView"/> reads <see cref="IsDragging"/> to pause auto-follow.
    /// </summary>
    public class ChatDragScroll : MonoBehaviour
    {
        public ScrollRect scrollRect;

        public bool IsDragging { get; private set; }
    }
}
