using System.Linq;
using System.Collections;
using Miveno.Chatbots.Team;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots.UI
{
    /// <summary>
    /// Owns the chat transcript: spawning character speech bubbles, user bubbles and info
    /// bubbles, the layout/scroll auto-config, stick-to-bottom tracking (including pinning the
    /// character's text caret while its reply is being typed), and mouse-wheel scrolling.
    ///
    /// This class only knows about the transcript container itself — it has no knowledge of
    /// which character is currently speaking. Callers pass the owner's name and caption in
    /// via <see cref="AddAiBubble"/>/<see cref="BeginReveal"/>.
    /// </summary>
    public class ChatTranscriptView : MonoBehaviour
    {
        private RectTransform _contentArea;
        private ScrollRect _scrollRect;
        private GameObject _chatMessagePrefab;
        private ChatDragScroll _dragScroll;
        /// <summary>
        /// True until the user scrolls away; any new bubble and Clear set it back to true.
        /// </summary>
        private bool _stickToBottom = true;
        /// <summary>
        /// Content height seen last tick; a rise of more than half a pixel means new content
        /// arrived.
        /// </summary>
        private float _lastContentHeight;
        /// <summary>
        /// Caption currently being typed out; while set, TickScroll follows its caret instead of
        /// jumping to the bottom.
        /// </summary>
        private TMP_Text _revealCaption;

        /// <summary>
        /// Must run before any bubble is spawned; with a null content area or prefab, SpawnBubble
        /// returns null and Clear does nothing.
        /// </summary>
        public void Configure(RectTransform contentArea, ScrollRect scrollRect, GameObject chatMessagePrefab)
        {
            _contentArea = contentArea;
            _scrollRect = scrollRect;
            _chatMessagePrefab = chatMessagePrefab;
            EnsureLayoutConfiguration();
        }

        /// <summary>Spawn an empty character bubble (left side); returns its caption so the caller can stream text into it.</summary>
        public TMP_Text AddAiBubble(string owner)
        {
            // Starts empty so the caller can stream or typewrite the reply into the returned
            // caption, which can be null.
            return SpawnBubble("", owner, left: true);
        }

        public void AddUserBubble(string text, string owner)
        {
            SpawnBubble(text, owner, left: false);
        }

        public void AddInfoBubble(string text)
        {
            // A null owner and left alignment mark an info bubble.
            SpawnBubble(text, null, left: true);
        }

        public void Clear()
        {
            if (_contentArea == null) return;
            // Walks backwards so indices stay valid while children are removed; Destroy takes
            // effect at end of frame.
            for (int i = _contentArea.childCount - 1; i >= 0; i--)
                Object.Destroy(_contentArea.GetChild(i).gameObject);
            // Reset so the next tick treats any content as growth and scrolls again.
            _lastContentHeight = 0f;
            _stickToBottom = true;
            _revealCaption = null;
        }

        public void BeginReveal(TMP_Text caption) => _revealCaption = caption;

        public void EndReveal()
        {
            _revealCaption = null;
            // Once typing stops, caret-follow ends, so snap fully to the bottom to show the
            // bubble's padding.
            if (_stickToBottom) ScrollToBottom();
        }

        /// <summary>
        /// Called after a bubble's caption text changed. The bubble is resized and the transcript
        /// layout rebuilt immediately, so stick-to-bottom reads the content height after the new
        /// lines landed instead of one frame late.
        /// </summary>
        public void NotifyStreamingCaptionChanged(ChatbotMessage bubble, TMP_Text caption)
        {
            if (bubble != null)
                bubble.ResizeAfterTextChange();

            // Forces the rebuild now so TickScroll reads the new height in this frame.
            LayoutRebuild();
        }

        public void ScrollToBottom()
        {
            if (_scrollRect != null)
                _scrollRect.verticalNormalizedPosition = 0f;
        }

        /// <summary>
        /// Keeps the transcript glued to the bottom the way chat clients do: while sticking it
        /// follows the streamed character text (content height grows as text arrives). Scrolling
        /// up detaches it; scrolling back to the bottom reattaches. Call once per frame.
        /// </summary>
        public void TickScroll()
        {
            if (_scrollRect == null) return;

            // The wheel only counts while the pointer is over the transcript; the built-in
            // sensitivity is zeroed, so this is the only wheel path.
            float wheel = PointerOverTranscript() ? Input.mouseScrollDelta.y : 0f;
            if (wheel != 0f && _contentArea != null)
            {
                RectTransform viewport = _scrollRect.viewport != null
                    ? _scrollRect.viewport
                    : (RectTransform)_scrollRect.transform;
                // 90px of content per wheel notch.
                float speed = 90f;
                // Scrollable range in pixels, kept at least 1 to avoid dividing by zero when the
                // content fits. Example: 1000px content in a 400px viewport gives a range of 600,
                // so one notch moves 90/600 = 0.15.
                float range = Mathf.Max(1f, _contentArea.rect.height - viewport.rect.height);
                _scrollRect.verticalNormalizedPosition = Mathf.Clamp01(
                    _scrollRect.verticalNormalizedPosition + wheel * (speed / range));
            }

            // A wheel turn or a drag decides attachment: ending within 5% of the bottom
            // re-attaches, anything higher detaches.
            bool userScrolled = wheel != 0f || (_dragScroll != null && _dragScroll.IsDragging);
            if (userScrolled)
                _stickToBottom = _scrollRect.verticalNormalizedPosition <= 0.05f;

            float contentHeight = _contentArea != null ? _contentArea.rect.height : 0f;
            // Auto-follow is skipped on the frame the user scrolls, so it does not fight the
            // input.
            if (_stickToBottom && !userScrolled)
            {
                if (_revealCaption != null)
                    FollowRevealCaret();
                else if (contentHeight > _lastContentHeight + 0.5f)
                    ScrollToBottom();
            }

            // Updated every tick, even when not sticking, so scrolling back down does not trigger
            // a jump for growth that happened earlier.
            _lastContentHeight = contentHeight;
        }

        /// <summary>
        /// While the character's reply is being typed, scroll so its text caret (the last visible
        /// char) stays a fixed margin above the viewport bottom — new lines then push old text up
        /// off the top. The offset is clamped so nothing overshoots the bottom.
        /// </summary>
        private void FollowRevealCaret()
        {
            if (_revealCaption == null || _scrollRect == null || _contentArea == null) return;

            var info = _revealCaption.textInfo;
            if (info == null || info.characterCount == 0 || info.lineCount == 0) return;

            // maxVisibleCharacters can be 0 or larger than the text; clamping keeps the index
            // within characterInfo.
            int lastShown = Mathf.Clamp(_revealCaption.maxVisibleCharacters, 1, info.characterCount) - 1;
            // Line number is clamped too, since textInfo may lag behind the text for a frame.
            int line = Mathf.Clamp(info.characterInfo[lastShown].lineNumber, 0, info.lineCount - 1);
            float descender = info.lineInfo[line].descender;   // local y of the caret line's bottom

            RectTransform viewport = _scrollRect.viewport != null
                ? _scrollRect.viewport
                : (RectTransform)_scrollRect.transform;
            float contentH = _contentArea.rect.height;
            float viewportH = viewport.rect.height;
            if (contentH <= viewportH + 0.5f) return;   // content fits: nothing to scroll

            // Converts the caret baseline from caption space to content space, so nesting and
            // bubble offsets drop out.
            Vector3 caretWorld = _revealCaption.rectTransform.TransformPoint(new Vector3(0f, descender, 0f));
            float caretYInContent = _contentArea.InverseTransformPoint(caretWorld).y;

            const float CaretBottomMargin = 12f;   // keep the caret this far above the viewport bottom
            // Pixels the content must be scrolled down from the top so the caret sits 12px above
            // the viewport bottom. Example: caret 700px below the top, viewport 400: 700 + 12 -
            // 400 = 312.
            float needed = _contentArea.rect.yMax - caretYInContent + CaretBottomMargin - viewportH;
            float maxRange = contentH - viewportH;
            float offset = Mathf.Clamp(needed, 0f, maxRange);   // never overshoot past the last line at bottom
            // Normalized position 1 is the top, so an offset of 312 out of a 600 range gives 0.48.
            _scrollRect.verticalNormalizedPosition = 1f - offset / maxRange;
        }

        private bool PointerOverTranscript()
        {
            if (_scrollRect == null) return false;
            // Hit-tests the ScrollRect's own rect rather than the viewport.
            var scrollRectTransform = (RectTransform)_scrollRect.transform;
            var canvas = _scrollRect.GetComponentInParent<Canvas>();
            // Screen-space overlay canvases need a null camera for the hit test.
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            return RectTransformUtility.RectangleContainsScreenPoint(scrollRectTransform, Input.mousePosition, cam);
        }

        private void EnsureLayoutConfiguration()
        {
            if (_contentArea == null)
                return;

            VerticalLayoutGroup layoutGroup = _contentArea.GetComponent<VerticalLayoutGroup>();
            if (layoutGroup == null)
                layoutGroup = _contentArea.gameObject.AddComponent<VerticalLayoutGroup>();

            // Top padding 8, bottom padding 15; bubbles are 15 apart.
            layoutGroup.padding = new RectOffset(0, 0, 8, 15);
            layoutGroup.spacing = 15f;
            layoutGroup.childAlignment = TextAnchor.UpperLeft;
            layoutGroup.childControlWidth = true;
            // The layout group sizes the children, so each bubble's preferred height drives the
            // content height.
            layoutGroup.childControlHeight = true;

            // Children fill the width; their heights are not force-expanded.
            layoutGroup.childForceExpandWidth = true;
            layoutGroup.childForceExpandHeight = false;

            ContentSizeFitter fitter = _contentArea.GetComponent<ContentSizeFitter>();
            if (fitter == null)
                fitter = _contentArea.gameObject.AddComponent<ContentSizeFitter>();

            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // Content height follows its children, which is what the scroll range and
            // stick-to-bottom logic measure.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            if (_scrollRect != null)
            {
                _scrollRect.vertical = true;
                // Zero stops ScrollRect's own wheel handling, which would double up with the
                // manual wheel scrolling in TickScroll.
                _scrollRect.scrollSensitivity = 0f;

                // A transparent Image gives the scroll rect a raycast target for pointer input.
                Image scrollRectImage = _scrollRect.GetComponent<Image>();
                if (scrollRectImage == null)
                    scrollRectImage = _scrollRect.gameObject.AddComponent<Image>();
                scrollRectImage.color = Color.clear;
                scrollRectImage.raycastTarget = true;

                // Wire up a Scrollbar found in the children if none is assigned, hidden while
                // the content fits.
                if (_scrollRect.verticalScrollbar == null)
                {
                    var sb = _scrollRect.transform.GetComponentInChildren<Scrollbar>(true);
                    if (sb != null)
                    {
                        _scrollRect.verticalScrollbar = sb;
                        _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
                    }
                }
                if (_scrollRect.verticalScrollbar != null)
                    _scrollRect.verticalScrollbar.numberOfSteps = 0;

                // Clamped: no overshoot past the content edges; inertia stays off so
                // dragging/wheel panning doesn't flick-scroll away.
                _scrollRect.movementType = ScrollRect.MovementType.Clamped;
                _scrollRect.inertia = false;

                if (_scrollRect.content == null)
                    _scrollRect.content = _contentArea;

                if (_scrollRect.viewport != null)
                {
                    Image viewportImage = _scrollRect.viewport.GetComponent<Image>();
                    if (viewportImage == null)
                    {
                        viewportImage = _scrollRect.viewport.gameObject.AddComponent<Image>();
                        viewportImage.color = Color.clear;
                    }
                    viewportImage.raycastTarget = true;

                    _dragScroll = _scrollRect.viewport.GetComponent<ChatDragScroll>();
                    if (_dragScroll == null)
                        _dragScroll = _scrollRect.viewport.gameObject.AddComponent<ChatDragScroll>();
                    // Drag state is read in TickScroll to tell user scrolling apart from
                    // auto-follow.
                    _dragScroll.scrollRect = _scrollRect;
                }
            }

            Image contentImage = _contentArea.GetComponent<Image>();
            if (contentImage == null)
                contentImage = _contentArea.gameObject.AddComponent<Image>();
            // A clear raycast target on the content keeps wheel and drag input working over gaps
            // between bubbles.
            contentImage.color = Color.clear;
            contentImage.raycastTarget = true;
        }

        private TMP_Text SpawnBubble(string text, string owner, bool left)
        {
            if (_chatMessagePrefab == null || _contentArea == null)
                return null;

            GameObject msg = Object.Instantiate(_chatMessagePrefab, _contentArea);
            // Prefers a child named "Message"; otherwise takes the first TMP_Text, inactive ones
            // included.
            var caption = msg.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault(t => t.gameObject.name == "Message")
                          ?? msg.GetComponentInChildren<TMP_Text>(true);
            var bubble = msg.GetComponent<ChatbotMessage>();
            if (bubble != null)
                bubble.Init(text, left ? MessageAlignment.LEFT : MessageAlignment.RIGHT, owner);
            else if (caption != null)
                caption.text = text;

            // A new message (user or character bubble) always scrolls back to the bottom.
            _stickToBottom = true;

            // StartCoroutine would fail on an inactive object, so the delayed rebuild is skipped
            // then.
            if (isActiveAndEnabled)
                StartCoroutine(ForceLayoutUpdateNextFrame());

            return caption;
        }

        private void LayoutRebuild()
        {
            if (_contentArea != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(_contentArea);
        }

        /// <summary>
        /// Waits several frames so nested layouts and fitters settle, then rebuilds and scrolls
        /// once the final height is known.
        /// </summary>
        private IEnumerator ForceLayoutUpdateNextFrame()
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            Canvas.ForceUpdateCanvases();
            LayoutRebuild();
            yield return null;
            // Checked again after the wait, since the user may have scrolled away in the meantime.
            if (_stickToBottom)
                ScrollToBottom();
        }
    }
}
