/*
 * Spins the object about its up axis by m_speed degrees on every physics step, so the turn rate
 * follows the fixed timestep: at 0.02 s and speed 1 that is 50 degrees per second.
 */
using UnityEngine;

namespace Script.Dosimetry.Devices
{
    public class AlaraTopRotatorBehaviour : MonoBehaviour
    {
        [SerializeField] private float m_speed = 1f;

        private Rigidbody m_rigidbody;

        private void Awake()
        {
            m_rigidbody = GetComponent<Rigidbody>();
        }

        private void Rotate()
        {
            transform.Rotate(transform.up, m_speed);
        }

        private void FixedUpdate()
        {
            Rotate();
        }
    }
}
