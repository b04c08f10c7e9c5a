using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Miveno.Chatbots.UI
{
    /// <summary>
    /// Sits on a transcript's viewport and pans <see cref="scrollRect"/> while the user drags;
    /// <see cref="ChatTranscriptView"/> reads <see cref="IsDragging"/> to pause auto-follow.
    /// </summary>
    public class ChatDragScroll : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public ScrollRect scrollRect;

        public bool IsDragging { get; private set; }

        public void OnBeginDrag(PointerEventData eventData) { IsDragging = true; }

        /// <summary>The content follows the pointer: dragging up by the scrollable range scrolls from top to bottom.</summary>
        public void OnDrag(PointerEventData eventData)
        {
            float range = Mathf.Max(1f, scrollRect.content.rect.height - scrollRect.viewport.rect.height);
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition - eventData.delta.y / range);
        }

        public void OnEndDrag(PointerEventData eventData) { IsDragging = false; }
    }
}
