/*
 * Ghost object whose position is set from outside; FlagBehaviour moves it to the held flag's
 * position every frame.
 */
using Valve.VR.InteractionSystem;
using UnityEngine;

namespace Script.Learning
{
    public class FlagGhostBehaviour : MonoBehaviour
    {
        private Rigidbody m_ghostRigidbody;

        private void Start()
        {
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }
    }
}
