using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Valve.VR.InteractionSystem;
using UnityEngine;
using UnityEngine.Events;

namespace Script.Interaction.Tools
{
    /// <summary>
    /// Throwable that keeps a DefaultSelectionnable's attached flag in sync and grabs with a
    /// configurable grab type.
    /// </summary>
    public class VSThrowable : Throwable
    {
        [SerializeField]
        private DefaultSelectionnable m_defaultSelectionnable;

        [SerializeField]
        private GrabTypes m_attachGrabType = GrabTypes.Grip;
        
        public UnityAction OnHandHoverInteractionEnd;

        protected override void OnAttachedToHand(Hand hand)
        {
            base.OnAttachedToHand(hand);
            if(m_defaultSelectionnable) {
                // Read after the base call so it mirrors the state the base just set.
                m_defaultSelectionnable.attached = attached;
            }
        }

        protected override void OnDetachedFromHand(Hand hand)
        {
            base.OnDetachedFromHand(hand);
            if(m_defaultSelectionnable) {
                m_defaultSelectionnable.attached = attached;
            }

        }

        protected override void OnHandHoverBegin(Hand hand)
        {
            if (!enabled)
                return;
            
            bool showHint = false;
            
        
            // "Catch" the throwable by holding down the interaction button instead of pressing it.
            // Only do this if the throwable is moving faster than the prescribed threshold speed,
            // and if it isn't attached to another hand
            if (!attached && catchingSpeedThreshold != -1)
            {
                // The threshold scales with the tracking origin, so a larger player scale needs a
                // higher speed to catch.
                float catchingThreshold = catchingSpeedThreshold * SteamVR_Utils.GetLossyScale(Player.instance.trackingOriginTransform);

                GrabTypes bestGrabType = hand.GetBestGrabbingType(m_attachGrabType, false);
                if (bestGrabType == m_attachGrabType)
                {
                    if (m_rigidbody.velocity.magnitude >= catchingThreshold)
                    {
                        hand.AttachObject(gameObject, bestGrabType, attachmentFlags);

                        // Small hack (incoming): We set a "fake" flag to not show the grab hint none if we catch it,
                        // because there's the notion of "catching" something thrown / in the air, so there's not really a
                        // reason to show a grab hint at all. We sort of force it to not show semantically with an internal flag.
                        showHint = false;
                    }
                }
            }

            // showHint is never set to true here, so no grab hint is ever shown on hover.
            if (showHint)
                hand.ShowGrabHint();
        }
        
        protected override void HandHoverUpdate(Hand hand)
        {
            if (!enabled)
                return;
            
            GrabTypes startingGrabType = hand.GetGrabStarting(m_attachGrabType);

            if (startingGrabType == m_attachGrabType)
            {
                hand.AttachObject(gameObject, startingGrabType, attachmentFlags, attachmentOffset);
                hand.HideGrabHint();
            }
        
        }

        protected override void HandAttachedUpdate(Hand hand)
        {
            if (!enabled)
                return;
            
            // Without attach-on-click the base throw handling applies; otherwise the object stays
            // held until a grip press or a fast swing.
            if (!GlobalManager.Instance.UserManager.IsUsingAttachOnClick) {
                base.HandAttachedUpdate(hand);
                return;
            }

            if (onHeldUpdate != null)
                onHeldUpdate.Invoke(hand);

            var b= hand.GetGrabStarting(GrabTypes.Grip);
            GetReleaseVelocities(hand, out var movementPart, out var angularPart);

            var calculated_fixed_velocity =(angularPart.magnitude + movementPart.magnitude);
            Debug.Log("Speed of : " + calculated_fixed_velocity);
                
            // Releases when linear plus angular release speed reaches 30, or when a new grip press
            // begins.
            if (calculated_fixed_velocity >= 30f || b == GrabTypes.Grip)
            {
                hand.DetachObject(gameObject, restoreOriginalParent);
            }
            
        }


        protected override void OnHandHoverEnd(Hand hand)
        {
            if (!enabled)
                return;
            base.OnHandHoverEnd(hand);
            // Fired only while the component is enabled, after the base hover-end handling.
            OnHandHoverInteractionEnd?.Invoke();
        }

        public void SetGrabType(GrabTypes targetedGrabType)
        {
            m_attachGrabType = targetedGrabType;
        }
    }
}
