// Stand-in of TextMesh Pro's TMP_InputField and TMP_Dropdown (TMPro): values and events, no caret drawing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        public enum ContentType
        {
            Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom
        }

        public enum LineType
        {
            SingleLine, MultiLineSubmit, MultiLineNewline
        }

        [SerializeField]
        string m_Text = "";
        [SerializeField]
        TMP_Text m_TextComponent;
        [SerializeField]
        Graphic m_Placeholder;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public int characterLimit;
        public ContentType contentType = ContentType.Standard;
        public bool customCaretColor;
        public Color caretColor = Color.white;
        public Color selectionColor = Color.white;
        public LineType lineType = LineType.SingleLine;
        public bool readOnly;
        public bool onFocusSelectAll = true;
        public bool resetOnDeActivation = true;
        public RectTransform textViewport;
        public float caretBlinkRate = 0.85f;

        public bool isFocused { get; private set; }
        public bool multiLine => lineType != LineType.SingleLine;
        public int caretPosition { get; set; }
        public int stringPosition { get => caretPosition; set => caretPosition = value; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; Show(); }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; Show(); }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>Redraws the label, e.g. after contentType changed.</summary>
        public void ForceLabelUpdate() => Show();

        protected virtual void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            // Only the character limit is applied here. TextMesh Pro's field also drops the
            // characters its content type rejects when text is set.
            if (characterLimit > 0 && value.Length > characterLimit)
            {
                value = value.Substring(0, characterLimit);
            }
            if (value == m_Text)
            {
                return;
            }
            m_Text = value;
            caretPosition = Math.Min(caretPosition, value.Length);
            Show();
            if (sendCallback)
            {
                onValueChanged.Invoke(value);
            }
        }

        void Show()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = m_Text.Length == 0;
            }
        }

        public void ActivateInputField()
        {
            if (isFocused || !IsActive() || !IsInteractable())
            {
                return;
            }
            // Focus is taken at once here, and the caret always goes to the end whatever
            // onFocusSelectAll says. TextMesh Pro's field activates on its next update and, with
            // onFocusSelectAll, selects all the text.
            isFocused = true;
            caretPosition = m_Text.Length;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        /// <summary>
        /// shift is ignored here and the selection positions are left as they were, whereas
        /// TextMesh Pro's field extends the selection to the caret when shift is true.
        /// </summary>
        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
        public void MoveTextStart(bool shift) => caretPosition = 0;

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            onDeselect.Invoke(m_Text);
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                ActivateInputField();
            }
        }

        /// <summary>Enter in the field: onSubmit (unless multi-line with new lines), then the field leaves edit mode (onEndEdit).</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (lineType != LineType.MultiLineNewline)
            {
                onSubmit.Invoke(m_Text);
            }
            if (isFocused)
            {
                DeactivateInputField();
            }
            else
            {
                onEndEdit.Invoke(m_Text);
            }
        }

        protected override void OnDisable()
        {
            isFocused = false;
            base.OnDisable();
        }
    }

    public partial class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            string m_Text;
            [SerializeField]
            Sprite m_Image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public OptionData(Sprite image)
            {
                m_Image = image;
            }

            public OptionData(string text, Sprite image)
            {
                m_Text = text;
                m_Image = image;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public Sprite image
            {
                get { return m_Image; }
                set { m_Image = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        List<OptionData> m_Options = new List<OptionData>();
        [SerializeField]
        int m_Value;

        public RectTransform template;
        public TMP_Text captionText;
        public Image captionImage;
        public TMP_Text itemText;
        public Image itemImage;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public bool IsExpanded { get; private set; }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool sendCallback)
        {
            int v = m_Options.Count == 0 ? 0 : Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (v == m_Value)
            {
                return;
            }
            m_Value = v;
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }

        public void RefreshShownValue()
        {
            OptionData d = m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null)
            {
                captionText.text = d != null ? d.text ?? "" : "";
            }
            if (captionImage != null)
            {
                captionImage.sprite = d?.image;
            }
        }

        public void AddOptions(List<OptionData> list)
        {
            m_Options.AddRange(list);
            RefreshShownValue();
        }

        public void AddOptions(List<string> list)
        {
            list.ForEach(s => m_Options.Add(new OptionData(s)));
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> list)
        {
            list.ForEach(s => m_Options.Add(new OptionData(s)));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Only the flag changes here. TextMesh Pro's dropdown builds the item list from template
        /// on Show and destroys that list on Hide.
        /// </summary>
        public void Show() => IsExpanded = true;
        public void Hide() => IsExpanded = false;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                // A click, or OnSubmit, toggles the flag here. In TextMesh Pro's dropdown these
                // call Show, and the open list is closed by picking an item or by clicking outside
                // it.
                IsExpanded = !IsExpanded;
            }
        }

        public virtual void OnSubmit(BaseEventData eventData) => OnPointerClick(null);
    }
}
