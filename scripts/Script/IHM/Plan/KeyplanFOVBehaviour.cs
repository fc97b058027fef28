/*
 * Moves a keyplan user marker to the tracked camera every frame, keeping only the camera's yaw so
 * the marker stays level when the head tilts. Start picks the VR or desktop camera from VSPlayer's
 * current mode and subscribes to its mode-switch events to swap cameras later; OnDestroy
 * unsubscribes.
 */
using UnityEngine;

namespace Script.IHM.Plan
{
    public class KeyplanFOVBehaviour : MonoBehaviour
    {
        private Camera m_trackedCamera;

        [SerializeField]
        private UnityEngine.SpriteRenderer m_userIcon;
        
        public UnityEngine.SpriteRenderer UserIcon
        {
            get
            {
                return m_userIcon;
            }
        }

        public Camera m_desktopCamera;

        public Camera m_vrCamera;

        void Start()
        {
            m_trackedCamera = m_vrCamera;

            // These events are reached through the VSPlayer type, so the handlers must be removed
            // in OnDestroy, or they would keep invoking this destroyed component.
            VSPlayer.OnAfterSwitchingToVr += ChangeTrackedCameraToVrCamera;
            VSPlayer.OnAfterSwitchingToDesktop += ChangeTrackedCameraToDesktopCamera;
            
            InitTrackedCamera();
        }

        void Update()
        {
            if (!m_trackedCamera) return;

            var camTransform = m_trackedCamera.transform;

            var rotY = new Vector3(0f, camTransform.rotation.eulerAngles.y, 0f);
            transform.position = (camTransform.position);
            transform.rotation = Quaternion.Euler(rotY);
        }

        private void InitTrackedCamera()
        {
            m_trackedCamera = VSPlayer.Instance.IsVRMode() ? m_vrCamera : m_desktopCamera;
        }

        private void ChangeTrackedCameraToVrCamera()
        {
            m_trackedCamera = m_vrCamera;
        }

        private void ChangeTrackedCameraToDesktopCamera()
        {
            m_trackedCamera = m_desktopCamera;
        }
        
        private void OnDestroy()
        {
            VSPlayer.OnAfterSwitchingToVr -= ChangeTrackedCameraToVrCamera;
            VSPlayer.OnAfterSwitchingToDesktop -= ChangeTrackedCameraToDesktopCamera;
        }
    }
}
