using UnityEngine;

namespace Script
{
    /// <summary>
    /// Sits on a RawImage that shows a camera's picture and names the camera whose view it shows, so
    /// pointer events on the image can be cast from that camera.
    /// </summary>
    public class RawImageCameraRaycasterEvents : MonoBehaviour
    {
        public Camera CameraRaycaster { get; set; }

        private GameObject m_hoveredObject;

        /// <summary>Forgets what the pointer was over through the previous camera.</summary>
        public void CleanVariables() => m_hoveredObject = null;
    }
}
