using UnityEngine;

namespace Script.Avatars.Physics
{
    /// <summary>
    /// Added to a collidable game object if you want to enable it to physically interact with other game objects.
    /// </summary>
    public class CollidableBehaviour : MonoBehaviour
    {
        private Vector3 m_originalPos;
        private Quaternion m_originalRot;
        private Rigidbody m_rigidBody;

        private void Awake() {
            // Each Awake adds a new Rigidbody. Gravity is off and every axis is frozen, so the
            // object still collides but is never moved by physics. Continuous detection catches
            // fast contacts.
            m_rigidBody = gameObject.AddComponent<Rigidbody>();
            m_rigidBody.useGravity = false;
            m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;
            m_rigidBody.constraints = RigidbodyConstraints.FreezeAll;
        }

        private void Start() {
        }

        private void Update()
        {
        }
    }
}
