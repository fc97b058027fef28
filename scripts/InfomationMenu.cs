/*
 * Fills the version, project name and project path labels each time the object is enabled, and
 * offers three methods that pass a folder path to Process.Start so the operating system opens it.
 */
using System.Diagnostics;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Localization.Components;

public class InfomationMenu : MonoBehaviour
{
    [SerializeField]
    private TMPro.TMP_Text m_versionNumber = null;

    [SerializeField]
    private TMPro.TMP_Text m_projectName = null;

    [SerializeField]
    private TMPro.TMP_Text m_projectLocation = null;

    private void OnEnable()
    {
        // Labels are refreshed on every enable, so a project loaded while the panel was hidden
        // shows at the next opening.
        Script.Pov.IO.ProjectRoot root = GlobalManager.Instance.GetLoadedProject();
        if (m_versionNumber)
        {
            m_versionNumber.text = Application.version;
        }
        if (m_projectName)
        {
            if (root)
            {
                m_projectName.GetComponent<LocalizeStringEvent>().enabled = false;// nécessaire sinon ça re-ecrase le nom du projet par le premier LocalizeString trouver ce qui induit une non correspondance
                m_projectName.text = root.Vyp.Name;
                m_projectLocation.text = root.ProjectPath;
            }
            else
            {
                // With no project loaded the path label is cleared and the name label keeps its
                // localized text; neither label is written when no name label is assigned.
                m_projectLocation.text = "";
            }
        }
    }

    public void OpenLogs()
    {
        Process.Start(Application.persistentDataPath);
    }

    public void OpenWorkingDirectory()
    {
        Process.Start(GlobalManager.Instance.SessionManager.GetCurrentDE().ToString());
    }

    public void OpenScreenshotsDirectory()
    {
        Process.Start(GlobalManager.Instance.SessionManager.GetScreenshotsFolderPath());
    }
}
