/*
 * Represents one video path as a labelled row. SetPath stores the path and shows a label shortened
 * by the same 70-character rule as the PDF rows. LoadNewVideo gives the path to the owning
 * VideoPlayerBehaviour and calls its DisplayVideos, so SetBehaviour must be called first.
 */
using TMPro;
using UnityEngine;

public class NameGroupVideo : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_label;

    private string m_path;
    private VideoPlayerBehaviour m_videoPlayerBehaviour;
    
    private int m_index;
    public void SetBehaviour(VideoPlayerBehaviour behaviour)
    {
        m_videoPlayerBehaviour = behaviour;
    }

    public void SetPath(string path)
    {
        m_path = path;
        SetEllipsis();
    }

    public string GetPath()
    {
        return m_path;
    }
        
    private void SetEllipsis()
    {
        string nameEllipsis = m_path;

        // Shorter paths are shown unchanged.
        if (m_path.Length > 70)
        {
            string tmp = "";
            int firstIndex = m_path.IndexOf('\\');
            int lastIndex = m_path.LastIndexOf('\\');
            string before = m_path.Substring(0, firstIndex + 1);
            // LastIndexOf returns -1 when there is no backslash, so Max clamps it to 0 and after
            // becomes the whole path.
            string after = m_path.Substring(System.Math.Max(lastIndex, 0));
            int charLeft = before.Length + after.Length;
            // When the two ends already reach 70 characters, nothing from the middle is kept, only
            // "...".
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

    public void LoadNewVideo()
    {
        m_videoPlayerBehaviour.SetUrlVideo(m_path);
        m_videoPlayerBehaviour.DisplayVideos();
    }
        
}
