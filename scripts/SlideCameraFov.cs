/*
 * Drives a camera's field of view from a linear mapping and changes what the camera shows when the
 * application mode changes. Update compares the mode with the one cached at Start. Point cloud
 * mode shows the model, octree and measure entries through PointCloudManager and hides UHDZoom;
 * panoramic mode does the reverse; idling changes nothing. The camera and collider are off while
 * the tool is a miniature. Zoom buttons step the slider by one within 0 to 10, and a toggle shows
 * or hides Pano_World.
 */
using Script.General;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;

public class SlideCameraFov : MonoBehaviour
{
    // -----
    [SerializeField] protected VS.Interaction.ToolBehaviour m_toolBehaviour;
    [FormerlySerializedAs("camera")] [SerializeField] protected Camera m_camera;
    [FormerlySerializedAs("lm")] [SerializeField] protected LinearMapping m_linearMapping;
    // -----
    [SerializeField] protected Collider m_col;
    // -----
    [SerializeField] protected Slider m_slider;
    // -----
    public float m_defaultFieldOfView = 130f;
    public float m_deltaFieldOfView = 60f;
    // -----
    private AppState.PossibleStates m_currentMode;
    // -----
    private bool m_POIDisplay = true;

    protected void Start()
    {
        // Update overwrites this every frame from the mapping.
        m_camera.fieldOfView = m_defaultFieldOfView;
        // The starting mode is cached, so the first Update does not re-apply visibility for it.
        m_currentMode = AppState.GetApplicationMode();

        DisplayPoi();
    }

    protected void Update()
    {
        // Only the camera is checked here; the tool, collider and mapping are used below without a
        // check.
        if (!m_camera)
            return;

        if (AppState.GetApplicationMode() != m_currentMode)
        {
            switch (AppState.GetApplicationMode())
            {
                case AppState.PossibleStates.IDLING:
                    break;
                case AppState.PossibleStates.POINT_CLOUD_MODE:
                    PointCloudManager.Show(m_camera, "3D_Models_World");
                    PointCloudManager.Show(m_camera, "3D_Models_Keyplan");
                    PointCloudManager.Show(m_camera, "Octree Displayed");
                    PointCloudManager.Show(m_camera, "Measures");
                    PointCloudManager.Hide(m_camera, "UHDZoom");
                    break;
                case AppState.PossibleStates.PANORAMIC_VIEW_MODE:
                    {
                        PointCloudManager.Hide(m_camera, "3D_Models_World");
                        PointCloudManager.Hide(m_camera, "3D_Models_Keyplan");
                        PointCloudManager.Hide(m_camera, "Octree Displayed");
                        PointCloudManager.Hide(m_camera, "Measures");
                        PointCloudManager.Show(m_camera, "UHDZoom");
                    }
                    break;
                default:
                    break;
            }
            // Caching the mode after the switch makes each change apply once.
            m_currentMode = AppState.GetApplicationMode();
        }

        if (m_toolBehaviour.m_isMiniature)
        {
            m_col.enabled = false;
            m_camera.enabled = false;
        }
        else
        {
            m_col.enabled = true;
            m_camera.enabled = true;
        }
        // Example: default 130 and mapping 0.25 give 130 - 32.5 = 97.5; mapping 0 gives 130. The
        // zoom stops at default minus delta, so with delta 60 mapping 1 gives 70.
        m_camera.fieldOfView = Mathf.Max(m_defaultFieldOfView - (m_defaultFieldOfView * m_linearMapping.value),
            m_defaultFieldOfView - m_deltaFieldOfView);
    }

    public void ZoomMinus()
    {
        // Example: slider 0.5 gives -0.5, which fails the test, so the slider is set to 0.
        float toSet = m_slider.value - 1.0f;
        if (toSet >= 0.0f)
        {
            m_slider.value = toSet;
            return;
        }
        m_slider.value = 0.0f;
    }

    public void ZoomPlus()
    {
        float toSet = m_slider.value + 1.0f;
        // Example: 9.5 gives 10.5, so the slider is capped at 10.
        if (toSet <= 10.0f)
        {
            m_slider.value = toSet;
            return;
        }
        m_slider.value = 10.0f;
    }

    public void TogglePOIDisplay()
    {
        // The flag starts true, so Pano_World is shown at Start until the first toggle.
        m_POIDisplay = !m_POIDisplay;
        DisplayPoi();
    }

    void DisplayPoi()
    {
        if (m_POIDisplay)
        {
            PointCloudManager.Show(m_camera, "Pano_World");
        }
        else
        {
            PointCloudManager.Hide(m_camera, "Pano_World");
        }
    }
}
