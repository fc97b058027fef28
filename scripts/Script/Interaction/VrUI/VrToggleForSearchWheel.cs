/*
 * A VrToggle that also tells the scene's VSBrowsingWheelManager, found once in Awake, to switch to
 * m_TreeType on a raycast click or a call to SwitchToAnotherBrowsingTree. Its hover update does no
 * VR-mode check of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Script.Interaction.SelectionSystem.Raycast;

namespace Script.Interaction.VrUI
{
    public class VrToggleForSearchWheel : VrToggle
    {

        public VSBrowsingWheelManager.WheelTreeType m_TreeType;

        private VSBrowsingWheelManager m_browsingWheelManager;

        protected override void Awake()
        {
            base.Awake();
            m_browsingWheelManager = FindObjectOfType<VSBrowsingWheelManager>();
        }

        protected override void OnRaycastHoverClick()
        {
            base.OnRaycastHoverClick();
            if (m_browsingWheelManager)
            {
                m_browsingWheelManager.SwitchToAnotherBrowsingTree(m_TreeType);
            }
        }

        protected override void HandHoverUpdate(Hand hand)
        {
            GrabTypes startingGrabType = hand.GetGrabStarting(m_desiredGrabType);
            // Flips only while no hand holds the interactable, on the configured grab start or a
            // left mouse release; this path does not switch trees.
            if (interactable.attachedToHand == null)
            {
                if (startingGrabType == m_desiredGrabType || InputManager.Instance.GetMouseButtonUp(0))
                {
                    m_Toggle.isOn = !m_Toggle.isOn;
                }
            }
        }

        public void SwitchToAnotherBrowsingTree()
        {
            if (m_browsingWheelManager)
            {
                m_browsingWheelManager.SwitchToAnotherBrowsingTree(m_TreeType);
            }
        }
    }
}
