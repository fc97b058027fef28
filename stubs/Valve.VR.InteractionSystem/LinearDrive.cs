// Stand-in for Valve.VR.InteractionSystem.LinearDrive (SteamVR's Interaction System, with the Vector3 forms of
// the patched copy the code calls): a handle a hand grabs and slides between a start and an end transform; the
// hand's position along that segment sets linearMapping.value (0 at start, 1 at end), and the handle can follow.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    [RequireComponent(typeof(Interactable))]
    public class LinearDrive : MonoBehaviour
    {
        public Transform startPosition;
        public Transform endPosition;
        public LinearMapping linearMapping;
        public bool repositionGameObject = true;
        public bool maintainMomemntum = true;
        public float momemtumDampenRate = 5.0f;

        protected Hand.AttachmentFlags attachmentFlags = Hand.AttachmentFlags.DetachFromOtherHand;

        protected float initialMappingOffset;
        protected int numMappingChangeSamples = 5;
        protected float[] mappingChangeSamples;
        protected float prevMapping;
        protected float mappingChangeRate;
        protected int sampleCount;
        protected Interactable interactable;

        protected virtual void Awake()
        {
            mappingChangeSamples = new float[numMappingChangeSamples];
            interactable = GetComponent<Interactable>();
        }

        protected virtual void Start()
        {
            if (linearMapping == null) linearMapping = GetComponent<LinearMapping>();
            if (linearMapping == null) linearMapping = gameObject.AddComponent<LinearMapping>();
            RepositionGameObject();
        }

        protected virtual void HandHoverUpdate(Hand hand)
        {
            GrabTypes startingGrabType = hand.GetGrabStarting();
            if (interactable.attachedToHand != null || startingGrabType == GrabTypes.None) return;
            initialMappingOffset = linearMapping.value - CalculateLinearMapping(hand.transform.position);
            sampleCount = 0;
            mappingChangeRate = 0.0f;
            hand.AttachObject(gameObject, startingGrabType, attachmentFlags);
        }

        protected virtual void HandAttachedUpdate(Hand hand)
        {
            UpdateLinearMapping(hand.transform.position);
            if (hand.IsGrabEnding(gameObject)) hand.DetachObject(gameObject);
        }

        protected virtual void OnDetachedFromHand(Hand hand) => CalculateMappingChangeRate();

        /// <summary>The rate of change at release: the mean of the last samples.</summary>
        protected void CalculateMappingChangeRate()
        {
            mappingChangeRate = 0.0f;
            int count = Mathf.Min(sampleCount, mappingChangeSamples.Length);
            if (count == 0) return;
            for (int i = 0; i < count; i++) mappingChangeRate += mappingChangeSamples[i];
            mappingChangeRate /= count;
        }

        /// <summary>Sets the mapping from a position (with the grab offset) and samples its rate of change.</summary>
        protected void UpdateLinearMapping(Vector3 position)
        {
            prevMapping = linearMapping.value;
            linearMapping.value = Mathf.Clamp01(initialMappingOffset + CalculateLinearMapping(position));
            if (Time.deltaTime > 0f)
                mappingChangeSamples[sampleCount % mappingChangeSamples.Length] = (linearMapping.value - prevMapping) / Time.deltaTime;
            sampleCount++;
            RepositionGameObject();
        }

        /// <summary>Where the position falls along start→end: 0 at start, 1 at end (not clamped).</summary>
        protected float CalculateLinearMapping(Vector3 position)
        {
            Vector3 direction = endPosition.position - startPosition.position;
            float length = direction.magnitude;
            if (length <= 0f) return 0f;
            direction /= length;
            return Vector3.Dot(position - startPosition.position, direction) / length;
        }

        /// <summary>Places the handle at the mapped point between start and end.</summary>
        public void RepositionGameObject()
        {
            if (repositionGameObject) transform.position = Vector3.Lerp(startPosition.position, endPosition.position, linearMapping.value);
        }

        /// <summary>After a release the value keeps moving at the release rate, slowing down.</summary>
        protected virtual void Update()
        {
            if (!maintainMomemntum || mappingChangeRate == 0.0f || interactable == null || interactable.attachedToHand != null) return;
            mappingChangeRate = Mathf.Lerp(mappingChangeRate, 0.0f, momemtumDampenRate * Time.deltaTime);
            if (Mathf.Abs(mappingChangeRate) < 1e-4f) mappingChangeRate = 0.0f;
            linearMapping.value = Mathf.Clamp01(linearMapping.value + mappingChangeRate * Time.deltaTime);
            RepositionGameObject();
        }
    }
}
