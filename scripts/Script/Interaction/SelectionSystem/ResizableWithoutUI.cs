using Valve.VR.InteractionSystem;
using TMPro;
using Nova;
using UnityEngine;
using VS.Interaction;

namespace Script.Interaction.SelectionSystem
{
    /// <summary>
    /// Two-hand scaling with no on-screen feedback. It does the same hand bookkeeping as
    /// ResizableWithUI but draws no label and no line.
    /// </summary>
    public class ResizableWithoutUI : Resizable
    {
        private Hand m_firstHand;
        private Hand m_secondHand;

        private bool m_isResizing;
        private float m_initialDistanceForResizing;

        public override void OnAttachedToHand(Hand hand)
        {
            base.OnAttachedToHand(hand);
            
            Hand otherHand = hand.otherHand;
            //Checker si lobjet qui est attache a la main est cet objet
            if (!otherHand)
                return;
            
            GameObject currentAttachedObject = otherHand.currentAttachedObject;
            
            //Assigner les mains en fonction de si tu fe cote left et right ou juste:
            // m_firstHand si cet objet est attache a aucune main
            // m_secondHand si cet objet est attache a une main
            if (!m_firstHand)
            { 
                // The first hand let go while the second still holds, so the remaining hand
                // becomes first and the new hand becomes second.
                if (m_secondHand) //Switch si second hand est utilisee
                {
                    m_firstHand = m_secondHand;
                    m_secondHand = hand;
                }
                else if (currentAttachedObject == gameObject)
                {
                    m_firstHand = otherHand;
                    m_secondHand = hand;
                }
                else
                    m_firstHand = hand;
            }
            else if (!m_secondHand) //si non null -> on assigne la seconde main a l'objet
            {
                m_secondHand = hand;
            }
            
            if (m_firstHand && m_secondHand) // on check si les deux mains attachees a l'objet
            {
                // The reference distance is measured from the first hand to its paired hand, not
                // to the hand just attached.
                otherHand = m_firstHand.otherHand as VSHand;
                if (!otherHand) return;
                // Calcul de la distance initiale entre la first hand et l'autre main
                // Et le scale initial
                if (!m_isResizing)
                {
                    m_initialDistanceForResizing = Vector3.Distance(otherHand.transform.position,
                        m_firstHand.transform.position);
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
            else //Passer OnDetach est cet objet est pas concerne
                return;
            
            // Losing either hand ends the gesture. Re-grabbing starts a new one from the current
            // scale.
            m_isResizing = false;
        }

        void Update()
        {
            //Stop si plus de main attache a l'objet
            if (!m_firstHand || !m_secondHand)
            {
                StopResizing();
                return;
            }

            //Return si on n'est pas en scaling
            VSHand otherHand = m_secondHand as VSHand;
            // Only a VSHand can drive resizing.
            if (!otherHand)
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
