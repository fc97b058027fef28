// Stand-in for UnityEngine.UI.Text (the Unity UI package is not here): a text label; it keeps its
// text and font settings and draws nothing.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
        [SerializeField] private int m_FontSize = 14;
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }

        /// <summary>Plain fixed-width layout: lines broken at '\n', each 1.2 times the font size high.</summary>
        public float preferredHeight => m_Text.Split('\n').Length * fontSize * 1.2f;
    }
}
