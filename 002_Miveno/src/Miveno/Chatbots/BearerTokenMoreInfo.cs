/*
 * Adds a "more information" toggle to a credentials window: it shows or hides the subheader text
 * and the guide image, resizes the window, and repositions the remaining controls using fixed
 * heights and coordinates. Awake finds the window's children by name and builds the toggle button
 * at runtime. It then lays the window out collapsed. If either container is missing, it disables
 * the component. Every later layout change goes through ApplyState, which is driven by the
 * button's click handler and by the public Collapse.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots
{
    /// <summary>
    /// CredentialsInput window: "Mehr Informationen anzeigen" reveals the Subheader
    /// text and the guide image, growing the window and moving the remaining
    /// elements down; "Weniger anzeigen" collapses it again.
    /// </summary>
    public class BearerTokenMoreInfo : MonoBehaviour
    {
        private const string ShowText = "Mehr Informationen anzeigen";
        private const string HideText = "Weniger anzeigen";
        // Close buttons keep a fixed distance below the content's top edge.
        private const float CloseOffset = 161f;

        /// <summary>
        /// Cached transforms of the window's children. Any of them except _window and _content may
        /// be null when a child name isn't found, and every setter below skips null.
        /// </summary>
        private RectTransform _window, _content, _subheader, _image, _middle, _confirm, _status, _close, _moreBtnRt;
        private GameObject _subheaderGo, _imageGo;
        private TMP_Text _moreLabel;
        private bool _expanded;
        /// <summary>
        /// Set only at the end of a complete Awake, so Collapse does nothing before setup or after
        /// Awake disabled the component early.
        /// </summary>
        private bool _ready;

        private void Awake()
        {
            var windowContainer = transform.Find("WindowContainer");
            if (windowContainer == null)
            {
                Debug.LogWarning("[BearerTokenMoreInfo] WindowContainer not found; disabling.", this);
                enabled = false;
                return;
            }
            _window = windowContainer as RectTransform;

            var input = windowContainer.Find("CredentialsInput");
            // If the child is missing, Find returns null and the cast yields null, so both cases
            // take the same disable branch.
            _content = input as RectTransform;
            if (_content == null)
            {
                Debug.LogWarning("[BearerTokenMoreInfo] CredentialsInput not found; disabling.", this);
                enabled = false;
                return;
            }

            // Names must match the hierarchy exactly. A missing child is simply left out of the
            // layout instead of stopping setup.
            _subheader = input.Find("Subheader Text (TMP)") as RectTransform;
            _image = input.Find("Guide Image") as RectTransform;
            _middle = input.Find("Middle Content") as RectTransform;
            _confirm = input.Find("Confirm Button") as RectTransform;
            _status = input.Find("UserID error message text (TMP) (1)") as RectTransform;
            _close = windowContainer.Find("Close Buttons") as RectTransform;
            _subheaderGo = _subheader != null ? _subheader.gameObject : null;
            _imageGo = _image != null ? _image.gameObject : null;

            // The button must exist before the first ApplyState, because that call sets the button
            // label and moves the button.
            BuildToggleButton();
            _ready = true;
            // The window always starts collapsed, with the subheader and the image hidden.
            ApplyState(false);
        }

        public void Collapse()
        {
            if (_ready) ApplyState(false);
        }

        private void BuildToggleButton()
        {
            var go = new GameObject("MoreInfo Button", typeof(RectTransform), typeof(Image), typeof(Button));
            _moreBtnRt = (RectTransform)go.transform;
            _moreBtnRt.SetParent(_content, false);
            // The button is anchored to the content's top-left corner with a centred pivot. So
            // (325, -92) puts its centre 325 units right of and 92 units below that corner.
            _moreBtnRt.anchorMin = _moreBtnRt.anchorMax = new Vector2(0f, 1f);
            _moreBtnRt.pivot = new Vector2(0.5f, 0.5f);
            _moreBtnRt.sizeDelta = new Vector2(360f, 30f);
            _moreBtnRt.anchoredPosition = new Vector2(325f, -92f);

            Image background = go.GetComponent<Image>();
            // The background is almost invisible but still takes raycasts, so the whole 360×30
            // area is clickable. The label below has raycasts off so it doesn't catch the click.
            background.color = new Color(1f, 1f, 1f, 0.06f);
            background.raycastTarget = true;

            var labelGo = new GameObject("Label", typeof(RectTransform));
            var labelRt = (RectTransform)labelGo.transform;
            labelRt.SetParent(_moreBtnRt, false);
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.offsetMin = Vector2.zero;
            labelRt.offsetMax = Vector2.zero;

            _moreLabel = labelGo.AddComponent<TextMeshProUGUI>();
            _moreLabel.text = ShowText;
            _moreLabel.alignment = TextAlignmentOptions.Center;
            _moreLabel.fontSize = 18f;
            _moreLabel.fontStyle = FontStyles.Underline;
            _moreLabel.color = new Color(0.45f, 0.78f, 1f);
            _moreLabel.raycastTarget = false;

            Button btn = go.GetComponent<Button>();
            btn.targetGraphic = background;
            btn.onClick.AddListener(() => ApplyState(!_expanded));
        }

        private void ApplyState(bool expanded)
        {
            _expanded = expanded;
            if (_moreLabel != null) _moreLabel.text = expanded ? HideText : ShowText;
            if (_subheaderGo != null) _subheaderGo.SetActive(expanded);
            if (_imageGo != null) _imageGo.SetActive(expanded);

            // The window and the content share one height. The close buttons sit at h/2 - 161:
            // collapsed, 135 - 161 = -26; expanded, 360 - 161 = 199.
            float h = expanded ? 720f : 270f;
            SetHeight(_window, h);
            SetHeight(_content, h);
            SetY(_close, h * 0.5f - CloseOffset);
            SetY(_moreBtnRt, -92f);

            // Expanded layout: the subheader and image occupy the upper part, so the input block,
            // status text and confirm button move down near the 720 bottom edge.
            if (expanded)
            {
                SetXY(_subheader, 325f, -175f);
                SetXY(_image, 325f, -400f);
                SetXY(_middle, 325f, -610f);
                SetXY(_status, 325f, -644f);
                SetXY(_confirm, 325f, -680f);
                return;
            }

            // Collapsed layout: the subheader and image are inactive and keep their last
            // positions, while the input block, status and confirm move up under the toggle
            // button.
            SetXY(_middle, 325f, -150f);
            SetXY(_status, 325f, -185f);
            SetXY(_confirm, 325f, -218f);
        }

        private static void SetHeight(RectTransform rt, float h)
        {
            if (rt == null) return;
            // Only the height changes; the width from the layout is kept.
            Vector2 size = rt.sizeDelta;
            size.y = h;
            rt.sizeDelta = size;
        }

        private static void SetY(RectTransform rt, float y)
        {
            if (rt == null) return;
            Vector2 pos = rt.anchoredPosition;
            pos.y = y;
            rt.anchoredPosition = pos;
        }

        /// <summary>
        /// Overwrites both coordinates, unlike SetY, which keeps x.
        /// </summary>
        private static void SetXY(RectTransform rt, float x, float y)
        {
            if (rt == null) return;
            rt.anchoredPosition = new Vector2(x, y);
        }
    }
}
