/*
 * Adds a window frame to a presentation panel. It recolours the panel's existing body, hides the
 * panel's own close row, and adds a header with a pulsing dot, a title, and minimize and close
 * buttons. It also adds a "running" pill that stands in for the window while it is minimized.
 * Attach is the entry point: it finds or adds the component, builds the UI once, and resets it to
 * the expanded state. SetMinimized switches between the body and the pill, and NotifyActivity
 * counts turns that arrive while minimized. Every generated image shares one rounded sprite that
 * is generated in code and cached in a static field.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots.Presentation
{
    /// <summary>
    /// Gives the presentation panel a proper window chrome — header with title + minimize/close,
    /// restyled body, and a "running" pill for the minimized state.
    ///
    /// The chrome ADOPTS the panel's existing background image for the body rect; the panel's own
    /// close row is hidden. The title is the running presentation's name, set via SetTitle.
    /// </summary>
    public class PresentationWindowChrome : MonoBehaviour
    {
        /// <summary>
        /// Fixed palette shared by all generated parts. Accent is also the base colour that Update
        /// pulses on both live dots.
        /// </summary>
        private static readonly Color PanelColor = new Color(0.085f, 0.095f, 0.115f, 0.97f);
        private static readonly Color Accent = new Color(0.30f, 0.80f, 0.66f, 1f);
        private static readonly Color HeaderBtnBg = new Color(1f, 1f, 1f, 0.07f);
        private static readonly Color InputBg = new Color(0.165f, 0.180f, 0.215f, 1f);
        private static readonly Color TextBright = new Color(1f, 1f, 1f, 0.92f);
        private static readonly Color TextDim = new Color(1f, 1f, 1f, 0.55f);
        /// <summary>
        /// Static, so every instance and every Attach call share the one texture built by
        /// GetRoundedSprite.
        /// </summary>
        private static Sprite _roundedSprite;

        /// <summary>
        /// Body root passed to Attach. Minimizing deactivates it, and the header and divider are
        /// parented under it so they hide along with it.
        /// </summary>
        private GameObject _background;
        private GameObject _legacyCloseRow;
        private Action _onClose;
        private Action _onRestored;

        private TMP_Text _titleText;

        private GameObject _pill;
        private TMP_Text _pillLabel;
        private Image _pillDot;
        private Image _headerDot;
        /// <summary>
        /// Counts turns that arrive while minimized. It is reset to zero whenever the window is
        /// expanded.
        /// </summary>
        private int _unseenTurns;
        private bool _minimized;
        public bool IsMinimized => _minimized;

        /// <summary>
        /// Guards BuildOnce, so repeated Attach calls on the same panel do not stack duplicate
        /// headers or pills.
        /// </summary>
        private bool _built;

        /// <summary>Attach (or re-find) the chrome on the panel root. The chrome is built once;
        /// every call resets it to the expanded state.</summary>
        public static PresentationWindowChrome Attach(GameObject panelRoot, GameObject background,
            Action onClose, Action onRestored)
        {
            // Reuses a chrome already on the panel root, so later presentations keep the UI built
            // the first time.
            var chrome = panelRoot.GetComponent<PresentationWindowChrome>();
            if (chrome == null)
                chrome = panelRoot.AddComponent<PresentationWindowChrome>();
            chrome._background = background;
            chrome._onClose = onClose;
            chrome._onRestored = onRestored;
            // The UI is built only on the first call, using that call's background. Later calls
            // only swap the background reference and callbacks. The following SetMinimized(false)
            // also fires onRestored right away.
            chrome.BuildOnce();
            // Fresh state per presentation: starts expanded.
            chrome.SetMinimized(false);
            chrome._unseenTurns = 0;
            return chrome;
        }

        public void SetTitle(string title, string presenterName)
        {
            // Before BuildHeader runs, or when no background was given, there is no title text,
            // and the call does nothing.
            if (_titleText == null) return;
            _titleText.text = string.IsNullOrEmpty(title) ? "Präsentation" : title;
        }

        /// <summary>
        /// A text turn arrived — while minimized, the pill accrues a "N neu" badge so the user
        /// knows what they missed.
        /// </summary>
        public void NotifyActivity()
        {
            // Turns that arrive while expanded are not counted. For example, three calls while
            // minimized produce the label "3 neu".
            if (!_minimized) return;
            _unseenTurns++;
            RefreshPillLabel();
        }

        public void SetMinimized(bool minimized)
        {
            _minimized = minimized;
            // The body and the pill are always toggled in opposite directions, so exactly one of
            // them shows once both exist.
            if (_background != null) _background.SetActive(!minimized);
            if (_pill != null) _pill.SetActive(minimized);
            if (minimized)
            {
                RefreshPillLabel();
            }
            else
            {
                _unseenTurns = 0;
                // Layout is rebuilt after the body is reactivated, so the onRestored callback sees
                // current rect sizes rather than stale ones.
                Canvas.ForceUpdateCanvases();
                _onRestored?.Invoke();
            }
        }

        /// <summary>
        /// Suppress(true) here is paired with Suppress(false) in OnDisable, so enabling or
        /// disabling the panel root toggles it.
        /// </summary>
        private void OnEnable()
        {
            // Suppress the text chat while the chrome is up.
            _Miveno.Scripts.UI.TextChatManager.Suppress(true);
        }

        private void OnDisable()
        {
            _Miveno.Scripts.UI.TextChatManager.Suppress(false);
        }

        /// <summary>
        /// Uses unscaled time, so the pulse keeps running when Time.timeScale is 0. PingPong over
        /// length 1 at speed 1.6 makes alpha sweep from 0.6 to 1.0 and back every 1.25 seconds.
        /// </summary>
        private void Update()
        {
            // While the presentation is running, the "live" accent dots softly breathe.
            float pulse = 0.6f + 0.4f * Mathf.PingPong(Time.unscaledTime * 1.6f, 1f);
            var c = Accent;
            c.a = pulse;
            if (_headerDot != null) _headerDot.color = c;
            // The pill dot is only recoloured while the pill is visible. The header dot is
            // recoloured every frame whether or not it can be seen.
            if (_pillDot != null && _pill != null && _pill.activeSelf) _pillDot.color = c;
        }

        private void RefreshPillLabel()
        {
            if (_pillLabel == null) return;
            // The count is wrapped in a TMP rich-text colour tag. At zero, only the plain label
            // remains.
            _pillLabel.text = _unseenTurns > 0
                ? $"Präsentation läuft   <color=#4CCCA8>{_unseenTurns} neu</color>"
                : "Präsentation läuft";
        }

        // ------------------------------------------------------------------
        // Construction
        // ------------------------------------------------------------------

        private void BuildOnce()
        {
            // The flag is set before building, so a build that stops partway is never retried.
            if (_built) return;
            _built = true;
            RestyleBody();
            BuildHeader();
            BuildPill();
        }

        private void RestyleBody()
        {
            if (_background == null) return;
            var bg = _background.GetComponent<Image>();
            if (bg != null) bg.color = PanelColor;

            // The panel's own close row — replaced by the header close button.
            var closeButtons = _background.transform.Find("Close Buttons");
            // Transform.Find matches a direct child name or path, not any descendant. If no such
            // child exists, nothing is hidden.
            if (closeButtons != null)
            {
                _legacyCloseRow = closeButtons.gameObject;
                _legacyCloseRow.SetActive(false);
            }

            // Input field: rounded + dark + light caret.
            var input = _background.GetComponentInChildren<TMP_InputField>(true);
            // Passing true also finds an input field that is currently inactive.
            if (input != null)
            {
                var inputImage = input.GetComponent<Image>();
                if (inputImage != null)
                {
                    inputImage.sprite = GetRoundedSprite();
                    inputImage.type = Image.Type.Sliced;
                    inputImage.color = InputBg;
                }
                input.customCaretColor = true;
                input.caretColor = TextBright;
                input.selectionColor = new Color(1f, 1f, 1f, 0.25f);
                if (input.textComponent != null) input.textComponent.color = TextBright;
                var placeholder = input.placeholder as TMP_Text;
                if (placeholder != null)
                {
                    placeholder.color = TextDim;
                    // The placeholder is replaced only when it is empty or looks like a default
                    // ("..." or a leading "Enter"). Any other custom placeholder text is kept.
                    if (string.IsNullOrEmpty(placeholder.text) || placeholder.text.Contains("...")
                        || placeholder.text.StartsWith("Enter"))
                        placeholder.text = "Frage an das Team stellen …";
                }
            }

            // Send button: rounded like the field next to it.
            var userInput = _background.transform.Find("User Input");
            // Looked up by the child path User Input/Send Button. If either name is missing, the
            // button keeps its old style.
            var sendButton = userInput != null ? userInput.Find("Send Button") : null;
            if (sendButton != null)
            {
                var image = sendButton.GetComponent<Image>();
                if (image != null)
                {
                    image.sprite = GetRoundedSprite();
                    image.type = Image.Type.Sliced;
                    image.color = InputBg;
                }
                // Neutral hover colors over the dark button.
                var sendBtn = sendButton.GetComponent<Button>();
                if (sendBtn != null) sendBtn.colors = HoverColors(Color.white);

                var sendText = sendButton.GetComponentInChildren<TMP_Text>(true);
                if (sendText != null) sendText.color = TextBright;
                foreach (var childImage in sendButton.GetComponentsInChildren<Image>(true))
                {
                    // GetComponentsInChildren includes the button's own Image. Skipping it keeps
                    // the dark background, while child icons become bright.
                    if (childImage.transform != sendButton)
                        childImage.color = TextBright;
                }
            }

            // Scrollbar: quiet track with a soft thumb.
            var scrollbar = _background.GetComponentInChildren<Scrollbar>(true);
            if (scrollbar != null)
            {
                var track = scrollbar.GetComponent<Image>();
                if (track != null) track.color = new Color(1f, 1f, 1f, 0.04f);
                // Only restyled when the scrollbar's target graphic is an Image. Otherwise the
                // track is tinted and the thumb is left alone.
                if (scrollbar.targetGraphic is Image thumb)
                {
                    thumb.sprite = GetRoundedSprite();
                    thumb.type = Image.Type.Sliced;
                    thumb.color = new Color(1f, 1f, 1f, 0.22f);
                }
            }
        }

        private void BuildHeader()
        {
            if (_background == null) return;

            // Header row: a live dot, the presentation title, and two round buttons
            // (minimize / close).
            var headerObj = new GameObject("Header", typeof(RectTransform));
            var headerRect = (RectTransform)headerObj.transform;
            // Parented to the background, so the header hides with the body when the window is
            // minimized.
            headerRect.SetParent(_background.transform, false);
            headerRect.anchorMin = new Vector2(0f, 1f);
            headerRect.anchorMax = new Vector2(1f, 1f);
            headerRect.pivot = new Vector2(0.5f, 1f);
            // Row along the top edge, with a hairline divider under it.
            headerRect.offsetMin = new Vector2(24f, -64f);
            // With top-stretch anchors, these offsets give a row 54 units tall. It starts 10 below
            // the panel top and is inset 24 on the left and 18 on the right.
            headerRect.offsetMax = new Vector2(-18f, -10f);

            // Softly breathing dot leading the header.
            _headerDot = MakeDot(headerRect, new Vector2(0f, 0.5f), new Vector2(7f, 0f), 14f);

            var titleObj = new GameObject("Title", typeof(RectTransform));
            var titleRect = (RectTransform)titleObj.transform;
            titleRect.SetParent(headerRect, false);
            titleRect.anchorMin = new Vector2(0f, 0f);
            titleRect.anchorMax = new Vector2(1f, 1f);
            // A 28 inset clears the 14-wide dot centred at x=7. A 108 inset on the right clears
            // the two 42-wide buttons: the minimize button spans -94 to -52, leaving a 14 gap.
            titleRect.offsetMin = new Vector2(28f, 0f);
            titleRect.offsetMax = new Vector2(-108f, 0f);
            _titleText = titleObj.AddComponent<TextMeshProUGUI>();
            _titleText.fontSize = 26;
            _titleText.fontStyle = FontStyles.Bold;
            _titleText.color = TextBright;
            _titleText.alignment = TextAlignmentOptions.MidlineLeft;
            _titleText.enableWordWrapping = false;
            // Long titles stay on one line and end in an ellipsis instead of growing the header.
            _titleText.overflowMode = TextOverflowModes.Ellipsis;
            _titleText.raycastTarget = false;
            _titleText.text = "Präsentation";

            // Round buttons with glyphs.
            MakeHeaderButton(headerRect, "Minimize", "–", -52f, () => SetMinimized(true),
                "Fenster einklappen — die Präsentation läuft weiter");
            // The close button sits flush with the header's right edge, and minimize sits 52 to
            // its left. Close only forwards to the callback given to Attach, so hiding the panel
            // is up to the caller.
            MakeHeaderButton(headerRect, "Close", "×", 0f, () => _onClose?.Invoke(), null);

            // Hairline under the header.
            var divider = new GameObject("Divider", typeof(RectTransform), typeof(Image));
            var dividerRect = (RectTransform)divider.transform;
            dividerRect.SetParent(_background.transform, false);
            dividerRect.anchorMin = new Vector2(0f, 1f);
            dividerRect.anchorMax = new Vector2(1f, 1f);
            dividerRect.pivot = new Vector2(0.5f, 1f);
            // A 1.5-unit line from -70 to -71.5 below the top, 6 units under the header's bottom
            // edge at -64.
            dividerRect.offsetMin = new Vector2(20f, -71.5f);
            dividerRect.offsetMax = new Vector2(-20f, -70f);
            var dividerImage = divider.GetComponent<Image>();
            dividerImage.color = new Color(1f, 1f, 1f, 0.08f);
            dividerImage.raycastTarget = false;
        }

        private void BuildPill()
        {
            // Bottom-left pill shown while minimized; clicking it restores the window.
            _pill = new GameObject("MinimizedPill",
                typeof(RectTransform), typeof(Image), typeof(Button),
                typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter), typeof(Shadow));
            var pillRect = (RectTransform)_pill.transform;
            // Parented to the panel root, not the background, so it stays visible while the body
            // is deactivated.
            pillRect.SetParent(transform, false);
            pillRect.anchorMin = pillRect.anchorMax = new Vector2(0f, 0f);
            pillRect.pivot = new Vector2(0f, 0f);
            pillRect.anchoredPosition = new Vector2(20f, 20f);

            var image = _pill.GetComponent<Image>();
            image.sprite = GetRoundedSprite();
            image.type = Image.Type.Sliced;
            image.color = new Color(0.14f, 0.15f, 0.18f, 0.97f);
            var shadow = _pill.GetComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.45f);
            shadow.effectDistance = new Vector2(0f, -4f);

            var hlg = _pill.GetComponent<HorizontalLayoutGroup>();
            hlg.padding = new RectOffset(16, 18, 12, 12);
            hlg.spacing = 10f;
            hlg.childAlignment = TextAnchor.MiddleCenter;
            // The layout group sizes the children from their preferred widths. The content size
            // fitter then shrinks the pill to fit them, so its width follows the label length,
            // including the "N neu" badge.
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = true;
            var csf = _pill.GetComponent<ContentSizeFitter>();
            csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var pillButton = _pill.GetComponent<Button>();
            pillButton.targetGraphic = image;
            pillButton.colors = HoverColors(Color.white);
            // Clicking the pill expands the window, which also clears the unseen count and fires
            // onRestored.
            pillButton.onClick.AddListener(() => SetMinimized(false));

            // Live-status dot (colour breathes in Update).
            var dotSlot = new GameObject("DotSlot", typeof(RectTransform), typeof(LayoutElement));
            dotSlot.transform.SetParent(pillRect, false);
            // The dot is nested in a fixed 14-wide slot, so the layout group sizes the slot while
            // the dot keeps its own 14×14 size.
            dotSlot.GetComponent<LayoutElement>().preferredWidth = 14f;
            var dot = new GameObject("Dot", typeof(RectTransform), typeof(Image));
            var dotRect = (RectTransform)dot.transform;
            dotRect.SetParent(dotSlot.transform, false);
            dotRect.anchorMin = dotRect.anchorMax = new Vector2(0.5f, 0.5f);
            dotRect.pivot = new Vector2(0.5f, 0.5f);
            dotRect.sizeDelta = new Vector2(14f, 14f);
            _pillDot = dot.GetComponent<Image>();
            _pillDot.sprite = GetRoundedSprite();
            _pillDot.type = Image.Type.Simple;
            _pillDot.color = Accent;
            _pillDot.raycastTarget = false;

            // Label.
            var labelObj = new GameObject("Label", typeof(RectTransform));
            labelObj.transform.SetParent(pillRect, false);
            _pillLabel = labelObj.AddComponent<TextMeshProUGUI>();
            _pillLabel.fontSize = 20;
            _pillLabel.fontStyle = FontStyles.Bold;
            _pillLabel.color = TextBright;
            _pillLabel.alignment = TextAlignmentOptions.Left;
            _pillLabel.raycastTarget = false;
            _pillLabel.text = "Präsentation läuft";

            // Open affordance.
            var openObj = new GameObject("Open", typeof(RectTransform));
            openObj.transform.SetParent(pillRect, false);
            var open = openObj.AddComponent<TextMeshProUGUI>();
            open.fontSize = 18;
            open.color = TextDim;
            open.alignment = TextAlignmentOptions.Left;
            open.raycastTarget = false;
            open.text = "Öffnen";

            // The pill starts hidden. Attach then calls SetMinimized(false), which keeps it
            // hidden.
            _pill.SetActive(false);
        }

        private Image MakeDot(RectTransform parent, Vector2 anchor, Vector2 pos, float size)
        {
            var obj = new GameObject("LiveDot", typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)obj.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = anchor;
            rect.pivot = new Vector2(0.5f, 0.5f);
            // The anchor and pivot make pos relative to the anchor point. In the header, anchor
            // (0, 0.5) with pos (7, 0) and size 14 puts the dot's left edge on the row's left
            // edge.
            rect.anchoredPosition = pos;
            rect.sizeDelta = new Vector2(size, size);
            var image = obj.GetComponent<Image>();
            image.sprite = GetRoundedSprite();
            image.type = Image.Type.Simple;
            image.color = Accent;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>Dark round header button showing a text glyph.</summary>
        private void MakeHeaderButton(RectTransform parent, string name, string glyph,
            float rightOffset, Action onClick, string tooltip)
        {
            var obj = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            var rect = (RectTransform)obj.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(1f, 0.5f);
            // With the anchor and pivot both on the right-middle, rightOffset is the distance from
            // the header's right edge to the button's right edge.
            rect.anchoredPosition = new Vector2(rightOffset, 0f);
            rect.sizeDelta = new Vector2(42f, 42f);

            var image = obj.GetComponent<Image>();
            image.sprite = GetRoundedSprite();
            image.type = Image.Type.Sliced;
            image.color = HeaderBtnBg;

            var button = obj.GetComponent<Button>();
            // Neutral hover colors over the dark button.
            button.targetGraphic = image;
            button.colors = HoverColors(Color.white);
            // The lambda only calls onClick if it is non-null, so a null action gives a button
            // that does nothing.
            button.onClick.AddListener(() => onClick?.Invoke());

            // Glyph label.
            var glyphObj = new GameObject("Glyph", typeof(RectTransform));
            var glyphRect = (RectTransform)glyphObj.transform;
            glyphRect.SetParent(rect, false);
            glyphRect.anchorMin = Vector2.zero;
            glyphRect.anchorMax = Vector2.one;
            glyphRect.offsetMin = glyphRect.offsetMax = Vector2.zero;
            var glyphText = glyphObj.AddComponent<TextMeshProUGUI>();
            glyphText.text = glyph;
            glyphText.fontSize = 26;
            glyphText.fontStyle = FontStyles.Bold;
            glyphText.color = TextBright;
            glyphText.alignment = TextAlignmentOptions.Center;
            glyphText.raycastTarget = false;
        }

        /// <summary>
        /// Button tints multiply the target image's colour. With a white base, highlighted is 1.18
        /// on every channel, including alpha, and pressed is 0.85, so the dark images brighten or
        /// dim slightly.
        /// </summary>
        private static ColorBlock HoverColors(Color baseColor) => new ColorBlock
        {
            normalColor = baseColor,
            highlightedColor = new Color(baseColor.r, baseColor.g, baseColor.b, 1f) * 1.18f,
            pressedColor = baseColor * 0.85f,
            selectedColor = baseColor,
            disabledColor = baseColor * 0.5f,
            colorMultiplier = 1f,
            fadeDuration = 0.08f
        };

        /// <summary>
        /// White rounded-quad sprite used as the UI.Image source for every chip / button /
        /// field, with a 9-slice border so corners stay crisp at any size. Cached statically
        /// so subsequent calls reuse the same sprite instance.
        /// </summary>
        private static Sprite GetRoundedSprite()
        {
            // Built on first use, then returned as-is. The texture lives for the rest of the
            // process.
            if (_roundedSprite != null) return _roundedSprite;

            const int size = 48, border = 18;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float fx = x + 0.5f, fy = y + 0.5f;
                    // Clamps each pixel centre into the inner square from 18 to 30. The distance
                    // to that square is 0 inside it or along its straight edges, and grows only
                    // near the corners.
                    float nearestX = Mathf.Clamp(fx, border, size - border);
                    float nearestY = Mathf.Clamp(fy, border, size - border);
                    float dx = fx - nearestX, dy = fy - nearestY;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // Alpha fades over the last half pixel past radius 18. For example, at corner
                    // pixel (0,0) the distance is about 24.7, so alpha is 0. At edge pixel (0,24)
                    // the distance is 17.5, so alpha is 1.
                    float alpha = Mathf.Clamp01((border + 0.5f) - dist);
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)(alpha * 255));
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();

            // A border of 18 on every side makes sliced images keep the rounded corners unscaled
            // and stretch only the middle. Simple-type dots instead use the whole 48×48 texture as
            // a circle.
            _roundedSprite = Sprite.Create(tex, new Rect(0, 0, size, size),
                new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(border, border, border, border));
            return _roundedSprite;
        }
    }
}
