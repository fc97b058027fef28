/*
 * Lists every learning from the LearningManager as an entry under the content panel and, on
 * selection, passes the chosen learning to the focus menu. Each entry receives its index into
 * AllLearnings and this menu through a ParameterGroup message. SelectLearning resolves the
 * learning by that same index.
 */
using Script.Learning.Data;
using Script.General.Managers;
using Script.Util;
using UnityEngine;

public class LearningMenu : MonoBehaviour
{
    [SerializeField] private GameObject m_learningPrefab;
    [SerializeField] private Transform m_contentPanel;
    [SerializeField] private LearningFocusMenu m_focusMenu;

    LearningManager m_learningManager;
    private bool m_isInitialized;

    void OnEnable()
    {
        m_learningManager = GlobalManager.Instance.LearningManager;
        // Returning here leaves m_isInitialized false, so the list is built on a later enable once
        // the manager is ready.
        if (!m_learningManager.Initialized)
        {
            DebugUtil.Log(LogType.Log, "[LearningMenu] No learning manager initialized");
            return;
        }

        // The list is built only once and later enables reuse the existing entries; learnings
        // created afterwards are added by CreateNewLearningViaUI.
        if (!m_isInitialized)
        {
            int i = 0;                      
            foreach (var learning in m_learningManager.AllLearnings)                                          
            {                                                                                                           
                var go = CreateLearningUI(learning.Name, i);
                go.name = learning.Name;
                go.SendMessage("SetName", learning.Name);
                ++i;                                                                                                    
            }                                                                                                           
            m_isInitialized = true;                                                                                     
        }
        
    }

    public void SelectLearning(int index)
    {
        var learning = m_learningManager.AllLearnings[index];

        gameObject.SetActive(false);
        m_focusMenu.gameObject.SetActive(true);

        m_focusMenu.FocusOn(learning);
    }

    public GameObject CreateNewLearning()
    {
        return Instantiate(m_learningPrefab, m_contentPanel);
    }

    public void CreateNewLearningViaUI()
    {
        var newLearning = m_learningManager.CreateNewLearning();

        var go = CreateNewLearning();
        go.name = newLearning.Name;
        go.SendMessage("SetName", newLearning.Name);
        // The index used is Count - 1, the last position in AllLearnings: with three learnings,
        // the new entry gets index 2.
        go.SendMessage("ParameterGroup", (m_learningManager.AllLearnings.Count - 1, this));
    }

    public GameObject CreateLearningUI(string myName, int index)
    {
        GameObject toReturn = CreateNewLearning();

        // RequireReceiver makes Unity log an error if nothing on the prefab handles
        // ParameterGroup.
        toReturn.SendMessage("ParameterGroup", (index, this), SendMessageOptions.RequireReceiver);

        return toReturn;
    }
    
}
