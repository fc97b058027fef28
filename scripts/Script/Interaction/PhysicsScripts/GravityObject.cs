/*
 * Gives an imported object a rigidbody with fixed mass and drag, and keeps it kinematic unless its
 * import item says the user controls it. Callers can switch kinematics on or off later. It also
 * relays collision callbacks to the child object whose collider took the first contact.
 * SetImportItem has to run before Start, because Start reads the item without a null check.
 */
using Script._3DModelDisplay.VsImportItem;
using UnityEngine;

namespace Script.Interaction.PhysicsScripts
{
    /// <summary>
    ///     <para>
    ///         Scripts used to apply physics parameters to prefabs.
    ///     </para>
    /// </summary>
    public class GravityObject : MonoBehaviour
    {
        private VsImportItem m_importItem;

        private Rigidbody m_rigidbody;

        public void SetImportItem(VsImportItem importItem)
        {
            m_importItem = importItem;
        }

        // Start is called before the first frame update
        private void Start()
        {
            // Reuses a rigidbody already on the object; one is added only when none exists.
            m_rigidbody = GetComponent<Rigidbody>();
            if (m_rigidbody == null)
            {
                m_rigidbody = gameObject.AddComponent<Rigidbody>();
            }

            if (!m_importItem.IsControlledByUser)
            {
                EnableKinematics();
            }

            // Mass and both drags are set to 1 on every start, replacing any values a reused
            // rigidbody had.
            m_rigidbody.mass = 1f;
            m_rigidbody.drag = 1f;
            m_rigidbody.angularDrag = 1f;
        }

        /// <summary>
        /// Before Start has run the field is still null, so this method and DisableKinematics do
        /// nothing.
        /// </summary>
        public void EnableKinematics()
        {
            if (m_rigidbody)
            {
                m_rigidbody.isKinematic = true;
            }
        }

        public void DisableKinematics()
        {
            if (m_rigidbody)
            {
                m_rigidbody.isKinematic = false;
            }
        }

        /// <summary>
        /// The rigidbody is destroyed even when it was already on the object before Start.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(m_rigidbody);
        }

        private void OnCollisionEnter(Collision other)
        {
            // thisCollider is the collider on this object's side of the contact. When it sits on a
            // child, that child gets the same callback by SendMessage. The self check keeps the
            // message from coming back into this method.
            if (other.contactCount > 0 && other.GetContact(0).thisCollider.gameObject != gameObject)
            {
                other.GetContact(0).thisCollider.gameObject
                    .SendMessage("OnCollisionEnter", other, SendMessageOptions.DontRequireReceiver);
            }
        }

        private void OnCollisionStay(Collision other)
        {
            if (other.contactCount > 0 && other.GetContact(0).thisCollider.gameObject != gameObject)
            {
                other.GetContact(0).thisCollider.gameObject
                    .SendMessage("OnCollisionStay", other, SendMessageOptions.DontRequireReceiver);
            }
        }

        private void OnCollisionExit(Collision other)
        {
            if (other.contactCount > 0)
            {
                other.GetContact(0).thisCollider.gameObject
                    .SendMessage("OnCollisionExit", other, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
