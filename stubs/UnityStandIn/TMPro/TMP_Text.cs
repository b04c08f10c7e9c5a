// Stand-in of TextMesh Pro's text components (TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro and their enums.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, TopJustified,
        Left, Center, Right, Justified,
        BottomLeft, Bottom, BottomRight, BottomJustified,
        BaselineLeft, Baseline, BaselineRight,
        MidlineLeft, Midline, MidlineRight,
        CaplineLeft, Capline, CaplineRight,
        Flush, CenterGeoAligned
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6
    }

    public partial class TMP_TextInfo
    {
        public int characterCount;
        public int wordCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    /// <summary>No layout is computed: a character knows its line, a line has no extent.</summary>
    public struct TMP_CharacterInfo
    {
        public int lineNumber;
    }

    public struct TMP_LineInfo
    {
        public float descender;
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// This pattern removes anything between angle brackets, so GetParsedText and
        /// GetPreferredValues drop text that TextMesh Pro would still show, since TextMesh Pro
        /// removes only the tags it recognizes.
        /// </summary>
        static readonly Regex s_tags = new Regex("<[^>]*>");

        [SerializeField]
        protected string m_text = "";
        [NonSerialized]
        TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public Vector4 margin { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public bool richText { get; set; } = true;
        public int maxVisibleCharacters { get; set; } = 99999;

        /// <summary>The text without rich-text tags, as it would show.</summary>
        public string GetParsedText() => richText ? s_tags.Replace(m_text, "") : m_text;

        /// <summary>
        /// This is rebuilt from the parsed text on every read and counts lines only at line breaks.
        /// TextMesh Pro fills textInfo when it generates the mesh and also counts word-wrapped
        /// lines.
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                {
                    m_textInfo = new TMP_TextInfo();
                }
                string s = GetParsedText();
                m_textInfo.characterCount = s.Length;
                m_textInfo.wordCount = s.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
                m_textInfo.lineCount = s.Length == 0 ? 0 : s.Split('\n').Length;
                m_textInfo.characterInfo = new TMP_CharacterInfo[s.Length];
                for (int i = 0, line = 0; i < s.Length; line += s[i] == '\n' ? 1 : 0, i++)
                {
                    m_textInfo.characterInfo[i].lineNumber = line;
                }
                m_textInfo.lineInfo = new TMP_LineInfo[m_textInfo.lineCount];
                return m_textInfo;
            }
        }

        public void SetText(string value) => text = value;

        /// <summary>
        /// Does nothing in this stub, whereas TextMesh Pro regenerates the mesh and textInfo at
        /// once.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        /// <summary>A rough size: half the font size per character, 1.2 font sizes per line.</summary>
        public Vector2 GetPreferredValues() => GetPreferredValues(m_text);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_text, width, height);
        public Vector2 GetPreferredValues(string value) => GetPreferredValues(value, float.PositiveInfinity, float.PositiveInfinity);

        public Vector2 GetPreferredValues(string value, float width, float height)
        {
            string[] lines = (richText ? s_tags.Replace(value ?? "", "") : value ?? "").Split('\n');
            float w = 0f, charW = fontSize * 0.5f;
            int count = 0;
            foreach (string l in lines)
            {
                float lw = l.Length * charW;
                int wraps = enableWordWrapping && width > 0f && !float.IsInfinity(width) ? Math.Max(1, (int)Math.Ceiling(lw / width)) : 1;
                w = Math.Max(w, Math.Min(lw, enableWordWrapping && !float.IsInfinity(width) ? width : lw));
                count += wraps;
            }
            return new Vector2(w, count * fontSize * 1.2f);
        }

        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }

    public partial class TextMeshPro : TMP_Text
    {
    }
}
