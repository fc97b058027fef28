/*
 * Shows the displayed plan's GameObject name on whichever of two text components are assigned. It
 * subscribes to the anchor plan's change event in Start and unsubscribes in OnDestroy.
 */
using Script.IHM.Plan;
using TMPro;
using UnityEngine;

public class PlanNameUpdater : MonoBehaviour
{
    [SerializeField] private AnchorPlan m_anchorPlan;
    [SerializeField] private TextMeshProUGUI m_tmpUGUI;
    [SerializeField] private TextMeshPro m_tmp;

    // Start is called before the first frame update
    void Start()
    {
        if (!m_anchorPlan)
        {
            // Falls back to an AnchorPlan found in the scene when the field was left empty in the
            // inspector.
            m_anchorPlan = FindObjectOfType<AnchorPlan>();
        }
        m_anchorPlan.EventChangePlan += ChangeDisplayedPlanName;
        // Initialization covers a plan that was already displayed before subscribing, because a
        // change raised before then was not received.
        Initialization();
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    private void Initialization()
    {
        var displayedPlan = m_anchorPlan.DisplayedPlan;
        if (displayedPlan)
        {
            ChangeDisplayedPlanName(displayedPlan);
        }
    }

    private void ChangeDisplayedPlanName(GameObject displayedPlan)
    {
        // Either text target may be unassigned, so each one is updated independently.
        if (m_tmp)
        {
            m_tmp.text = displayedPlan.name;
        }
        if (m_tmpUGUI)
        {
            m_tmpUGUI.text = displayedPlan.name;
        }
    }
    
    
    private void OnDestroy()
    {
        if (!m_anchorPlan) return;
        m_anchorPlan.EventChangePlan -= ChangeDisplayedPlanName;
    }
}
