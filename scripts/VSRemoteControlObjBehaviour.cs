/*
 * Applies remote control to one object. While the object is marked REMOTE, each frame reads the
 * shared action and option index from RemoteControlObjectManager and dispatches to the per-axis
 * translation or rotation moves its flags allow. Translation steps are signed by how the camera
 * sees the object's axes. Hanging the object cancels remote control and blocks it until release,
 * and release restores the material cached at start.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class VSRemoteControlObjBehaviour : MonoBehaviour
{
	private Material m_initialMat;

	public enum RemoteControlAction { NOT_REMOTE, REMOTE }
	private RemoteControlAction m_remoteControlAction;

	public enum HangedStatus { NOT_HANGED, HANGED }
	private HangedStatus m_hangedStatus;

	private Camera mainPlayerCamera;

	[FormerlySerializedAs("xTranslation")] public bool translationX;

	[FormerlySerializedAs("yTranslation")] public bool translationY;

	[FormerlySerializedAs("zTranslation")] public bool translationZ;

	[FormerlySerializedAs("xRotation")] public bool rotationX;

	[FormerlySerializedAs("yRotation")] public bool rotationY;

	[FormerlySerializedAs("zRotation")] public bool rotationZ;

	public float translationStep = 0.5f;

	public float rotationStep = 90f;

	private Vector3 initialPos;

	private MeshRenderer m_meshRenderer;

	private void Start()
	{
		mainPlayerCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		initialPos = base.transform.position;
		// Needs a child at index 0 with a MeshRenderer; its starting material is the one restored
		// on release.
		m_meshRenderer = base.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>();
		m_initialMat = m_meshRenderer.material;
	}

	private void Update()
	{
		_ = RemoteControlObjectManager.m_currentRemoteControlObject;
		if (m_remoteControlAction == RemoteControlAction.NOT_REMOTE)
		{
			return;
		}
		if (RemoteControlObjectManager.m_action == RemoteControlObjectManager.actionType.Translation)
		{
			translation();
		}
		else if (RemoteControlObjectManager.m_action == RemoteControlObjectManager.actionType.Rotation)
		{
			rotation();
		}
	}

	public void setRemoteControlAction(RemoteControlAction action)
	{
		// Requests are ignored while hanged, so setHangedStatus(NOT_HANGED) must come first to
		// make an object remote again.
		if (m_hangedStatus != HangedStatus.HANGED)
		{
			m_remoteControlAction = action;
		}
	}

	public void setHangedStatus(HangedStatus status)
	{
		m_hangedStatus = status;
		if (status == HangedStatus.NOT_HANGED)
		{
			m_meshRenderer.material = m_initialMat;
		}
		else if (status == HangedStatus.HANGED)
		{
			// Hanging always drops remote control.
			m_remoteControlAction = RemoteControlAction.NOT_REMOTE;
		}
	}

	private void translation()
	{
		float orientatedStepToAddX = CalculatePlayerOrderFromOrientationX();
		float orientatedStepToAddZ = CalculatePlayerOrderFromOrientationZ();
		if (translationX)
		{
			xTranslationMove(orientatedStepToAddX);
		}
		// When both Y and Z are allowed, the option index picks one: 0 for Y, 1 for Z, and any
		// other value moves neither; the early return skips the single-axis checks below.
		if (translationY && translationZ)
		{
			if (RemoteControlObjectManager.m_moreOptions == 0)
			{
				yTranslationMove(orientatedStepToAddZ);
			}
			else if (RemoteControlObjectManager.m_moreOptions == 1)
			{
				zTranslationMove();
			}
			return;
		}
		if (translationY)
		{
			yTranslationMove(orientatedStepToAddZ);
		}
		if (translationZ)
		{
			zTranslationMove();
		}
	}

	private void rotation()
	{
		if (rotationX)
		{
			xRotationMove();
		}
		if (rotationY && rotationZ)
		{
			if (RemoteControlObjectManager.m_moreOptions == 0)
			{
				yRotationMove();
			}
			else if (RemoteControlObjectManager.m_moreOptions == 1)
			{
				zRotationMove();
			}
			return;
		}
		if (rotationY)
		{
			yRotationMove();
		}
		if (rotationZ)
		{
			zRotationMove();
		}
	}

	private void xTranslationMove(float orientatedStepToAddX)
	{
	}

	private void yTranslationMove(float orientatedStepToAddZ)
	{
	}

	private void zTranslationMove()
	{
	}

	private void zRotationMove()
	{
	}

	private void yRotationMove()
	{
	}

	private void xRotationMove()
	{
	}

	private float CalculatePlayerOrderFromOrientationX()
	{
		// The sign comes from which side of the view the object's right axis points to: with
		// camera forward (0,0,1), up (0,1,0) and object right (1,0,0), the cross product is
		// (0,1,0), its dot with up is 1, and the step is +translationStep.
		Vector3 rhs = Vector3.Cross(mainPlayerCamera.transform.forward, base.gameObject.transform.right);
		if (Vector3.Dot(mainPlayerCamera.transform.up, rhs) >= 0f)
		{
			return translationStep;
		}
		return -translationStep;
	}

	private float CalculatePlayerOrderFromOrientationZ()
	{
		// Same test against the object's forward axis; the result is the step passed to the Y
		// move.
		Vector3 rhs = Vector3.Cross(mainPlayerCamera.transform.forward, base.gameObject.transform.forward);
		if (Vector3.Dot(mainPlayerCamera.transform.up, rhs) >= 0f)
		{
			return translationStep;
		}
		return -translationStep;
	}
}
