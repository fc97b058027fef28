/*
 * Lets a SteamVR hand, or a UI raycast acting for a hand, grab this object and drag it while it
 * stays on a plane. HandHoverUpdate attaches the object when the configured grab type starts.
 * HandAttachedUpdate then converts the hand position into m_coordinateFrame's local space,
 * optionally clamps it to the frame's rectangle or to a ring, pins the normal-axis coordinate to
 * its value from Start, moves the object and raises WhileHolding; when the grab ends it detaches
 * and raises OnRelease. The ICameraRaycastable methods forward raycast hover and drag events to
 * these same handlers. Start must run before any drag, since it records the pinned value and
 * caches the Interactable and RectTransform.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using Script.Interfaces;
using Script.Interaction.SelectionSystem.Raycast;

namespace Script.IHM.IHMAvatars
{
    [RequireComponent(typeof(Interactable))]
    public class MovableMagnetRestraintToPlaneBehaviour : MonoBehaviour, ICameraRaycastable
    {
        protected Interactable interactable;
        /// <summary>
        /// Passed to AttachObject when HandHoverUpdate starts a grab.
        /// </summary>
        protected Hand.AttachmentFlags attachmentFlags = Hand.AttachmentFlags.DetachFromOtherHand;
        public GrabTypes m_desiredGrabType;
        [SerializeField] private Transform m_coordinateFrame;
        /// <summary>
        /// When true, m_coordinateFrame is cast to RectTransform for clamping, so it must be one.
        /// </summary>
        public bool m_isLinkedToAnImageDimension;
        public Axis m_normalAxisInPickedCoordinateFrame;
        public bool AttachToHand = true;
        
        /// <summary>
        /// Recorded in Start and written back into the normal-axis component on every move, which
        /// keeps the object on its plane.
        /// </summary>
        private float m_initialValueOnNormalAxis;
        private bool m_hasRectTransform;
        private RectTransform m_rectTransform;
        /// <summary>
        /// m_isCircular and the two radii are set only by SetCircular; until then a linked image
        /// uses the rectangular clamp.
        /// </summary>
        private bool m_isCircular;
        private float m_innerRadius;
        private float m_outerRadius;
        public UnityEvent<Vector3> WhileHolding;
        public UnityEvent OnRelease;

        void Start()
        {
            // Axis.None records nothing; later moves with it detach the hand and are refused.
            switch (m_normalAxisInPickedCoordinateFrame)
            {
                case Axis.X:
                    m_initialValueOnNormalAxis = transform.localPosition.x;
                    break;
                case Axis.Y:
                    m_initialValueOnNormalAxis = transform.localPosition.y;
                    break;
                case Axis.Z:
                    m_initialValueOnNormalAxis = transform.localPosition.z;
                    break;
                case Axis.None:
                    break;
                default:
                    Debug.LogError("default Case not implemented yet.");
                    break;

            }

            interactable = GetComponent<Interactable>();
            // The assignment inside the test caches the RectTransform and its presence flag
            // together.
            m_hasRectTransform = (m_rectTransform = GetComponent<RectTransform>()) != null;
        }

        protected virtual void HandHoverUpdate(Hand hand)
        {
            GrabTypes startingGrabType = hand.GetGrabStarting();

            // A grab starts only if no hand holds the object yet, the grab just started matches
            // m_desiredGrabType, and AttachToHand is true.
            if (interactable.attachedToHand == null && startingGrabType == m_desiredGrabType && AttachToHand)
            {
                hand.AttachObject(gameObject, startingGrabType, attachmentFlags);
            }
        }

        protected virtual void HandAttachedUpdate(Hand hand)
        {
            Vector3 localPos = Vector3.zero;
            // Without a coordinate frame the world hand position is used and is later applied as a
            // world position.
            if (m_coordinateFrame)
                localPos = m_coordinateFrame.InverseTransformPoint(hand.transform.position);
            else
                localPos = hand.transform.position;
            
            // A refused move has already detached the object, so WhileHolding and the grab-end
            // check are skipped.
            if(!SetTransformPosRestrictedToCircle(ref localPos, hand))
                return;

            // Reports the local position after the clamp and pin have been applied.
            WhileHolding?.Invoke(transform.localPosition);
            
            if (hand.IsGrabEnding(this.gameObject))
            {
                hand.DetachObject(gameObject);
                
                OnRelease?.Invoke();
            }
        }

        public bool SetTransformPosRestrictedToCircle(ref Vector3 localPos, Hand hand)
        {
            if(m_isLinkedToAnImageDimension) 
            {
                // Bounds are half the frame's size, so the allowed rectangle is centred on the
                // frame's local origin.
                float xBound = ((RectTransform)m_coordinateFrame).sizeDelta.x / 2f;
                float yBound = ((RectTransform)m_coordinateFrame).sizeDelta.y / 2f;
                
                if(m_isCircular) 
                { 
                    // Only x and y are clamped, by squared distances: outer radius 100 and point
                    // (120, 160), length 200, normalise to (0.6, 0.8) and become (60, 80); points
                    // inside the inner radius are pushed out to it the same way.
                    if (Mathf.Pow(localPos.x, 2) + Mathf.Pow(localPos.y, 2) > Mathf.Pow(m_outerRadius, 2)) 
                    {
                        Vector2 result = new Vector2(localPos.x, localPos.y).normalized;

                        localPos.x = (result.x * m_outerRadius);
                        localPos.y = (result.y * m_outerRadius);
                    } 
                    else if (Mathf.Pow(localPos.x, 2) + Mathf.Pow(localPos.y, 2) < Mathf.Pow(m_innerRadius, 2)) 
                    {
                        Vector2 result = new Vector2(localPos.x, localPos.y).normalized;

                        localPos.x = (result.x * m_innerRadius);
                        localPos.y = (result.y * m_innerRadius);
                    }
                }
                else 
                {
                    // Each axis is clamped to [-bound, bound]; a 200 wide frame gives xBound 100,
                    // so x = -130 becomes -100.
                    if(localPos.x < 0f) { if(localPos.x < -xBound) {localPos.x = -xBound;} } else { if(localPos.x > xBound) { localPos.x = xBound; } }
                    if(localPos.y < 0f) { if(localPos.y < -yBound) {localPos.y = -yBound;} } else { if(localPos.y > yBound) { localPos.y = yBound;} }
                }   
            }
            
            // Runs after the clamp, so the pinned axis always wins over any clamped value on that
            // axis.
            switch (m_normalAxisInPickedCoordinateFrame)
            {
                case Axis.None:
                    // With no normal axis the object is released instead of moved; hand may be
                    // null.
                    if(hand != null) hand.DetachObject(gameObject, true); 
                    return false;
                case Axis.X:
                    localPos.x = m_initialValueOnNormalAxis;
                    break;
                case Axis.Y:
                    localPos.y = m_initialValueOnNormalAxis;
                    break;
                case Axis.Z:
                    localPos.z = m_initialValueOnNormalAxis;
                    break;
                default:
                    Debug.LogError("default Case not implemented yet.");
                    if(hand != null) hand.DetachObject(gameObject, true); 
                    return false;
            }

            
            // With a frame, localPos is in the frame's space and is applied as a local position;
            // without one it is world space.
            if (m_coordinateFrame) 
            {
                if (m_hasRectTransform)  
                    m_rectTransform.localPosition = localPos;
                else
                    transform.localPosition = localPos;
            }
            else
            {
                if (m_hasRectTransform)
                    m_rectTransform.position = localPos;
                else
                    transform.position = localPos;
            }

            return true;
        }
        
        /// <summary>
        /// Radii are in m_coordinateFrame local units and take effect only when
        /// m_isLinkedToAnImageDimension is true.
        /// </summary>
        public void SetCircular(float innerRadius, float outerRadius) 
        {
            m_isCircular = true;

            m_innerRadius = innerRadius;
            m_outerRadius = outerRadius;
        }

        protected virtual void OnHandHoverBegin(Hand hand)
        {
            // Highlighting is skipped while the object or this component is inactive.
            if(!gameObject.activeInHierarchy || !enabled)
                return;

            if (interactable)
                interactable.ForceHighlightOn();
        }

        protected virtual void OnHandHoverEnd(Hand hand)
        {
            if(!enabled || !gameObject.activeInHierarchy)
                return;
            
            if (!interactable)
                return;
            
            interactable.ForceHighlightOff();

        }

        public void OnCameraRaycasterHoverClick(HandRaycastForUI.RaycastStruct rayStr)
        {
        }

        public void OnCameraRaycasterHandHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
        {
            OnHandHoverBegin(rayStr.hand);
        }

        public void OnCameraRaycasterHandHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
        {
            HandHoverUpdate(rayStr.hand);
        }

        public void OnCameraRaycasterHandHoverEnd(HandRaycastForUI.RaycastStruct rayStr)
        {
            OnHandHoverEnd(rayStr.hand);
        }

        public void OnCameraRaycasterHoverDragging(HandRaycastForUI.RaycastStruct rayStr)
        {
            HandAttachedUpdate(rayStr.hand);
        }

        /// <summary>
        /// A raycast drag end only raises OnRelease; no hand is detached here.
        /// </summary>
        public void OnCameraRaycasterDragEnd(HandRaycastForUI.RaycastStruct rayStr)
        {
            OnRelease?.Invoke();
        }

        public void OnCameraRaycasterUnblockDropdown()
        {
            return;
        }
    }
}
