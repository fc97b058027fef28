/*
 * Extends the SteamVR HoverButton so it can be pressed with a grab action or by a ray, not only by
 * a physical push. In VR with physics push on, the base hover and LateUpdate logic run unchanged.
 * Otherwise, and always outside VR, HandleHandClick turns grab start, end and hold into
 * InvokeEvents calls. The raycast handlers switch the DefaultSelectionnable highlight on and off
 * and send the ray's hand through the same click path.
 */
using Script.Interaction.SelectionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Interaction
{
    public class VsHoverButton : HoverButton
    {
        [SerializeField] private GrabTypes m_actionGrabType = GrabTypes.Pinch;
        [SerializeField]
        private bool m_isUsingPhysicPush = true;

        private DefaultSelectionnable m_defaultSelectionnable;

        protected override void Start()
        {
            base.Start();
            m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();
        }

        protected override void HandHoverUpdate(Hand hand)
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                if (m_isUsingPhysicPush)
                {
                    base.HandHoverUpdate(hand);
                    // The return keeps the grab path from also firing when the physical push is
                    // used.
                    return;
                }

                HandleHandClick(hand);
            }
            else
            {
                HandleHandClick(hand);
            }
        }

        protected override void LateUpdate()
        {
            // Outside VR the base LateUpdate is skipped entirely.
            if (VSPlayer.Instance.IsVRMode())
            {
                base.LateUpdate();
            }
        }

        private void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
        {
            m_defaultSelectionnable.ForceHighlightOn();
        }
        
        private void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
        {
            HandleHandClick(rayStr.hand);
        }

        private void OnRaycastHoverEnd()
        {
            m_defaultSelectionnable.ForceHighlightOff();
        }

        private void HandleHandClick(Hand hand)
        {
            // The else-if chain makes at most one InvokeEvents call per frame, and grab start and
            // end take priority over the held state.
            if (hand.GetGrabStarting(m_actionGrabType) == m_actionGrabType)
            {
                InvokeEvents(false);
            }
            else if (hand.GetGrabEnding(m_actionGrabType) == m_actionGrabType)
            {
                InvokeEvents(true, false);
            }
            else if (hand.GetBestGrabbingType(m_actionGrabType) == m_actionGrabType)
            {
                InvokeEvents(true);
            }
        }
    }
}
