using UnityEngine;

namespace Script.MultiScreen
{
    /// <summary>
    /// What an extra display shows (the prefab MultiScreenManager instantiates for each display it
    /// activates): a background camera and a default canvas aimed at that display, and the holders
    /// the tablets, the configuration panel and the desktop overlay are moved into.
    /// </summary>
    public class ExtraDisplayCanvasContainer : MonoBehaviour
    {
        [SerializeField] private Camera m_backgroundCamera;
        [SerializeField] private Canvas m_defaultCanvas;
        [SerializeField] private GameObject m_containerOutilsPanelHolder;
        [SerializeField] private GameObject m_containerRedesignedConfigurationIHMWithTabsVariant;
        [SerializeField] private GameObject m_containerDefaultCanvas;

        /// <summary> The display the mouse hover detection of the canvas reports. </summary>
        public int DetectorMouseHoverCanvasDisplayId { get; private set; }

        public void InitializeBackgroundCamera(int displayId)
        {
            if (m_backgroundCamera)
                m_backgroundCamera.targetDisplay = displayId;
        }

        public void InitializeDefaultCanvas(int displayId)
        {
            if (m_defaultCanvas)
                m_defaultCanvas.targetDisplay = displayId;
        }

        public void SetDetectorMouseHoverCanvasDisplayId(int displayId) => DetectorMouseHoverCanvasDisplayId = displayId;

        public Camera GetCameraOfDisplay() => m_backgroundCamera;

        public GameObject GetContainerOutilsPanelHolder() => m_containerOutilsPanelHolder;

        public GameObject GetContainerRedesignedConfigurationIHMWithTabsVariant() => m_containerRedesignedConfigurationIHMWithTabsVariant;

        public GameObject GetContainerDefaultCanvas() => m_containerDefaultCanvas;
    }
}
