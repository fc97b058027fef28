/*
 * Puts this object and its hierarchy on one layer in VR mode and another in desktop mode,
 * following VSPlayer's mode-switch events.
 */
using Script;
using UnityEngine;
using VS.Util;

public class VrUILayerChangeBehaviour : MonoBehaviour
{
	[SerializeField]
	private int m_vrLayer;

	[SerializeField]
	private int m_desktopLayer;

	private void Start()
	{
		VSPlayer.OnAfterSwitchingToDesktop += OnAfterSwitchingToDesktop;
		VSPlayer.OnAfterSwitchingToVr += OnAfterSwitchingToVr;
		// Subscribing does not apply the current mode, so it is applied once here, and OnDestroy
		// removes the handlers from the static events.
		if (VSPlayer.Instance.IsVRMode())
		{
			OnAfterSwitchingToVr();
		}
		else
		{
			OnAfterSwitchingToDesktop();
		}
	}

	private void OnDestroy()
	{
		VSPlayer.OnAfterSwitchingToDesktop -= OnAfterSwitchingToDesktop;
		VSPlayer.OnAfterSwitchingToVr -= OnAfterSwitchingToVr;
	}

	private void OnAfterSwitchingToVr()
	{
		base.gameObject.layer = m_vrLayer;
		GameObjectUtil.ChangeLayerTo(base.gameObject, m_vrLayer, true);
	}

	private void OnAfterSwitchingToDesktop()
	{
		base.gameObject.layer = m_desktopLayer;
		GameObjectUtil.ChangeLayerTo(base.gameObject, m_desktopLayer, true);
	}
}
