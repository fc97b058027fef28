/*
 * Extends the scaling gizmo of a segmentation object with a second handle on each rescale axis, so
 * each axis can be pulled from either end. ReplaceGizmo sizes each axis from the lossy scale of
 * the segmentation item's current envelope and recenters the gizmo on the object. It runs at
 * Start, after each scale update and on release. InitializeGizmoController must run before Start,
 * because ReplaceGizmo reads the segmentation item that it finds. While a rescale handle is held,
 * the handles of the other axes are hidden.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;
using Script.Segmentation;

namespace Script.Tools.InfobulleNova
{
	public class AdvancedGizmoController : GizmoController
	{
		[SerializeField]
		private GizmoPart m_xRescaleSecondHandle;

		[SerializeField]
		private GizmoPart m_yRescaleSecondHandle;

		[SerializeField]
		private GizmoPart m_zRescaleSecondHandle;

		private SegmentationItemBehaviour m_segmentationItem;

		protected override void Start()
		{
			base.Start();
			ReplaceGizmo();
			TryPlaceGizmoMiniatureInFrontOfPlayer();
		}

		public override void InitializeGizmoController(ObjectController cubeController, GizmoController myGizmoMiniature)
		{
			base.InitializeGizmoController(cubeController, myGizmoMiniature);
			m_segmentationItem = m_objectController.GetComponentInChildren<SegmentationItemBehaviour>();
		}

		public override void DetachFromHand(Hand mAttachedHand)
		{
			base.DetachFromHand(mAttachedHand);
			ReplaceGizmo(isGizmo: false);
		}

		public virtual void ReplaceGizmo(bool isGizmo = false)
		{
			// axisScale turns half the envelope size into gizmo-local units. For example, envelope
			// lossy x 4, gizmo lossy x 2 and local x 1 give 1/2 × 4 × 0.5 × 1 = 1. The axis parent
			// is stretched by that value, and its handles sit at its ±1 ends.
			Vector3 size = m_segmentationItem.CurrentEnvelope.transform.lossyScale;
			Vector3 myLocalScale = transform.localScale;
			Vector3 myScale = transform.lossyScale;
			ReplaceGizmoPart(m_xRescale, m_xRescaleSecondHandle, 1f / myScale.x * size.x * 0.5f * myLocalScale.x, isGizmo);
			ReplaceGizmoPart(m_yRescale, m_yRescaleSecondHandle, 1f / myScale.y * size.y * 0.5f * myLocalScale.y, isGizmo);
			ReplaceGizmoPart(m_zRescale, m_zRescaleSecondHandle, 1f / myScale.z * size.z * 0.5f * myLocalScale.z, isGizmo);
			transform.position = m_objectController.transform.position;
		}

		private void ReplaceGizmoPart(GizmoPart gizmoPart, GizmoPart secondGizmoPart, float axisScale, bool isGizmo = false)
		{
			float axeScaleRatio = 0.050000001f * transform.localScale.x;
			Transform parentTransform = gizmoPart.transform.parent;
			// When isGizmo is true the axis gets a fixed length of 0.3 instead of axisScale. Its
			// thickness is always 0.005.
			parentTransform.transform.localScale = new Vector3(0.005f, isGizmo ? 0.3f : axisScale, 0.005f);
			parentTransform.transform.localPosition = Vector3.zero;
			Transform firstTransform = gizmoPart.transform;
			Vector3 firstGizmoScale = firstTransform.localScale;
			Vector3 firstParentLossyScale = firstTransform.lossyScale;
			firstTransform.localPosition = new Vector3(0f, 1f, 0f);
			// Dividing by the handle's own lossy scale cancels the stretched parent. Each handle
			// ends up with a world scale of about 0.05 times the gizmo's local x on every axis,
			// whatever the axis length.
			firstTransform.localScale = new Vector3(firstGizmoScale.x / firstParentLossyScale.x * axeScaleRatio, firstGizmoScale.y / firstParentLossyScale.y * axeScaleRatio, firstGizmoScale.z / firstParentLossyScale.z * axeScaleRatio);
			Transform secondTransform = secondGizmoPart.transform;
			// The second handle mirrors the first at the opposite end and copies its scale.
			secondTransform.localPosition = new Vector3(0f, -1f, 0f);
			secondTransform.localScale = firstTransform.localScale;
		}

		public override void AttachToHand(Hand mAttachedHand, GizmoPart gizmoPart, bool isGizmoMiniature = false)
		{
			// The axis type is read before the base call. Each rescale case hides the other two
			// axes, their second handles and the uniform handle, so both ends of the held axis
			// stay visible.
			GizmoPart.AxisType axisType = gizmoPart.GetAxisType();
			base.AttachToHand(mAttachedHand, gizmoPart, isGizmoMiniature);
			switch (axisType)
			{
			case GizmoPart.AxisType.RescaleZBis:
			case GizmoPart.AxisType.RescaleZ:
				SetAxisActive(m_xRescale, m_xRescaleSecondHandle, active: false);
				SetAxisActive(m_yRescale, m_yRescaleSecondHandle, active: false);
				m_uniformeRescale.gameObject.SetActive(value: false);
				break;
			case GizmoPart.AxisType.RescaleYBis:
			case GizmoPart.AxisType.RescaleY:
				SetAxisActive(m_xRescale, m_xRescaleSecondHandle, active: false);
				SetAxisActive(m_zRescale, m_zRescaleSecondHandle, active: false);
				m_uniformeRescale.gameObject.SetActive(value: false);
				break;
			case GizmoPart.AxisType.RescaleXBis:
			case GizmoPart.AxisType.RescaleX:
				SetAxisActive(m_yRescale, m_yRescaleSecondHandle, active: false);
				SetAxisActive(m_zRescale, m_zRescaleSecondHandle, active: false);
				m_uniformeRescale.gameObject.SetActive(value: false);
				break;
			case GizmoPart.AxisType.UniformeScaling:
				SetAxisActive(m_xRescale, m_xRescaleSecondHandle, active: false);
				SetAxisActive(m_yRescale, m_yRescaleSecondHandle, active: false);
				SetAxisActive(m_zRescale, m_zRescaleSecondHandle, active: false);
				break;
			// Any other part, such as translation or rotation, hides only the second handles.
			default:
				m_xRescaleSecondHandle.gameObject.SetActive(value: false);
				m_yRescaleSecondHandle.gameObject.SetActive(value: false);
				m_zRescaleSecondHandle.gameObject.SetActive(value: false);
				break;
			}
		}

		private void SetAxisActive(GizmoPart gizmoPart, GizmoPart secondGizmoPart, bool active)
		{
			gizmoPart.gameObject.SetActive(active);
			secondGizmoPart.gameObject.SetActive(active);
			// Toggling the second handle's parent also shows or hides the stretched axis itself.
			secondGizmoPart.transform.parent.gameObject.SetActive(active);
		}

		protected override void InitializeMode()
		{
			base.InitializeMode();
			// All three axis pairs are shown only in Rescale mode.
			bool active = m_mode == Mode.Rescale;
			SetAxisActive(m_xRescale, m_xRescaleSecondHandle, active);
			SetAxisActive(m_yRescale, m_yRescaleSecondHandle, active);
			SetAxisActive(m_zRescale, m_zRescaleSecondHandle, active);
		}

		protected override void UpdateScaleGizmo()
		{
			base.UpdateScaleGizmo();
			// The axes are resized after each scale change so the handles keep following the
			// envelope.
			ReplaceGizmo();
		}
	}
}
