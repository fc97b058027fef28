/*
 * Desktop zoom that narrows or widens the current desktop camera's field of view from the zoom
 * input, keeping it between 1 and 60 degrees. It follows camera switches between first and third
 * person. On a point-of-view change it removes itself and switches zoom input off; OnDestroy
 * resets the field of view to 60 and drops both subscriptions.
 */
using UnityEngine;

namespace Script.Interaction.UI
{
    public class ZoomDesktop : MonoBehaviour
    {
        private Camera m_desktopCamera;
        private void Start()
        {
            InputManager.ActivateZoomMoveInput(true);
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += UpdateDesktopCam;
            m_desktopCamera = VSPlayer.Instance.GetCurrentDesktopCamera();
            
            General.Managers.GlobalManager.Instance.TourManager.OnPOVChanged.AddListener(DestroyZoom);
        }

        void Update()
        {
            float zoomAmount = InputManager.Instance.ZoomUhd.y;
            if (zoomAmount != 0)
            {
                // Positive input zooms in. Example: at 5 degrees an input of 10 gives -5, which is
                // clamped to 1.
                m_desktopCamera.fieldOfView -= zoomAmount;

                if (m_desktopCamera.fieldOfView < 1)
                {
                    m_desktopCamera.fieldOfView = 1;
                }
                else if (m_desktopCamera.fieldOfView > 60)
                {
                    m_desktopCamera.fieldOfView = 60;
                }
            }
        }

        public void DisableZoom()
        {
            this.gameObject.SetActive(false);
        }
        
        private void DestroyZoom() {
            InputManager.ActivateZoomMoveInput(false);
            Destroy(this);
        }

        private void UpdateDesktopCam()
        {
            // The camera being left is reset to 60 before the new one is tracked.
            m_desktopCamera.fieldOfView = 60;
            m_desktopCamera = VSPlayer.Instance.GetCurrentDesktopCamera();
        }

        private void OnDestroy()
        {
            m_desktopCamera.fieldOfView = 60;
            General.Managers.GlobalManager.Instance.TourManager.OnPOVChanged.RemoveListener(DestroyZoom);
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= UpdateDesktopCam;
        }
    }
}
