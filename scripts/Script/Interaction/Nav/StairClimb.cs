using Script.General.Managers;
using UnityEngine;

namespace Script.Interaction.Nav
{
    /// <summary>
    /// Sits beside PhysicMovingBehaviour on the player body and tells it when a step stands in the way:
    /// a ray at the feet hits something close ahead of the walk (PhysicMovingBehaviour.Direction) and a ray at the configured step height
    /// (MoveManager.MaxStepHeight) does not. While climbing, PhysicMovingBehaviour lifts the player by m_stepForce.
    /// </summary>
    public class StairClimb : MonoBehaviour
    {
        public float m_stepForce = 2f;
        [SerializeField] private float m_lookAhead = 0.4f;
        [SerializeField] private float m_footHeight = 0.05f;

        public bool m_isClimbing;

        private void FixedUpdate()
        {
            Vector3 forward = Vector3.ProjectOnPlane(GetComponent<PhysicMovingBehaviour>().Direction, Vector3.up).normalized;
            Vector3 feet = transform.position + Vector3.up * m_footHeight;
            m_isClimbing = UnityEngine.Physics.Raycast(feet, forward, out _, m_lookAhead)
                           && !UnityEngine.Physics.Raycast(feet + Vector3.up * GlobalManager.Instance.MovementsManager.MaxStepHeight, forward, out _, m_lookAhead);
        }
    }
}
