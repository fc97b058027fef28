/*
 * Turns a grab on this collider into three inspector events. Begin fires when a hand hovering here
 * starts the configured grab type, update fires each frame while that grab is held, and end fires
 * on release, after which the hand is cleared.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;

namespace Script.Interaction.SelectionSystem
{
    [RequireComponent(typeof(DefaultSelectionnable))]
    [RequireComponent(typeof(Collider))]
    public class ResizableVrAnchor : MonoBehaviour
    {
        #region Fields

        [SerializeField] private Valve.VR.InteractionSystem.GrabTypes m_attachGrabType = GrabTypes.Grip;
        [SerializeField] private Button.ButtonClickedEvent m_onBeginAttachedEvent;
        [SerializeField] private Button.ButtonClickedEvent m_onEndAttachedEvent;
        [SerializeField] private Button.ButtonClickedEvent m_onUpdateAttachedEvent;
        private Hand m_attachedHand;

        #endregion
        
        /// <summary>
        /// Null when no hand holds the anchor.
        /// </summary>
        public Hand AttachedHand => m_attachedHand;        

        private void Update()
        {
            if (!m_attachedHand) return;
            
            // The end event fires on the release frame; if the grab stops being held without that
            // frame being seen, the hand stays set but no update fires.
            if (m_attachedHand.GetGrabEnding(m_attachGrabType) == m_attachGrabType)
            {
                m_onEndAttachedEvent?.Invoke();
                m_attachedHand = null;
            }
            else if (m_attachedHand.GetBestGrabbingType(m_attachGrabType) == m_attachGrabType)
            {
                m_onUpdateAttachedEvent?.Invoke();
            }
        }

        public void HandHoverUpdate(Hand hand)
        {
            if (hand.GetGrabStarting(m_attachGrabType) == m_attachGrabType)
            {
                m_attachedHand = hand;
                m_onBeginAttachedEvent?.Invoke();
            }
        }
    }
}
