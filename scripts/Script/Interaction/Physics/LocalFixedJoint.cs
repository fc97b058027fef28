using UnityEngine;

namespace Script.Interaction.Physics
{
    /// <summary>
    /// Keeps the body at a fixed offset in a target's local space by setting its position each
    /// physics step.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class LocalFixedJoint : MonoBehaviour
    {
        private Rigidbody m_rigidbody;

        /// <summary>
        ///     Representing the transform of the object used as an anchor point.
        /// </summary>
        public Transform TransformTarget { get; set; }

        public Vector3 LocalPosition { get; set; }

        // Start is called before the first frame update
        private void Start()
        {
            m_rigidbody = GetComponent<Rigidbody>();

            // Without a target the parent is used; with neither, the lookup below throws.
            if (!TransformTarget)
            {
                TransformTarget = transform.parent;
            }

            // The offset is taken from where the object stands at start.
            LocalPosition = TransformTarget.InverseTransformPoint(transform.position);
        }

        private void FixedUpdate()
        {
            StayAtSameLocalPosition();
        }

        /// <summary>
        ///     Stay in the same local position relative to the target transform.
        /// </summary>
        private void StayAtSameLocalPosition()
        {
            // Only the position is held; rotation is left to physics.
            m_rigidbody.position = TransformTarget.TransformPoint(LocalPosition);
        }

        /// <summary>
        /// Update the local position with a new world position.
        /// The targerTransform has to be defined first before calling this function.
        /// </summary>
        /// <param name="worldPosition">The new position in world reference.</param>  
        public void ChangeLocalPositionFromWorldPosition(Vector3 worldPosition)
        {
            if (!TransformTarget)
            {
                TransformTarget = transform.parent;
            }
            // Later FixedUpdate calls move the body to this world point relative to the target.
            LocalPosition = TransformTarget.InverseTransformPoint(worldPosition);

        }
    }
}
