/*
 * In VR, keeps m_target in the player's field of view: each frame the horizontal direction from
 * the camera to the target is compared with the camera's horizontal forward, and when they diverge
 * too far the target is moved 0.45 units ahead of the camera, facing the same way.
 */
using UnityEngine;


namespace Script.Interaction
{
    public class FollowPlayerDependingOnAngle : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private float m_angle = 0.2f;

        [SerializeField]
        private Transform m_target;

        private VSPlayer m_vsPlayer;
        #endregion

        private void Awake()
        {
            m_vsPlayer = VSPlayer.Instance;
        }

        private void Update()
        {
            if (m_vsPlayer.IsVRMode())
                MoveDependingOnAngle();
        }

        private void MoveDependingOnAngle()
        {
            Transform camMiddleEye = m_vsPlayer.GetCurrentCameraTransform();
            Vector3 targetVector = m_target.position - camMiddleEye.position;
            targetVector.y = 0;

            Vector3 camForward = camMiddleEye.forward;
            camForward.y = 0;

            float dotProduct = Vector3.Dot(targetVector.normalized, camForward.normalized);

            // m_angle is a cosine threshold, not degrees: the default 0.2 re-places the target
            // once it lies more than about 78° off the view direction.
            if (dotProduct < m_angle)
                ReplaceInFrontOfPlayer();
        }

        public void ReplaceInFrontOfPlayer()
        {
            Transform camMiddleEye = m_vsPlayer.GetCurrentCameraTransform();

            Vector3 camForward = Vector3.ProjectOnPlane(camMiddleEye.forward, Vector3.up).normalized;

            m_target.position = camMiddleEye.position + (camForward * 0.45f);
            m_target.rotation = Quaternion.LookRotation(camForward);
        }
    }
}
