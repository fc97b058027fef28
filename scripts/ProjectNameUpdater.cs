/*
 * Writes the project's name to a text component at Start and again whenever a project root is
 * created, unsubscribing on destroy.
 */
using Script.General.Managers;
using Script.Pov.IO;
using TMPro;
using UnityEngine;

public class ProjectNameUpdater : MonoBehaviour
{
    [SerializeField] private TextMeshPro m_tmp;
    
    
    // Start is called before the first frame update
    void Start()
    {
        ProjectRoot.OnProjectRootCreated += InitializeNameProject;
        InitializeNameProject();
    }

    private void OnDestroy()
    {
        ProjectRoot.OnProjectRootCreated -= InitializeNameProject;
    }

    private void InitializeNameProject()
    {
        string projectName = "No Project Detected";
        // The null-conditional guards a missing reader; with no reader or no Vyp, a placeholder
        // text is shown instead.
        if (GlobalManager.Instance.ProjectReader?.Vyp != null)
        {
            projectName = GlobalManager.Instance.ProjectReader?.Vyp.Name;
        }
        else
        {
            projectName = "No Vyp file in project";
        }

        m_tmp.text = projectName;
        
    }
}
