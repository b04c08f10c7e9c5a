/*
 * Draws a bottom-centre hint for a hold-to-talk key, built entirely in code on first use. Callers
 * use only the static Show with the key, and Hide; both just set a wish flag. Update then fades
 * the pill in or out and, while it is visible, polls the key each frame to swap between an idle
 * look and a pressed look with an animated three-bar level meter. A lazily created singleton
 * object survives scene loads, and one procedurally drawn rounded sprite is shared by every image
 * in it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _Miveno.Scripts.UI
{
    /// <summary>
    /// Zeigt ganz unten in der Mitte die Taste, die gehalten das Sprechen startet. Aufrufer müssen den Hinweis nur
    /// Show/Hide sagen, die Taste wird dabei mitgegeben. Solange die Taste gehalten wird, ändert er die Farbe und
    /// zeigt einen animierten Pegel.
    /// Eigener Canvas mit eigenem SortingOrder, reines uGUI.
    /// </summary>
    public class PushToTalkHintBadge : MonoBehaviour
    {
        static readonly Color PillColor    = new Color(0.075f, 0.085f, 0.105f, 0.92f);
        static readonly Color Accent       = new Color(0.30f, 0.80f, 0.66f, 1f);
        static readonly Color KeyFaceIdle  = new Color(0.94f, 0.95f, 0.97f, 1f);
        static readonly Color KeyTextIdle  = new Color(0.13f, 0.15f, 0.19f, 1f);
        static readonly Color LabelIdle    = new Color(1f, 1f, 1f, 0.82f);

        const string IdleText  = "halten zum Sprechen";
        const string TalkText  = "Spricht";
        /// <summary>
        /// FadeSeconds is the real time for a full alpha change from 0 to 1. RiseDistance is how
        /// far below its rest position the pill sits at alpha 0.
        /// </summary>
        const float  FadeSeconds = 0.16f;
        const float  RiseDistance = 10f;

        static PushToTalkHintBadge _instance;
        static Sprite _roundedSprite;

        static PushToTalkHintBadge Instance
        {
            // Creates the host object on first access and marks it DontDestroyOnLoad, so Show
            // works from any scene with no component placed by hand. The UI itself is only built
            // by the first Show.
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("PushToTalkHintBadge");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<PushToTalkHintBadge>();
                }
                return _instance;
            }
        }

        public static void Show(KeyCode key) => Instance.ShowInternal(key);
        /// <summary>
        /// Hide never creates the badge, so before any Show there is nothing to hide. It only
        /// clears the wish flag; Update fades the pill out and then deactivates it.
        /// </summary>
        public static void Hide()
        {
            if (_instance != null)
            {
                _instance._wantVisible = false;
            }
        }

        KeyCode _key = KeyCode.V;
        GameObject _pill;
        RectTransform _pillRt;
        CanvasGroup _pillCg;
        RectTransform _faceRt;
        Image _keyBg;
        Shadow _keyShadow;
        TextMeshProUGUI _keyLabel;
        TextMeshProUGUI _label;
        RectTransform[] _eqBars;
        GameObject _eqGroup;
        bool _wantVisible;
        Vector2 _pillRestPos;

        /// <summary>
        /// Builds the UI on the first call, then sets the key and its glyph, so a later Show with
        /// another key retargets the badge. The pill is activated at its current alpha and Update
        /// fades it in from there.
        /// </summary>
        void ShowInternal(KeyCode key)
        {
            if (_pill == null)
            {
                Build();
            }
            _key = key;
            _keyLabel.text = KeyGlyph(key);
            _wantVisible = true;
            if (!_pill.activeSelf)
            {
                _pill.SetActive(true);
            }
        }

        void Update()
        {
            if (_pill == null)
            {
                return;
            }

            // The fade uses unscaled time, so it ignores Time.timeScale. At 60 fps the step is
            // about 0.0167 / 0.16 ≈ 0.10 per frame, which is about ten frames for a full fade.
            // Position is tied to alpha: alpha 0 puts the pill at y 82, alpha 1 at its rest y 92,
            // so it rises as it appears.
            float target = _wantVisible ? 1f : 0f;
            _pillCg.alpha = Mathf.MoveTowards(_pillCg.alpha, target, Time.unscaledDeltaTime / FadeSeconds);
            _pillRt.anchoredPosition = _pillRestPos + new Vector2(0f, (_pillCg.alpha - 1f) * RiseDistance);

            // While hiding, the key is no longer polled. The pill is switched off only once it is
            // practically transparent, so the fade-out stays visible.
            if (!_wantVisible)
            {
                if (_pillCg.alpha <= 0.001f && _pill.activeSelf)
                {
                    _pill.SetActive(false);
                }
                return;
            }

            bool held = Input.GetKey(_key);
            if (held)
            {
                // Pressed look: the key face takes the accent colour and drops 2 units, and its
                // shadow shrinks from 3 to 1.5, so the cap looks pushed in. The label switches to
                // the talking text and the meter appears.
                _keyBg.color = Accent;
                _keyLabel.color = new Color(0.03f, 0.09f, 0.07f, 1f);
                _faceRt.anchoredPosition = new Vector2(0f, -2f);
                _keyShadow.effectDistance = new Vector2(0f, -1.5f);
                _label.text = TalkText;
                _label.color = Accent;
                if (!_eqGroup.activeSelf)
                {
                    _eqGroup.SetActive(true);
                }
                AnimateEq();
            }
            else
            {
                // Idle look restores every property the pressed branch changed. Hiding the meter
                // also narrows the pill, because the layout group skips inactive children.
                _keyBg.color = KeyFaceIdle;
                _keyLabel.color = KeyTextIdle;
                _faceRt.anchoredPosition = Vector2.zero;
                _keyShadow.effectDistance = new Vector2(0f, -3f);
                _label.text = IdleText;
                _label.color = LabelIdle;
                if (_eqGroup.activeSelf)
                {
                    _eqGroup.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Each bar's height is 6 + 11·|sin(9t + 1.1i)|, which ranges from 6 to 17 units.
        /// Neighbouring bars are 1.1 radians out of phase, so they move unevenly, and each bar
        /// repeats every π/9 ≈ 0.35 s. Only the height changes.
        /// </summary>
        void AnimateEq()
        {
            float t = Time.unscaledTime * 9f;
            for (int i = 0; i < _eqBars.Length; i++)
            {
                float h = 6f + 11f * Mathf.Abs(Mathf.Sin(t + i * 1.1f));
                var s = _eqBars[i].sizeDelta;
                s.y = h;
                _eqBars[i].sizeDelta = s;
            }
        }

        void Build()
        {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 55;

            // The CanvasGroup fades every visible part together. With interactable and
            // blocksRaycasts off, the badge never takes clicks.
            _pill = new GameObject("Pill", typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter), typeof(Shadow));
            _pillRt = (RectTransform)_pill.transform;
            _pillCg = _pill.GetComponent<CanvasGroup>();
            _pillCg.alpha = 0f;
            _pillCg.interactable = false;
            _pillCg.blocksRaycasts = false;
            _pillRt.SetParent(transform, false);
            // Anchor and pivot sit at bottom centre, so the rest y of 92 is the gap between the
            // screen's bottom edge and the pill's lower edge, whatever the pill's size.
            _pillRt.anchorMin = _pillRt.anchorMax = new Vector2(0.5f, 0f);
            _pillRt.pivot = new Vector2(0.5f, 0f);
            _pillRestPos = new Vector2(0f, 92f);
            _pillRt.anchoredPosition = _pillRestPos;

            var pillImg = _pill.GetComponent<Image>();
            pillImg.sprite = GetRoundedSprite();
            pillImg.type = Image.Type.Sliced;
            pillImg.color = PillColor;
            pillImg.raycastTarget = false;

            var pillShadow = _pill.GetComponent<Shadow>();
            pillShadow.effectColor = new Color(0f, 0f, 0f, 0.35f);
            pillShadow.effectDistance = new Vector2(0f, -3f);

            // The fitter sizes the pill to its children's preferred sizes. With the meter shown,
            // the width is 14 + 40 + 12 + label + 12 + 24 + 20 units; without it, the last spacing
            // and the 24 drop out.
            var layout = _pill.GetComponent<HorizontalLayoutGroup>();
            layout.padding = new RectOffset(14, 20, 11, 11);
            layout.spacing = 12f;
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = true;

            var fitter = _pill.GetComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // The slot is what the layout sees. The face is a free child centred in it, so moving
            // the face for the pressed look never triggers a relayout or shifts the label.
            var keySlot = new GameObject("KeyCapSlot", typeof(RectTransform), typeof(LayoutElement));
            var keySlotRt = (RectTransform)keySlot.transform;
            keySlotRt.SetParent(_pillRt, false);
            var keyLayout = keySlot.GetComponent<LayoutElement>();
            keyLayout.preferredWidth = 40f;
            keyLayout.preferredHeight = 40f;

            var face = new GameObject("Face", typeof(RectTransform), typeof(Image), typeof(Shadow));
            _faceRt = (RectTransform)face.transform;
            _faceRt.SetParent(keySlotRt, false);
            _faceRt.anchorMin = _faceRt.anchorMax = new Vector2(0.5f, 0.5f);
            _faceRt.pivot = new Vector2(0.5f, 0.5f);
            _faceRt.sizeDelta = new Vector2(40f, 40f);
            _faceRt.anchoredPosition = Vector2.zero;
            _keyBg = face.GetComponent<Image>();
            _keyBg.sprite = GetRoundedSprite();
            _keyBg.type = Image.Type.Sliced;
            _keyBg.color = KeyFaceIdle;
            _keyBg.raycastTarget = false;
            _keyShadow = face.GetComponent<Shadow>();
            _keyShadow.effectColor = new Color(0f, 0f, 0f, 0.5f);
            _keyShadow.effectDistance = new Vector2(0f, -3f);

            var glyph = new GameObject("Glyph", typeof(RectTransform));
            var glyphRt = (RectTransform)glyph.transform;
            glyphRt.SetParent(_faceRt, false);
            glyphRt.anchorMin = Vector2.zero;
            glyphRt.anchorMax = Vector2.one;
            glyphRt.offsetMin = glyphRt.offsetMax = Vector2.zero;
            _keyLabel = glyph.AddComponent<TextMeshProUGUI>();
            _keyLabel.text = KeyGlyph(_key);
            _keyLabel.alignment = TextAlignmentOptions.Center;
            _keyLabel.enableAutoSizing = false;
            _keyLabel.fontSize = 22f;
            _keyLabel.fontStyle = FontStyles.Bold;
            _keyLabel.color = KeyTextIdle;
            _keyLabel.raycastTarget = false;

            var label = new GameObject("Label", typeof(RectTransform));
            label.transform.SetParent(_pillRt, false);
            _label = label.AddComponent<TextMeshProUGUI>();
            _label.text = IdleText;
            _label.alignment = TextAlignmentOptions.Left;
            _label.enableAutoSizing = false;
            _label.fontSize = 20f;
            _label.characterSpacing = 1f;
            _label.fontStyle = FontStyles.Bold;
            _label.color = LabelIdle;
            _label.raycastTarget = false;

            _eqGroup = new GameObject("Eq", typeof(RectTransform), typeof(LayoutElement));
            var eqRt = (RectTransform)_eqGroup.transform;
            eqRt.SetParent(_pillRt, false);
            var eqLayout = _eqGroup.GetComponent<LayoutElement>();
            eqLayout.preferredWidth = 24f;
            eqLayout.preferredHeight = 20f;
            // The bars are anchored at the group's left middle at x = 5, 12 and 19, with width 4,
            // so they span 3 to 21 of the group's 24 units. The Simple image type stretches the
            // rounded sprite instead of slicing it.
            _eqBars = new RectTransform[3];
            for (int i = 0; i < 3; i++)
            {
                var bar = new GameObject($"Bar{i}", typeof(RectTransform), typeof(Image));
                var barRt = (RectTransform)bar.transform;
                barRt.SetParent(eqRt, false);
                barRt.anchorMin = barRt.anchorMax = new Vector2(0f, 0.5f);
                barRt.pivot = new Vector2(0.5f, 0.5f);
                barRt.anchoredPosition = new Vector2(5f + i * 7f, 0f);
                barRt.sizeDelta = new Vector2(4f, 9f);
                var img = bar.GetComponent<Image>();
                img.sprite = GetRoundedSprite();
                img.type = Image.Type.Simple;
                img.color = Accent;
                img.raycastTarget = false;
                _eqBars[i] = barRt;
            }

            _eqGroup.SetActive(false);
            _pill.SetActive(false);
        }

        /// <summary>
        /// Space, Control, Alt and Shift get short labels, either side alike. Any other key shows
        /// its enum name, for example KeyCode.V gives "V".
        /// </summary>
        static string KeyGlyph(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Space: return "Leer";
                case KeyCode.LeftControl: case KeyCode.RightControl: return "Strg";
                case KeyCode.LeftAlt: case KeyCode.RightAlt: return "Alt";
                case KeyCode.LeftShift: case KeyCode.RightShift: return "Umsch";
                default: return key.ToString();
            }
        }

        /// <summary>
        /// Once, draws a 48×48 white texture whose alpha forms a rounded square with 16-unit
        /// corners. Each pixel centre is clamped into the inner span 16..32 on both axes, d is the
        /// distance to that clamped point, and coverage is 16 − d + 0.5 clamped to 0..1. A pixel in
        /// a straight band has d 0 and is opaque, the corner pixel (0,0) has d ≈ 21.9 and is
        /// transparent, and at d = 16 the coverage is 0.5, giving alpha 127.
        /// </summary>
        static Sprite GetRoundedSprite()
        {
            if (_roundedSprite != null)
            {
                return _roundedSprite;
            }
            const int size = 48;
            const float radius = 16f;
            const float edge = 1f;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float px = x + 0.5f;
                    float py = y + 0.5f;
                    float cx = Mathf.Clamp(px, radius, size - radius);
                    float cy = Mathf.Clamp(py, radius, size - radius);
                    float d = Mathf.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy)); // 0 hinter der geraden Kante, radius in der Ecke
                    float cov = Mathf.Clamp01(radius - d + edge * 0.5f);
                    byte a = (byte)(cov * 255f);
                    pixels[y * size + x] = new Color32(255, 255, 255, a);
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            // The 16-unit border on every side lets sliced images stretch the middle while the
            // corners stay round.
            _roundedSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(radius, radius, radius, radius));
            return _roundedSprite;
        }
    }
}
