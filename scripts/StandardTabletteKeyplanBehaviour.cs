using Script;
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine;

/// <summary>
/// Allows to toggle on/off different VR-related KeyPlan UI components based on whether the
/// player uses a tablet in VR or on simple monitor
/// </summary>
public class StandardTabletteKeyplanBehaviour : MonoBehaviour
{
    [SerializeField] private GameObject m_vrHoveringTooltipPrefab;
    [SerializeField] private GameObject m_desktopHoveringTooltipPrefab;
    [SerializeField] private UIKeyplanBehaviour m_uiKeyplanBehaviour;

    private void Start()
    {
        if (m_uiKeyplanBehaviour)
        {
            // Both switch directions share one handler, which simply re-chooses the prefab for the
            // current mode.
            VSPlayer.OnAfterSwitchingToVr += OnVrDesktopSwitchHandler;
            VSPlayer.OnAfterSwitchingToDesktop += OnVrDesktopSwitchHandler;
            // Applied once at start, since no switch event may fire for the mode the app starts
            // in.
            OnVrDesktopSwitchHandler();
        }
    }

    private void OnDestroy()
    {
        if (m_uiKeyplanBehaviour)
        {
            VSPlayer.OnAfterSwitchingToVr -= OnVrDesktopSwitchHandler;
            VSPlayer.OnAfterSwitchingToDesktop -= OnVrDesktopSwitchHandler;
        }
    }

    private void OnVrDesktopSwitchHandler()
    {
        m_uiKeyplanBehaviour.HoveringTooltipPrefab =
            VSPlayer.Instance.IsVRMode() ? m_vrHoveringTooltipPrefab : m_desktopHoveringTooltipPrefab;
    }
}
