/*
 * Applies one dark scheme with a teal accent to TMP_Dropdown controls from code, styling the
 * field, the list template, its rows and its scrollbar. Rounded backgrounds all come from one
 * 32×32 sprite that is built on first use and cached in a static field. ItemColors tints the rows;
 * HoverColors is a separate multiplier block for buttons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _Miveno.Scripts.UI
{
    /// <summary>
    /// Global dark/teal theme for TMP_Dropdown controls.
    /// </summary>
    public static class UiSkin
    {
        public static readonly Color PanelBg    = new Color(0.100f, 0.110f, 0.135f, 0.98f);
        public static readonly Color FieldBg    = new Color(0.160f, 0.170f, 0.210f, 1f);
        public static readonly Color Accent     = new Color(0.300f, 0.800f, 0.660f, 1f);
        public static readonly Color TextMain   = new Color(1f, 1f, 1f, 0.92f);
        public static readonly Color TextDim    = new Color(1f, 1f, 1f, 0.55f);
        static readonly Color RowHover = new Color(1f, 1f, 1f, 0.10f);

        /// <summary>
        /// Built lazily by GetRoundedSprite and shared by every caller for the life of the domain.
        /// </summary>
        static Sprite _roundedSprite;

        /// <summary>Skin one TMP_Dropdown (main control + list). Safe to call repeatedly.</summary>
        public static void SkinDropdown(TMP_Dropdown dd)
        {
            if (dd == null) return;

            // Main control (always visible)
            var img = dd.GetComponent<Image>();
            if (img != null)
            {
                img.sprite = GetRoundedSprite();
                img.type = Image.Type.Sliced;
                img.color = FieldBg;
            }
            if (dd.captionText != null)
            {
                dd.captionText.color = TextMain;
                // Single line, clip overflow.
                dd.captionText.enableWordWrapping = false;
                dd.captionText.overflowMode = TextOverflowModes.Ellipsis;
                dd.captionText.margin = new Vector4(4, 0, 4, 0);
            }
            // Transform.Find with a plain name searches only direct children, so the arrow must be
            // an immediate child named Arrow.
            var arrow = dd.transform.Find("Arrow");
            if (arrow != null && arrow.TryGetComponent<Image>(out var arrowImg))
                arrowImg.color = TextDim;

            // Wider than the label text.
            var le = dd.GetComponent<LayoutElement>();
            // Added only when missing, so repeated calls reuse one LayoutElement; minWidth 300
            // with flexibleWidth 1 lets the layout stretch it wider.
            if (le == null) le = dd.gameObject.AddComponent<LayoutElement>();
            le.minWidth = 300f;
            le.flexibleWidth = 1f;

            // Dropdown list panel
            if (dd.template != null)
            {
                var tplImg = dd.template.GetComponent<Image>();
                if (tplImg != null)
                {
                    tplImg.sprite = GetRoundedSprite();
                    tplImg.type = Image.Type.Sliced;
                    tplImg.color = PanelBg;
                }

                // Catch anything else (Blocker, rows if pre-instantiated) still
                // using the prefab's darker colour, but leave the item content
                // alone (it manages its own label/check colours).
                var scroll = dd.template.GetComponent<ScrollRect>();
                var content = scroll != null ? scroll.content : null;
                // The true argument includes inactive objects, which the template usually is; the
                // search also returns the template's own Image, hence the second skip.
                foreach (var childImg in dd.template.GetComponentsInChildren<Image>(true))
                {
                    if (content != null && childImg.transform.IsChildOf(content)) continue;
                    if (childImg == tplImg) continue;
                    childImg.color = PanelBg;
                }

                // Item row = Toggle.
                var toggle = dd.template.GetComponentInChildren<Toggle>(true);
                if (toggle != null)
                {
                    toggle.transition = Selectable.Transition.ColorTint;
                    toggle.colors = ItemColors();

                    // A white row background lets the ColorTint pass straight through: idle rows
                    // get alpha 0 and stay transparent, while hover gives (0.3, 0.8, 0.66, 0.22),
                    // a faint teal band.
                    if (toggle.targetGraphic is Image rowBg)
                    {
                        rowBg.sprite = GetRoundedSprite();
                        rowBg.type = Image.Type.Sliced;
                        rowBg.color = Color.white; // background fills the whole row
                    }

                    if (toggle.graphic is Image check)
                        check.color = Accent;

                    var rowRect = toggle.GetComponent<RectTransform>();
                    if (rowRect != null)
                        rowRect.sizeDelta = new Vector2(rowRect.sizeDelta.x, 30f);
                }

                if (dd.itemText != null)
                {
                    dd.itemText.color = TextMain;
                    dd.itemText.enableWordWrapping = false;
                    dd.itemText.overflowMode = TextOverflowModes.Ellipsis;
                }

                // Scrollbar track and handle
                var scrollbar = dd.template.GetComponentInChildren<Scrollbar>(true);
                if (scrollbar != null)
                {
                    var track = scrollbar.GetComponent<Image>();
                    if (track != null)
                        track.color = new Color(1f, 1f, 1f, 0.05f);

                    if (scrollbar.targetGraphic is Image handle)
                    {
                        handle.sprite = GetRoundedSprite();
                        handle.type = Image.Type.Sliced;
                        handle.color = new Color(1f, 1f, 1f, 0.25f);
                    }
                }
            }
        }

        public static ColorBlock ItemColors()
        {
            // Normal and disabled are fully transparent, so a row shows a background only while
            // hovered (0.22), selected (0.28) or pressed (0.40).
            return new ColorBlock
            {
                normalColor      = new Color(1f, 1f, 1f, 0f),
                highlightedColor = new Color(Accent.r, Accent.g, Accent.b, 0.22f),
                pressedColor     = new Color(Accent.r, Accent.g, Accent.b, 0.40f),
                selectedColor    = new Color(Accent.r, Accent.g, Accent.b, 0.28f),
                disabledColor    = new Color(1f, 1f, 1f, 0.0f),
                colorMultiplier  = 1f,
                fadeDuration     = 0.08f
            };
        }

        /// <summary>
        /// Buttons keep their own colours; only ADD a white hover/press
        /// brightness shift (multiplier tints work on any graphic/sprite).
        /// </summary>
        public static ColorBlock HoverColors()
        {
            // These values multiply the graphic's own colour: a channel of 0.6 becomes 0.51 when
            // pressed and 0.75 when highlighted, and disabled only lowers alpha to 45%.
            return new ColorBlock
            {
                normalColor      = Color.white,
                highlightedColor = new Color(1.25f, 1.25f, 1.25f, 1f),
                pressedColor     = new Color(0.85f, 0.85f, 0.85f, 1f),
                selectedColor    = Color.white,
                disabledColor    = new Color(1f, 1f, 1f, 0.45f),
                colorMultiplier  = 1f,
                fadeDuration     = 0.08f
            };
        }

        public static Sprite GetRoundedSprite()
        {
            if (_roundedSprite != null) return _roundedSprite;

            const int size = 32;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            var pixels = new Color32[size * size];
            const float r = 10f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Each pixel centre is clamped into the inner square from 10 to 22, and alpha
                    // falls off with distance from that point, giving radius-10 corners with about
                    // one pixel of anti-aliasing. Pixel (0,16) has distance 9.5, so 10 − 9.5 + 0.5
                    // = 1 gives alpha 255; corner pixel (0,0) has distance about 13.4, so the
                    // negative result clamps to alpha 0.
                    float px = x + 0.5f, py = y + 0.5f;
                    float cx = Mathf.Clamp(px, r, size - r);
                    float cy = Mathf.Clamp(py, r, size - r);
                    float dist = Mathf.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
                    byte a = (byte)(Mathf.Clamp01(r - dist + 0.5f) * 255f);
                    pixels[y * size + x] = new Color32(255, 255, 255, a);
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();

            // The 10-pixel border on each side marks the corners for nine-slicing, so Sliced
            // images stretch only the middle and keep the radius at any size.
            _roundedSprite = Sprite.Create(tex,
                new Rect(0, 0, size, size),
                new Vector2(0.5f, 0.5f),
                100f, 0, SpriteMeshType.FullRect,
                new Vector4(r, r, r, r));
            return _roundedSprite;
        }
    }
}
