/*
 * Represents one PDF path as a labelled row in a list. SetPath stores the full path and shows a
 * shortened label. LoadNewDocument passes that path to the owning TabletPDFBehaviour and switches
 * it to the viewer panel, so SetBehaviour must be called first.
 */
using TMPro;
using UnityEngine;

public class NameGroupPdf : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI m_label;

    private int m_index;
    private string m_path;
    private TabletPDFBehaviour m_tabletPdfBehaviour;

    public void SetBehaviour(TabletPDFBehaviour m_behaviour)
    {
        m_tabletPdfBehaviour = m_behaviour;
    }

    public void SetPath(string path)
    {
        m_path = path;
        SetEllipsis();
    }

    private void SetEllipsis()
    {
        string nameEllipsis = m_path;

        // Long paths keep the text up to the first backslash and from the last backslash on, fill
        // the middle to 70 characters, then add "...". Example: length 100 with backslashes at 2
        // and 80 gives 3 + 47 + "..." + 20 = 73 characters.
        if (m_path.Length > 70)
        {
            string tmp = "";
            int firstIndex = m_path.IndexOf('\\');
            int lastIndex = m_path.LastIndexOf('\\');
            string before = m_path.Substring(0, firstIndex + 1);
            string after = m_path.Substring(System.Math.Max(lastIndex, 0));
            int charLeft = before.Length + after.Length;
            // With no backslash, before is empty and after is the whole path, so tmp stays empty
            // and the label is "..." plus the full path.
            if (70 - charLeft > 0)
                tmp = m_path.Substring(before.Length, 70 - charLeft);
            nameEllipsis = before + tmp + "..." + after;
        }
        
        SetName(nameEllipsis);
    }
    
    public void SetName(string vName)
    {
        m_label.SetText(vName);
    }

    public void LoadNewDocument()
    {
        m_tabletPdfBehaviour.LoadDocumentFromPath(m_path);
        m_tabletPdfBehaviour.SwitchToView();
    }
        
}
