/*
 * Lets a VR-held handle display a floor's plan. When the object is released from a hand and its
 * LinearMapping value exceeds m_displayThreshold, PlanDisplayedAction runs Display, which passes
 * the PlanDisplayHandler's floor to AnchorPlan.ChangePlanFully. Start resolves the managers and
 * the AnchorPlan, and DisplayFloor repeats that lookup if it runs before Start.
 */
using Script.General.Managers;
using Script.Pov;
using Script.Pov.IO;
using Script.Util;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;

namespace Script.IHM.Plan
{
    public class DisplayPlanOnFullScreenBehaviour : MonoBehaviour
    {
        [SerializeField]
        private LinearMapping m_linearMapping;
        [SerializeField]
        private float m_displayThreshold = 0.4f;

        [SerializeField]
        protected PlanDisplayHandler m_plan;
        protected RoomManager m_roomManager;
        protected Script.Pov.TourManager m_tourManager;
        protected AnchorPlan m_anchorPlan;
        protected Interactable interactable;
        protected Hand.AttachmentFlags attachmentFlags = Hand.AttachmentFlags.DetachFromOtherHand;
        
        protected bool m_isInitialized;

        protected UnityAction PlanDisplayedAction;
        protected UnityAction OnAfterDisplay;
        
        protected virtual void Start()
        {
            Initialize();
            PlanDisplayedAction += Display;
        }

        private void Initialize()
        {
            var globalManager = GlobalManager.Instance;

            m_roomManager = globalManager.RoomManager;
            m_tourManager = globalManager.TourManager;
            // Passing true also finds an AnchorPlan that sits on an inactive object.
            m_anchorPlan = FindObjectOfType<AnchorPlan>(true);
            interactable = GetComponent<Interactable>();

            
            m_isInitialized = true;
        }

        /// <summary>
        /// Called by the SteamVR interaction system when a hand lets go; does nothing while the
        /// component is disabled or lacks a mapping or plan handler. With the default threshold
        /// 0.4, a mapping value of 0.5 displays the floor and 0.4 does not.
        /// </summary>
        protected virtual  void OnDetachedFromHand(Hand hand)
        {
            if (!enabled)
            {
                return;
            }

            if (m_linearMapping && m_plan)
            {
                if (m_linearMapping.value > m_displayThreshold)
                {
                    PlanDisplayedAction?.Invoke();
                }
            }
        }
        
        public void Display()
        {
            DisplayFloor(m_plan?.Floor);
        }
        
        /// <summary>
        /// A null floor, including one from a missing m_plan, is logged and ignored; otherwise
        /// ChangePlanFully runs with replaceCurrentFloor false, which also broadcasts the change
        /// when AnchorPlan's mode check allows it.
        /// </summary>
        protected virtual void DisplayFloor(ProjectFloor floor)
        {
            if (floor == null)
            {
                DebugUtil.Log(LogType.Error, $"[DisplayPlanFullScreen] Error on floor display : floor is null!");
                return;
            }

            if (!m_isInitialized)
            {
                Initialize();
            }
            
            //Change the plan
            if (m_anchorPlan)
            {
                m_anchorPlan.ChangePlanFully(floor, false);
            }
        }

        protected virtual void HandAttachedUpdate(Hand hand)
        {
            
        }

        /// <summary>
        /// Removes the Display handler added in Start.
        /// </summary>
        protected virtual void OnDestroy()
        {
            PlanDisplayedAction -= Display;
        }
    }
}
