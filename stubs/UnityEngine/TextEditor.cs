// Stand-in for UnityEngine.TextEditor (the Unity engine is not here): the GUI text editor, used to copy text to the clipboard.
namespace UnityEngine
{
    public class TextEditor
    {
        private int m_selectStart, m_selectEnd;

        public string text { get; set; } = "";

        public void SelectAll() { m_selectStart = 0; m_selectEnd = text.Length; }

        public void Copy()
        {
            int start = Mathf.Clamp(Mathf.Min(m_selectStart, m_selectEnd), 0, text.Length);
            int end = Mathf.Clamp(Mathf.Max(m_selectStart, m_selectEnd), 0, text.Length);
            if (end > start) GUIUtility.systemCopyBuffer = text.Substring(start, end - start);
        }
    }
}
