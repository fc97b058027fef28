/*
 * Tracks which scene object is currently under remote control, and shares that object, the current
 * action and an option index through static fields that VSRemoteControlObjBehaviour reads.
 * Initialize selects the first driven object of a scenario, and each new selection moves the
 * REMOTE mark from the old object to the new one. While the manager is inactive, each frame
 * releases the current object.
 */
using System.Collections.Generic;
using Script.My4D.Refacto;
using UnityEngine;
using UnityEngine.Serialization;

public class RemoteControlObjectManager : MonoBehaviour
{
	/// <summary>
	/// Static, so every controlled object shares one action.
	/// </summary>
	[FormerlySerializedAs("action")] public static actionType m_action = actionType.none;

	public enum actionType
	{
		Translation,
		Rotation,
		none
	}

	[FormerlySerializedAs("currentRemoteControlObject")] public static GameObject m_currentRemoteControlObject;

	/// <summary>
	/// Chooses between the Y and Z moves when an object allows both; set back to 0 on each new
	/// selection.
	/// </summary>
	[FormerlySerializedAs("moreOptions")] public static int m_moreOptions = 0;

	[FormerlySerializedAs("controllerCommand")]
	private bool m_controllerCommand = true;

	[FormerlySerializedAs("isActive")] private static bool m_isActive = false;

	private int counter;

	[FormerlySerializedAs("remoteControlObjectList")] public List<VSDisplayContext> m_remoteControlObjectList;

	[FormerlySerializedAs("controller")] public GameObject m_controller;

	//Special case, we need to store the material of this object to reset it when we change the controlled object.
	public static Material pont;

	private GameObject m_featureManager = null;

	public static void setAction(actionType action)
	{
		m_action = action;
	}

	private static bool isActive()
	{
		return m_isActive;
	}

	public static void setActive(bool flag)
	{
		m_isActive = flag;
	}

	public void Initialize(Scenario4D scenario, UnityEngine.GameObject featureManager)
	{
		m_featureManager = featureManager;
		m_remoteControlObjectList = scenario.drivenObjects;
		if (m_remoteControlObjectList != null && m_remoteControlObjectList.Count > 0)
		{
			// counter is still 0 here, so the first driven object is taken; a null entry leaves
			// the current object unset.
			m_currentRemoteControlObject = m_remoteControlObjectList[counter]?.Object;
		}
		if (m_currentRemoteControlObject != null)
		{
			m_currentRemoteControlObject.GetComponent<VSRemoteControlObjBehaviour>().setRemoteControlAction(VSRemoteControlObjBehaviour.RemoteControlAction.REMOTE);
		}
	}

	private void OnGUI()
	{
		if (!(m_currentRemoteControlObject == null))
		{
			GUILayout.TextArea(m_currentRemoteControlObject.name + "\n", 200);
		}
	}

	private void Update()
	{
		if (m_isActive)
		{
			controllerButtonAction();
			return;
		}
		// While inactive, the current object goes back to NOT_REMOTE and NOT_HANGED, which
		// restores its initial material, and the field is cleared.
		if (m_currentRemoteControlObject != null)
		{
			VSRemoteControlObjBehaviour component = m_currentRemoteControlObject.GetComponent<VSRemoteControlObjBehaviour>();
			component.setRemoteControlAction(VSRemoteControlObjBehaviour.RemoteControlAction.NOT_REMOTE);
			component.setHangedStatus(VSRemoteControlObjBehaviour.HangedStatus.NOT_HANGED);
			m_currentRemoteControlObject = null;
		}
	}

	public static void setNewRemoteControlObjSelected(GameObject objSelected)
	{		
		Transform parent = objSelected.transform.parent;
		// Objects without a parent are ignored.
		if (parent == null)
		{
			return;
		}
		GameObject controlledObject = parent.gameObject;
		// The object with this name is controlled directly rather than through its parent, and its
		// current material is saved in pont.
		if (objSelected.name.Equals("5430194"))
		{
			pont = objSelected.GetComponent<MeshRenderer>().material;
			controlledObject = objSelected;
		}
		// The selection is ignored unless the controlled object has the behaviour component.
		if (controlledObject.GetComponent<VSRemoteControlObjBehaviour>() == null)
		{
			return;
		}
		if (m_currentRemoteControlObject != null)
		{
			// Restores the saved material before the special object stops being controlled.
			if (m_currentRemoteControlObject.name.Equals("5430194"))
			{
				m_currentRemoteControlObject.GetComponent<MeshRenderer>().material = pont;
			}
			m_currentRemoteControlObject.GetComponent<VSRemoteControlObjBehaviour>().setRemoteControlAction(VSRemoteControlObjBehaviour.RemoteControlAction.NOT_REMOTE);
		}
		m_currentRemoteControlObject = controlledObject;			
		if (m_currentRemoteControlObject != null)
		{
			if (m_currentRemoteControlObject.name.Equals("5430194"))
			{
				Script.General.Managers.GlobalManager.Instance.GetResources();
			}
			m_currentRemoteControlObject.GetComponent<VSRemoteControlObjBehaviour>().setRemoteControlAction(VSRemoteControlObjBehaviour.RemoteControlAction.REMOTE);
		}
		m_moreOptions = 0;
	}

	public void controllerButtonAction()
	{
	}
}
