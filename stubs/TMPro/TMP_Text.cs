// Stand-in for TMPro.TMP_Text (TextMesh Pro is not here): the base of the TextMesh Pro labels; it
// keeps its text and settings and draws nothing. Its layout is plain: a fixed-width font (each
// character half the font size wide, each line 1.2 times as high), lines broken at '\n' only,
// starting at the top left of the rect.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        internal const float CharacterWidth = 0.5f, LineHeight = 1.2f;

        [SerializeField] protected string m_text = string.Empty;
        public virtual string text { get => m_text; set => m_text = value ?? string.Empty; }
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public void SetText(string sourceText) => text = sourceText;
        // The input box a label may be synchronised with is not part of this stand-in.
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        public void SetText(System.Text.StringBuilder sourceText) => text = sourceText.ToString();

        public float preferredWidth => GetPreferredValues(m_text).x;
        public float preferredHeight => GetPreferredValues(m_text).y;

        /// <summary>Width of the longest line and height of all lines, for the given text.</summary>
        public Vector2 GetPreferredValues(string text)
        {
            string[] lines = (text ?? string.Empty).Split('\n');
            int longest = 0;
            foreach (var line in lines) longest = Mathf.Max(longest, line.Length);
            return new Vector2(longest * fontSize * CharacterWidth, lines.Length * fontSize * LineHeight);
        }

        /// <summary>The layout of the current text, worked out anew on each call.</summary>
        public TMP_TextInfo textInfo => new TMP_TextInfo(this);
    }
}
