using Script.General.Managers;
using UnityEngine;

namespace Script.Avatars.FinalIKVR
{
    /// <summary>
    /// Put on a VR avatar next to its VRIK body: tells the avatar's animator, through its
    /// VRIK_IsMoving flag, whether the avatar is walking (its root moving faster than a slow step).
    /// </summary>
    public class VRIKGeneralController : MonoBehaviour
    {
        private const float MOVING_SPEED = 0.1f;

        private Animator m_animator;
        private Vector3 m_lastPosition;

        private void Awake()
        {
            m_animator = GetComponent<Animator>();
            m_lastPosition = transform.position;
        }

        private void Update()
        {
            Vector3 position = transform.position;
            bool moving = Time.deltaTime > 0f && (position - m_lastPosition).magnitude / Time.deltaTime > MOVING_SPEED;
            m_lastPosition = position;
            if (m_animator && m_animator.enabled)
            {
                m_animator.SetBool(AvatarManager.VRIK_MOVING, moving);
            }
        }
    }
}
