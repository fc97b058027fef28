/*
 * Keeps a message floating in front of the player's camera at the distance it had at start, and
 * destroys it after a set real time. Start records that distance and starts a countdown to
 * destruction. It also starts a loop that every 0.2 seconds swings the message around the camera
 * once the camera has turned 30 degrees or more away from it. VSPlayer camera-switch events fetch
 * the current camera transform again and snap the message in front of it. OnDestroy removes those
 * handlers.
 */
using System.Collections;
using UnityEngine;

namespace Script.IHM
{
    public class WelcomingMessageBehaviour : MonoBehaviour
    {
        [SerializeField]
        private int m_displayedTimeInSeconds = 180;

        [SerializeField]
        private float m_repositioningTimeInSeconds = 0.2f;

        private IEnumerator m_destructionCoroutine;

        private float m_localDistanceBetweenPlayerCameraAndGameObject;

        private Transform m_hmdTransform;

        private void Start()
        {
            m_hmdTransform = VSPlayer.Instance.GetCurrentCameraTransform();
            // The straight-line distance measured here is kept for the message's lifetime and sets
            // how far ahead of the camera the target point lies.
            m_localDistanceBetweenPlayerCameraAndGameObject = Vector3.Distance(m_hmdTransform.position, transform.position);

            // The enumerator is kept in a field and cleared when the countdown finishes.
            m_destructionCoroutine = DestructionCoroutine();
            StartCoroutine(m_destructionCoroutine);

            StartCoroutine(RepositionMessageCoroutine());

            VSPlayer.OnAfterSwitchingToVr += ResetParentOnHmdTransformChange;
            VSPlayer.OnAfterSwitchingToDesktop += ResetParentOnHmdTransformChange;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += ResetParentOnHmdTransformChange;

            // Called once directly so the message is placed in front of, and facing, the current
            // camera straight away.
            ResetParentOnHmdTransformChange();
        }

        private void ResetParentOnHmdTransformChange()
        {
            m_hmdTransform = VSPlayer.Instance.GetCurrentCameraTransform();

            CalculateNewPositionBasedOnCurrentPos(out Vector3 _newPosition, out Vector3 _currentPosition);
            RepositionMessage(_currentPosition, _newPosition, 1.0f);
        }

        private IEnumerator RepositionMessageCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.2f);

                CalculateNewPositionBasedOnCurrentPos(out Vector3 _newPosition, out Vector3 _currentPosition);

                Vector3 _hmdPosition = m_hmdTransform.position;

                // Signed angle about world up between the message and the target point, both seen
                // from the camera and flattened onto the horizontal plane.
                float _currentAngleToTargetedAngle = Vector3.SignedAngle(Vector3.ProjectOnPlane(_currentPosition - _hmdPosition, Vector3.up), Vector3.ProjectOnPlane(_newPosition - _hmdPosition, Vector3.up), Vector3.up);

                // Below 30 degrees the message stays put, so small head turns do not move it. A 45
                // degree turn does move it.
                if (Mathf.Abs(_currentAngleToTargetedAngle) < 30)
                    continue;

                RepositionMessage(_currentPosition, _newPosition, 1.0f);
            }
        }

        /// <summary>
        /// Rotates the camera-to-message vector about world up by t times the horizontal angle to
        /// the target, so the message keeps its distance and height relative to the camera. With t
        /// of 1 it lands on the target bearing; 0.5 would move it half way. It then turns to face
        /// the camera.
        /// </summary>
        private void RepositionMessage(Vector3 currentPos, Vector3 targetedPos, float t)
        {
            Vector3 _hmdPosition = m_hmdTransform.position;
            Vector3 _direction = currentPos - _hmdPosition;

            float _angle = Vector3.SignedAngle(Vector3.ProjectOnPlane(_direction, Vector3.up), Vector3.ProjectOnPlane(targetedPos - _hmdPosition, Vector3.up), Vector3.up);

            float _angleToGo = t * _angle;
            _direction = Quaternion.Euler(0, _angleToGo, 0) * _direction;

            transform.position = _direction + _hmdPosition;
            transform.LookAt(_hmdPosition);
        }

        private void CalculateNewPositionBasedOnCurrentPos(out Vector3 newPosition, out Vector3 currentPosition)
        {
            Vector3 _hmdForward = m_hmdTransform.forward;

            // Removing the vertical part ignores camera pitch. Looking straight up or down leaves
            // a zero vector, so world forward is used instead.
            _hmdForward.y = 0;
            _hmdForward = _hmdForward.normalized;

            if (_hmdForward.Equals(Vector3.zero))
                _hmdForward = Vector3.forward;

            Vector3 _hmdPosision = m_hmdTransform.position;
            newPosition = _hmdPosision + m_localDistanceBetweenPlayerCameraAndGameObject * _hmdForward;

            currentPosition = transform.position;
        }

        private IEnumerator DestructionCoroutine()
        {
            // The wait uses real time, so Time.timeScale does not affect the lifetime. The default
            // of 180 means three minutes.
            yield return new WaitForSecondsRealtime(m_displayedTimeInSeconds);
            m_destructionCoroutine = null;
            ForceDestroy();
        }

        public void ForceDestroy()
        {
            // Stops the countdown and the reposition loop on this behaviour before the object is
            // destroyed.
            StopAllCoroutines();
            VS.Util.GameObjectUtil.Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Removes the three handlers added in Start. The events are reached through the type,
            // so they outlive this object.
            VSPlayer.OnAfterSwitchingToVr -= ResetParentOnHmdTransformChange;
            VSPlayer.OnAfterSwitchingToDesktop -= ResetParentOnHmdTransformChange;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= ResetParentOnHmdTransformChange;
        }
    }
}
