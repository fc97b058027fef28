/*
 * Keeps an avatar's body aligned under its head. Initialize receives the body root and the user's
 * real head, then every frame the body is turned about the head toward the head's horizontal
 * facing. After each turn it is shifted by a camera-based displacement from AvatarManager.
 * Initialize must run before Update, which uses the transforms it sets.
 */
using Script.General.Managers;
using UnityEngine;
using VS.Util;

namespace Script.Avatars
{
    public class AvatarHeadController : MonoBehaviour
    {
        private Transform m_body;
        /// <summary>
        /// Yaw in degrees still to apply to the body: replaced when the head turns past the limit,
        /// and reduced by whatever is applied each frame.
        /// </summary>
        private float m_angleForBodyAroundCenterOfRotation = 0f;
        private Transform m_centerOfRotation;
        private Transform m_headTarget;
        private Transform m_userRealHeadTarget;
        private Transform m_leftEye;
        private Transform m_rightEye;

        public void Initialize(Transform mainParent, Transform userRealHead)
        {
            this.m_body = mainParent;
            this.m_headTarget = this.gameObject.transform;
            this.m_userRealHeadTarget = userRealHead;

            // The eyes are found by name anywhere below the head and are used only for the camera
            // displacement.
            this.m_leftEye = GameObjectUtil.FindDeepChild(this.m_headTarget, "LeftEye");
            this.m_rightEye = GameObjectUtil.FindDeepChild(this.m_headTarget, "RightEye");

            this.m_centerOfRotation = m_headTarget;

            RepositionBodyBasedOnCamPos();
        }

        void RepositionBodyBasedOnCamPos()
        {
            var displacement =
                AvatarManager.GetPositionDisplacementToApplyToAvatarBasedOnCamera(this.m_userRealHeadTarget,
                    this.m_leftEye, this.m_rightEye);

            m_body.transform.position += displacement;
        }

        void Start()
        {
            this.m_centerOfRotation = transform;
        }

        void Update()
        {
            UpdateRotationAndPosition();
        }

        void ControlBodyRotation()
        {
            var bodyRotation = m_body.forward; // forward aims to the positive Z axis
            var avatarHeadDirections = Vector3.ProjectOnPlane(m_headTarget.forward, Vector3.up);
            // Only the head direction is flattened onto the horizontal plane; the sign follows
            // rotation about Vector3.up.
            var angle = Vector3.SignedAngle(bodyRotation, avatarHeadDirections, Vector3.up);

            RotateBody(angle);
        }

        private void RotateBody(float angle)
        {
            // Head turns within the limit leave the pending yaw alone. A larger turn replaces it
            // rather than adding to it.
            if (Mathf.Abs(angle) > AvatarManager.LIMIT_ANGLE_AROUND_UP_AXIS)
            {
                this.m_angleForBodyAroundCenterOfRotation = angle;
            }
        }

        void UpdateRotationAndPosition()
        {
            ControlBodyRotation();
            float angle = Time.deltaTime;
            
            // The body gets a frame-scaled share of the pending yaw, so it eases in; with 90
            // pending, deltaTime 0.02 and a speed of 5, it turns 9 degrees and 81 remain.
            var angleForBody = this.m_angleForBodyAroundCenterOfRotation * angle * AvatarManager.ROTATION_SPEED;
           
            this.m_body.transform.RotateAround(
                this.m_centerOfRotation.position,
                Vector3.up,
                angleForBody);

            this.m_angleForBodyAroundCenterOfRotation -= angleForBody;
            // Repositioning runs after the turn, so the displacement is measured from where the
            // eyes now sit.
            ControlBodyPosition();
        }

        void ControlBodyPosition()
        {
            RepositionBodyBasedOnCamPos();
        }
    }
}
