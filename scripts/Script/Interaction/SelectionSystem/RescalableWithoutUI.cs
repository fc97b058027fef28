/*
 * Resizes m_resizeTarget with two hands and no UI. It uses the same first-and-second hand
 * bookkeeping as RescalableWithUI, with Update calling ResizeV2 while both hands hold the object
 * and StopResizing otherwise. ChangeResizeTarget swaps the object being resized.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Interaction.SelectionSystem
{
    public class RescalableWithoutUI : Rescalable
    {
        private Hand m_firstHand;
        private Hand m_secondHand;
        private bool m_isResizing;
        private float m_initialDistanceForResizing;

        /// <summary>
        /// Call the resizeable feature when an object is attached to the hand
        /// </summary>
        public override void OnAttachedToHand(Hand hand)
        {
            base.OnAttachedToHand(hand);

            var otherHand = hand.otherHand;
            if (!otherHand) return;

            var attachedObject = otherHand.currentAttachedObject;

            // If the first hand released earlier, the remaining hand is promoted to first; if the
            // other hand already holds this object, it becomes first; otherwise the new hand is
            // first.
            if (!m_firstHand)
            {
                if (m_secondHand)
                {
                    m_firstHand = m_secondHand;
                    m_secondHand = hand;
                }
                else
                {
                    if (attachedObject == gameObject)
                    {
                        m_firstHand = otherHand;
                        m_secondHand = hand;
                    }
                    else
                    {
                        m_firstHand = hand;
                    }
                }
            }
            else if (!m_secondHand)
            {
                m_secondHand = hand;
            }

            if (m_firstHand && m_secondHand)
            {
                otherHand = m_firstHand.otherHand as VS.Interaction.VSHand;
                if (!otherHand) return;
                // Baseline distance and starting scale are captured only when resizing begins, so
                // a target swapped by ChangeResizeTarget mid-resize keeps the previous target's
                // starting scale until the next two-hand grab.
                if (!m_isResizing)
                {
                    m_initialDistanceForResizing = Vector3.Distance(otherHand.transform.position, m_firstHand.transform.position);
                    m_startingScale = m_resizeTarget.transform.localScale;
                }
                m_isResizing = true;
            }
        }


        public override void OnDetachedFromHand(Hand hand)
        {
            base.OnDetachedFromHand(hand);

            if (hand == m_firstHand)
            {
                m_firstHand = null;
            }
            else if (hand == m_secondHand)
            {
                m_secondHand = null;
            }
            else
            {
                // Untracked hands are ignored; releasing a tracked hand ends resizing.
                return;
            }

            m_isResizing = false;
        }


        private void Update()
        {
            // With a hand missing, StopResizing runs every frame.
            if (!m_firstHand || !m_secondHand)
            {
                StopResizing();
                return;
            }
            // Resizing only runs when the second hand is a VSHand.
            if (!(m_secondHand as VS.Interaction.VSHand)) 
                return;
            if (m_isResizing)
            {
                ResizeV2(m_firstHand,m_initialDistanceForResizing);
            }
            else
            {
                StopResizing();
            }
        }

        private void OnDestroy()
        {
            StopResizing();
        }

        public void ChangeResizeTarget(GameObject newResizeTarget)
        {
            m_resizeTarget = newResizeTarget;
        }
    }
}
