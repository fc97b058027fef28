/*
 * Raises one of three inspector-assigned UnityEvents when an object on a layer in
 * m_interactableLayerMask enters, stays in or leaves this object's collider. Which physics
 * callbacks act depends on m_collider. If it is a trigger, only the OnTrigger callbacks act.
 * Otherwise only the OnCollision callbacks act, so the two paths never both fire for the same
 * contact. The Execute methods are public, so other code or UnityEvents can fire the same actions
 * directly.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Script.Interaction
{
    /// <summary>
    ///     Script that add functionality when entering/exiting a certain area.
    ///     The area has to be defined with a collider and a rigidbody.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class AreaBehaviour : MonoBehaviour
    {
        [SerializeField]
        public UnityEvent ActionOnEnteringArea;

        [SerializeField]
        public UnityEvent ActionOnExitingArea;

        [SerializeField]
        public UnityEvent ActionOnStayingArea;

        /// <summary>
        /// Must be assigned, because every physics callback reads its isTrigger flag to decide
        /// whether it handles the contact.
        /// </summary>
        [SerializeField]
        private Collider m_collider;

        [SerializeField]
        private LayerMask m_interactableLayerMask;

        private void Start()
        {
        }

        public void ExecuteActionEntering()
        {
            ActionOnEnteringArea?.Invoke();
        }

        public void ExecuteActionLeaving()
        {
            ActionOnExitingArea?.Invoke();
        }

        public void ExecuteActionStaying()
        {
            ActionOnStayingArea?.Invoke();
        }

        /// <summary>
        /// Does nothing unless m_collider is a trigger; the collision callbacks below handle the
        /// opposite case.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (m_collider.isTrigger == false)
            {
                return;
            }

            // The test holds exactly when the other object's layer bit is already set in the mask.
            // With mask 0b0101 (layers 0 and 2), layer 2 gives 0b0101 | 0b0100 = 0b0101, a match,
            // while layer 1 gives 0b0111, no match.
            if (m_interactableLayerMask == (m_interactableLayerMask | (1 << other.gameObject.layer)))
            {
                ExecuteActionEntering();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (m_collider.isTrigger == false)
            {
                return;
            }

            if (m_interactableLayerMask == (m_interactableLayerMask | (1 << other.gameObject.layer)))
            {
                ExecuteActionLeaving();
            }
        }

        /// <summary>
        /// Runs on every physics step while the object stays inside, so the staying action fires
        /// repeatedly.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (m_collider.isTrigger == false)
            {
                return;
            }

            if (m_interactableLayerMask == (m_interactableLayerMask | (1 << other.gameObject.layer)))
            {
                ExecuteActionStaying();
            }
        }

        private void OnCollisionEnter(Collision other)
        {
            if (m_collider.isTrigger == true)
            {
                return;
            }

            if (m_interactableLayerMask == (m_interactableLayerMask | (1 << other.gameObject.layer)))
            {
                ExecuteActionEntering();
            }
        }

        private void OnCollisionExit(Collision other)
        {
            if (m_collider.isTrigger == true)
            {
                return;
            }

            if (m_interactableLayerMask == (m_interactableLayerMask | (1 << other.gameObject.layer)))
            {
                ExecuteActionLeaving();
            }
        }

        private void OnCollisionStay(Collision other)
        {
            if (m_collider.isTrigger == true)
            {
                return;
            }

            if (m_interactableLayerMask == (m_interactableLayerMask | (1 << other.gameObject.layer)))
            {
                ExecuteActionStaying();
            }
        }
    }
}
