// Stand-in for Valve.VR.InteractionSystem.HoverButton (SteamVR's Interaction System): a button pushed by the
// hand hovering it: the moving part follows the hand between its rest and pressed positions, and the press
// raises onButtonDown / onButtonIsPressed / onButtonUp.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    /// <summary>
    /// Pushes its moving part along with a hovering hand and raises press events much as SteamVR's
    /// HoverButton does, except that when no moving part is set and the button has no child, the
    /// button's own transform moves in this stub, where SteamVR's Start leaves movingPart null.
    /// </summary>
    [RequireComponent(typeof(Interactable))]
    public class HoverButton : MonoBehaviour
    {
        public Transform movingPart;
        public Vector3 localMoveDistance = new Vector3(0, -0.1f, 0);
        [Range(0, 1)] public float engageAtPercent = 0.95f;
        [Range(0, 1)] public float disengageAtPercent = 0.9f;

        public HandEvent onButtonDown = new HandEvent();
        public HandEvent onButtonUp = new HandEvent();
        public HandEvent onButtonIsPressed = new HandEvent();

        public bool engaged;
        public bool buttonDown;
        public bool buttonUp;

        private Vector3 m_startPosition;
        private Vector3 m_endPosition;
        private Vector3 m_handEnteredPosition;
        private bool m_hovering;
        private Hand m_lastHoveredHand;

        protected virtual void Start()
        {
            if (movingPart == null && transform.childCount > 0) movingPart = transform.GetChild(0);
            if (movingPart == null) movingPart = transform;
            m_startPosition = movingPart.localPosition;
            m_endPosition = m_startPosition + localMoveDistance;
            m_handEnteredPosition = m_endPosition;
        }

        private void OnHandHoverBegin(Hand hand) => m_lastHoveredHand = hand;

        protected virtual void HandHoverUpdate(Hand hand)
        {
            m_hovering = true;
            m_lastHoveredHand = hand;
            bool wasEngaged = engaged;

            // How far the hand has pushed the moving part along its travel, from where it entered.
            float currentDistance = Vector3.Distance(movingPart.parent.InverseTransformPoint(hand.transform.position), m_endPosition);
            float enteredDistance = Vector3.Distance(m_handEnteredPosition, m_endPosition);
            if (currentDistance > enteredDistance)
            {
                enteredDistance = currentDistance;
                m_handEnteredPosition = movingPart.parent.InverseTransformPoint(hand.transform.position);
            }
            float distanceDifference = enteredDistance - currentDistance;
            float lerp = Mathf.InverseLerp(0, localMoveDistance.magnitude, distanceDifference);
            if (lerp > engageAtPercent) engaged = true;
            else if (lerp < disengageAtPercent) engaged = false;
            movingPart.localPosition = Vector3.Lerp(m_startPosition, m_endPosition, lerp);
            InvokeEvents(wasEngaged, engaged);
        }

        protected virtual void LateUpdate()
        {
            if (!m_hovering)
            {
                movingPart.localPosition = m_startPosition;
                m_handEnteredPosition = m_endPosition;
                InvokeEvents(engaged, false);
                engaged = false;
            }
            m_hovering = false;
        }

        /// <summary>Raises down when the press starts, up when it ends, is-pressed while it lasts.</summary>
        protected void InvokeEvents(bool wasEngaged, bool isEngaged = true)
        {
            buttonDown = !wasEngaged && isEngaged;
            buttonUp = wasEngaged && !isEngaged;
            if (buttonDown) onButtonDown.Invoke(m_lastHoveredHand);
            if (buttonUp) onButtonUp.Invoke(m_lastHoveredHand);
            if (isEngaged) onButtonIsPressed.Invoke(m_lastHoveredHand);
        }
    }
}
