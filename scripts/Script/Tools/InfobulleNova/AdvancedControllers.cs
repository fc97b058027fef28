/*
 * Lets the user show a target marker in front of them and then move the tooltip's chapeau object
 * to a stored position. OnEnable caches the chapeau transform and its ObjectController, and
 * ApplyPositionToObject uses both, so OnEnable must run first. The marker is built on the first
 * click and toggled by later clicks. The save and undo buttons follow the marker's visibility
 * through LockControls and UnLockControls.
 */
using Script.Segmentation;
using Script.Interaction.UI;
using UnityEngine;
using UnityEngine.UI;
using VS.Util;
using Script.General.Managers;
using Script.General;

namespace Script.Tools.InfobulleNova
{
	public class AdvancedControllers : MonoBehaviour
	{
		[SerializeField]
		protected ToolTipModel3D m_tooltip3D;

		[SerializeField]
		protected VrDropDown m_advancedTransformAlignAxis;

		[SerializeField]
		protected GameObject m_targetInfobullePrefab;

		[SerializeField]
		protected Button m_savePosInputFieldLockButton;

		[SerializeField]
		protected Button m_undoPosInputFieldLockButton;

		protected Transform m_chapeauTransform;

		protected ObjectController m_chapeauController;

		protected GameObject m_targetInfobulleGO;

		protected TargetInfobulleBehaviour m_targetInfobulleBehaviour;

		protected Vector3 m_currentPosText;

		public GameObject m_message;

		protected virtual void OnEnable()
		{
			m_chapeauTransform = m_tooltip3D.GetChapeau().transform;
			m_chapeauController = m_chapeauTransform.GetComponent<ObjectController>();
		}

		protected virtual void OnDisable()
		{
			DestroyTargetInfobulleGO();
		}

		private void OnDestroy()
		{
			DestroyTargetInfobulleGO();
		}

		/// <summary>
		/// Called by both OnDisable and OnDestroy. The marker is deactivated before the destroy
		/// call so it disappears at once. Once destroyed, Unity's null check treats the field as
		/// null, so a later click builds a new marker.
		/// </summary>
		private void DestroyTargetInfobulleGO()
		{
			if (m_targetInfobulleGO != null)
			{
				m_targetInfobulleGO.SetActive(value: false);
				GameObjectUtil.Destroy(m_targetInfobulleGO);
			}
			UnLockControls();
		}

		public void OnClickAdvancedPositionTarget_Button()
		{
			// The marker is built hidden, so the check below always shows it on this first click.
			if (m_targetInfobulleGO == null)
			{
				m_targetInfobulleGO = Object.Instantiate(m_targetInfobullePrefab);
				m_targetInfobulleBehaviour = m_targetInfobulleGO.GetComponent<TargetInfobulleBehaviour>();
				m_targetInfobulleGO.SetActive(value: false);
			}
			// Works as a toggle: a hidden marker is shown in front of the user and the buttons
			// unlock, while a visible marker is hidden by UnLockControls.
			if (!m_targetInfobulleGO.activeSelf)
			{
				m_targetInfobulleGO.SetActive(value: true);
				m_targetInfobulleBehaviour.MoveInFrontOfUser();
				LockControls();
			}
			else
			{
				UnLockControls();
			}
		}

		public virtual void LockControls()
		{
			m_savePosInputFieldLockButton.interactable = true;
			m_undoPosInputFieldLockButton.gameObject.SetActive(value: true);
		}

		public virtual void UnLockControls()
		{
			m_savePosInputFieldLockButton.interactable = false;
			m_undoPosInputFieldLockButton.gameObject.SetActive(value: false);
			// Hiding the marker here means the next click after ApplyPositionToObject shows it
			// again.
			if (m_targetInfobulleGO != null && m_targetInfobulleGO.activeSelf)
			{
				m_targetInfobulleGO.SetActive(value: false);
			}
		}

		public virtual void ApplyPositionToObject()
		{
			// The new state stays POINT_CLOUD_MODE unless the marker exists and is shown.
			AppState.PossibleStates newState = AppState.PossibleStates.POINT_CLOUD_MODE;
			if (m_targetInfobulleGO != null)
			{
				if (!m_targetInfobulleGO.activeSelf)
				{
					newState = AppState.PossibleStates.POINT_CLOUD_MODE;
				}
				else
				{
					newState = m_targetInfobulleBehaviour.ObjectPosibleNewState;
				}
			}
			// The config manager's coordinate change is applied first, and its result replaces the
			// stored value. The tooltip then saves the new state as a Teleport operation.
			m_currentPosText = GlobalManager.Instance.ConfigManager.ChangeToXZYCoordinateSystem(m_currentPosText);
			m_chapeauTransform.position = m_currentPosText;
			m_chapeauController.SetGizmoTransform(m_chapeauTransform.position);
			m_tooltip3D.SetNewLocationAppState(newState);
			m_tooltip3D.SaveCurrentState(Tooltip3D.SpecificOperation.Teleport);
			m_tooltip3D.RefreshInformation();
			// Only segmentation tooltips have a cloud transform to realign.
			SegmentationTooltip3D segmentationTooltip = m_tooltip3D as SegmentationTooltip3D;
			if (segmentationTooltip != null)
			{
				segmentationTooltip.UpdateCloudTransform();
			}
			UnLockControls();
		}
	}
}
