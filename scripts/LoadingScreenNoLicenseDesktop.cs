using TMPro;
using UnityEngine;

/// <summary>
/// The screen shown instead of the desktop mode when the licence has no desktop feature: it
/// tells the user to switch to VR.
/// </summary>
public class LoadingScreenNoLicenseDesktop : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_text;

    public void SetText(string text)
    {
        if (!m_text)
        {
            m_text = GetComponentInChildren<TextMeshProUGUI>(true);
        }

        if (m_text)
        {
            m_text.text = text;
        }
    }
}
