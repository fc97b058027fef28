// Stand-in for Valve.VR.InteractionSystem.Throwable (SteamVR's Interaction System, for a VR device that is
// not here): an object a hand picks up when a grab starts over it and releases when the grab ends, giving its
// rigidbody the release velocity (from its VelocityEstimator, else the hand's).
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    [RequireComponent(typeof(Interactable))]
    [RequireComponent(typeof(Rigidbody))]
    public class Throwable : MonoBehaviour
    {
        public Hand.AttachmentFlags attachmentFlags = Hand.AttachmentFlags.ParentToHand | Hand.AttachmentFlags.DetachFromOtherHand | Hand.AttachmentFlags.TurnOnKinematic;
        public Transform attachmentOffset;
        /// <summary>
        /// Never read in this stub. In SteamVR, when it is not -1, a hovering hand that is holding
        /// a grab catches the object without a new grab start once the object's speed reaches this
        /// threshold.
        /// </summary>
        public float catchingSpeedThreshold = -1;
        public float scaleReleaseVelocity = 1.1f;
        public bool restoreOriginalParent;

        public HandEvent onPickUp;
        public HandEvent onDetachFromHand;
        public HandEvent onHeldUpdate;

        protected VelocityEstimator velocityEstimator;
        public bool attached;
        protected float attachTime;
        protected Vector3 attachPosition;
        protected Quaternion attachRotation;
        protected Transform attachEaseInTransform;
        protected RigidbodyInterpolation hadInterpolation = RigidbodyInterpolation.None;
        protected Rigidbody m_rigidbody;
        [HideInInspector] public Interactable interactable;

        protected virtual void Awake()
        {
            velocityEstimator = GetComponent<VelocityEstimator>();
            interactable = GetComponent<Interactable>();
            m_rigidbody = GetComponent<Rigidbody>();
            if (attachmentOffset != null && interactable != null) interactable.handFollowTransform = attachmentOffset;
        }

        protected virtual void OnHandHoverBegin(Hand hand)
        {
            if (!attached) hand.ShowGrabHint();
        }

        protected virtual void OnHandHoverEnd(Hand hand)
        {
            hand.HideGrabHint();
        }

        protected virtual void HandHoverUpdate(Hand hand)
        {
            GrabTypes startingGrabType = hand.GetGrabStarting();
            if (startingGrabType == GrabTypes.None) return;
            hand.AttachObject(gameObject, startingGrabType, attachmentFlags, attachmentOffset);
            hand.HideGrabHint();
        }

        protected virtual void OnAttachedToHand(Hand hand)
        {
            if (m_rigidbody != null) hadInterpolation = m_rigidbody.interpolation;
            attached = true;
            onPickUp?.Invoke(hand);
            hand.HoverLock(null);
            if (m_rigidbody != null) m_rigidbody.interpolation = RigidbodyInterpolation.None;
            if (velocityEstimator != null) velocityEstimator.BeginEstimatingVelocity();
            attachTime = Time.time;
            attachPosition = transform.position;
            attachRotation = transform.rotation;
        }

        protected virtual void OnDetachedFromHand(Hand hand)
        {
            attached = false;
            onDetachFromHand?.Invoke(hand);
            hand.HoverUnlock(null);
            if (m_rigidbody == null) return;
            m_rigidbody.interpolation = hadInterpolation;
            GetReleaseVelocities(hand, out Vector3 velocity, out Vector3 angularVelocity);
            m_rigidbody.velocity = velocity;
            m_rigidbody.angularVelocity = angularVelocity;
        }

        /// <summary>The estimated velocities at release, scaled by scaleReleaseVelocity.</summary>
        public virtual void GetReleaseVelocities(Hand hand, out Vector3 velocity, out Vector3 angularVelocity)
        {
            // There is no releaseVelocityStyle here, so the estimator is used whenever it is
            // present. The SteamVR class picks the velocity source, and whether to change the
            // velocity at all, by that setting.
            if (velocityEstimator != null)
            {
                velocityEstimator.FinishEstimatingVelocity();
                velocity = velocityEstimator.GetVelocityEstimate();
                angularVelocity = velocityEstimator.GetAngularVelocityEstimate();
            }
            else
            {
                hand.GetEstimatedPeakVelocities(out velocity, out angularVelocity);
            }
            velocity *= scaleReleaseVelocity;
        }

        protected virtual void HandAttachedUpdate(Hand hand)
        {
            if (hand.IsGrabEnding(gameObject))
            {
                hand.DetachObject(gameObject, restoreOriginalParent);
                return;
            }
            onHeldUpdate?.Invoke(hand);
        }
    }
}
