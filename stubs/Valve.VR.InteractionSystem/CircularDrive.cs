// Stand-in for Valve.VR.InteractionSystem.CircularDrive (SteamVR's Interaction System, with the angular
// threshold of the patched copy): a knob a hand grabs and turns about one local axis. The turn of the hand
// around the axis, projected on the knob's plane, changes outAngle (clamped to [minAngle, maxAngle] when
// limited); the knob rotates by it and linearMapping.value gives its place in the range.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    [RequireComponent(typeof(Interactable))]
    public class CircularDrive : MonoBehaviour
    {
        public enum Axis_t
        {
            XAxis,
            YAxis,
            ZAxis,
        }

        public Axis_t axisOfRotation = Axis_t.XAxis;
        public Collider childCollider;
        public LinearMapping linearMapping;
        public bool hoverLock;
        public bool limited;
        public float minAngle = -45.0f;
        public float maxAngle = 45.0f;
        public float minMaxAngularThreshold = 1.0f;
        public bool forceStart;
        public float startAngle;
        public bool rotateGameObject = true;
        public TextMesh debugText;
        public float outAngle;

        protected Hand.AttachmentFlags attachmentFlags = Hand.AttachmentFlags.DetachFromOtherHand;
        protected Quaternion start = Quaternion.identity;
        protected Vector3 worldPlaneNormal = new Vector3(1.0f, 0.0f, 0.0f);
        protected Vector3 localPlaneNormal = new Vector3(1.0f, 0.0f, 0.0f);
        protected Vector3 lastHandProjected;
        protected bool driving;
        protected Interactable interactable;

        protected virtual void Awake()
        {
            interactable = GetComponent<Interactable>();
        }

        protected virtual void OnHandHoverBegin(Hand hand) => hand.ShowGrabHint();

        protected virtual void OnHandHoverEnd(Hand hand)
        {
            hand.HideGrabHint();
            if (driving && hand)
            {
                driving = false;
            }
        }

        /// <summary>A grab starting over the knob takes it: the hand is attached and drives the angle.</summary>
        protected virtual void HandHoverUpdate(Hand hand)
        {
            GrabTypes startingGrabType = hand.GetGrabStarting();
            if (startingGrabType == GrabTypes.None) return;
            lastHandProjected = ComputeToTransformProjected(hand.transform);
            if (hoverLock) hand.HoverLock(interactable);
            driving = true;
            hand.AttachObject(gameObject, startingGrabType, attachmentFlags);
            ComputeAngle(hand);
            UpdateAll();
            hand.HideGrabHint();
        }

        /// <summary>The direction from the knob to the transform, flattened on the knob's plane.</summary>
        private Vector3 ComputeToTransformProjected(Transform xForm)
        {
            Vector3 toTransform = (xForm.position - transform.position).normalized;
            if (toTransform.sqrMagnitude > 0.0f) return Vector3.ProjectOnPlane(toTransform, worldPlaneNormal).normalized;
            return Vector3.zero;
        }

        /// <summary>Adds the signed angle the hand turned about the axis since the last call.</summary>
        protected virtual void ComputeAngle(Hand hand)
        {
            Vector3 toHandProjected = ComputeToTransformProjected(hand.transform);
            if (toHandProjected.Equals(lastHandProjected)) return;

            float absAngleDelta = Vector3.Angle(lastHandProjected, toHandProjected);
            if (absAngleDelta <= 0.0f) return;

            Vector3 cross = Vector3.Cross(lastHandProjected, toHandProjected).normalized;
            float signedAngleDelta = Vector3.Dot(worldPlaneNormal, cross) < 0.0f ? -absAngleDelta : absAngleDelta;
            outAngle = limited ? Mathf.Clamp(outAngle + signedAngleDelta, minAngle, maxAngle) : outAngle + signedAngleDelta;
            lastHandProjected = toHandProjected;
        }

        /// <summary>Updates the mapping, the knob's rotation and the debug text from outAngle.</summary>
        protected void UpdateAll()
        {
            if (linearMapping != null)
                linearMapping.value = limited ? (outAngle - minAngle) / (maxAngle - minAngle) : Mathf.Repeat(outAngle / 360.0f, 1.0f);
            if (rotateGameObject) transform.localRotation = start * Quaternion.AngleAxis(outAngle, localPlaneNormal);
            if (debugText) debugText.text = string.Format("Linear: {0}\nAngle: {1}\n", linearMapping != null ? linearMapping.value : 0f, outAngle);
        }
    }
}
