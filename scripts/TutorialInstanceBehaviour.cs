/*
 * Forwards tutorial requests to the HomeTutorialManager on its parent: restart, reload
 * interactivities, quit, and a no-scenario warning. Start caches the manager. Restart, reload and
 * quit look it up again if it is still null, for example when they are called before Start, and
 * they log an error and return when no manager exists. StartTutorial only raises
 * internalActionOnStart.
 */
using UnityEngine;
using UnityEngine.Events;

public class TutorialInstanceBehaviour : MonoBehaviour
{
    
    HomeTutorialManager m_manager = null;

    [SerializeField]
    public UnityEvent internalActionOnStart;

    // Start is called before the first frame update
    void Start()
    {
        m_manager = transform.parent.GetComponent<HomeTutorialManager>();
    }

    public void RestartTutorial()
    {
        if (!m_manager)
        {
            m_manager = transform.parent.GetComponent<HomeTutorialManager>();
        }

        if (!m_manager)
        {
            Debug.LogError("TutorialInstanceBehaviour: RestartTutorial(): no 'HomeTutorialManager' component in parent");
            return;
        }

        m_manager.RestartHomeTutorial();
    }

    public void ReloadTutorialInteractivities()
    {
        if (!m_manager)
        {
            m_manager = transform.parent.GetComponent<HomeTutorialManager>();
        }

        if (!m_manager)
        {
            Debug.LogError("TutorialInstanceBehaviour: ReloadTutorialInteractivities(): no 'HomeTutorialManager' component in parent");
            return;
        }

        m_manager.ReloadHomeInteractivities();
    }


    public void QuitTutorial()
    {
        if (!m_manager)
        {
            m_manager = transform.parent.GetComponent<HomeTutorialManager>();
        }

        if (!m_manager)
        {
            Debug.LogError("TutorialInstanceBehaviour: QuitTutorial(): no 'HomeTutorialManager' component in parent");
            return;
        }
        
        m_manager.QuitHomeTutorial();
    }

    public void StartTutorial()
    {
        internalActionOnStart.Invoke();
    }

    /// <summary>
    /// Unlike the other forwards, this one neither retries the lookup nor logs an error, so without
    /// a cached manager it does nothing.
    /// </summary>
    public void NoScenarioWarningNotificationOnExitingCheckpoint()
    {
        if (m_manager)
            m_manager.CreateNoScenarioWarningNotificationOnExitingCheckpoint();
    }

}
