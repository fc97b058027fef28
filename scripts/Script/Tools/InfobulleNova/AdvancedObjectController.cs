/*
 * Turns a segmentation item's envelope into a gizmo-edited shape and adds a second rescale handle
 * per axis, which resizes the shape from the opposite face. Any of the four interface mode buttons
 * calls SwitchGizmoMode. It enters gizmo mode when any mode flag is on and leaves it otherwise.
 * Entering swaps the envelope to the gizmo material, disables its collider and removes its grab,
 * selection and UI-rescale components, and closing puts them back. AttachToHand records the start
 * position and scale that UpdateFreeScale uses to keep the opposite face fixed.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using Script.Segmentation;
using Script.Interaction.Tools;
using Script.Interaction.SelectionSystem;
using Script.General.Managers;
using Script.Interaction.UI;

namespace Script.Tools.InfobulleNova
{
	public class AdvancedObjectController : ObjectController
	{
		/// <summary>
		/// The Bis flags mark a drag on an axis's second handle. AttachToHand sets exactly one of
		/// them for such a drag and clears all three otherwise.
		/// </summary>
		[SerializeField]
		protected bool m_followXAxisBisRescale = true;

		[SerializeField]
		protected bool m_followYAxisBisRescale = true;

		[SerializeField]
		protected bool m_followZAxisBisRescale = true;

		private bool m_isGizmoMode;

		private Vector3 m_startPosition;

		private Vector3 m_startScale;

		private Material m_gizmoMaterial;

		private Material m_originalMaterial;

		private SegmentationItemBehaviour m_segmentationItem;

		public override void InitializeActions(InterfaceController interfaceController)
		{
			base.InitializeActions(interfaceController);
			m_interfaceController.OnTranslationClicked.AddListener(SwitchGizmoMode);
			m_interfaceController.OnRotationClicked.AddListener(SwitchGizmoMode);
			m_interfaceController.OnRescaleClicked.AddListener(SwitchGizmoMode);
			m_interfaceController.OnFreeClicked.AddListener(SwitchGizmoMode);
			// Fetched here so that EnterGizmoMode can swap it in.
			m_gizmoMaterial = GlobalManager.Instance.GetResources().gizmoMaterial;
		}

		private void SwitchGizmoMode()
		{
			if (m_isTranslationActivate || m_isRotationActivate || m_isRescaleActivate || m_isFreeActivate)
			{
				EnterGizmoMode();
			}
			else
			{
				CloseGizmoMode();
			}
		}

		private void EnterGizmoMode()
		{
			// The guard stops a repeated entry from overwriting the saved material with the gizmo
			// material.
			if (m_isGizmoMode)
			{
				return;
			}
			m_isGizmoMode = true;
			m_segmentationItem = base.transform.GetComponentInChildren<SegmentationItemBehaviour>();
			GameObject segmentationEnvelope = m_segmentationItem.CurrentEnvelope;
			// Spheres scale uniformly, cylinders by radius and cubes freely. Any other envelope
			// type keeps the current ScaleType.
			switch (m_segmentationItem.EnvelopeType)
			{
			case SegmentationItemBehaviour.SegmentationEnvelopeType.Sphere:
				ForceUniformScale = ScaleType.Uniform;
				break;
			case SegmentationItemBehaviour.SegmentationEnvelopeType.Cylinder:
				ForceUniformScale = ScaleType.Radius;
				break;
			case SegmentationItemBehaviour.SegmentationEnvelopeType.Cube:
				ForceUniformScale = ScaleType.Free;
				break;
			}
			// Renderer.material returns the renderer's own material instance. It is saved so that
			// CloseGizmoMode can put it back.
			m_originalMaterial = segmentationEnvelope.GetComponent<Renderer>().material;
			segmentationEnvelope.GetComponent<Renderer>().material = m_gizmoMaterial;
			// With the collider off and the components below removed, the envelope can be changed
			// only through the gizmo.
			segmentationEnvelope.GetComponent<Collider>().enabled = false;
			VSThrowable vsThrowable = m_segmentationItem.GetComponent<VSThrowable>();
			if ((bool)vsThrowable)
			{
				UnityEngine.Object.Destroy(vsThrowable);
			}
			DefaultSelectionnable defaultSelectionnable = m_segmentationItem.GetComponent<DefaultSelectionnable>();
			if ((bool)defaultSelectionnable)
			{
				UnityEngine.Object.Destroy(defaultSelectionnable);
			}
			RescalableWithUI rescalableWithUi = m_segmentationItem.GetComponent<RescalableWithUI>();
			if ((bool)rescalableWithUi)
			{
				UnityEngine.Object.Destroy(rescalableWithUi);
			}
		}

		public override void DestroyGizmo()
		{
			base.DestroyGizmo();
			CloseGizmoMode();
		}

		public void CloseGizmoMode()
		{
			if (!m_isGizmoMode)
			{
				return;
			}
			// If the item no longer exists, the method returns with gizmo mode still set.
			if (!m_segmentationItem)
			{
				return;
			}
			m_isGizmoMode = false;
			GameObject segmentationEnvelope = m_segmentationItem.CurrentEnvelope;
			segmentationEnvelope.GetComponent<Renderer>().material = m_originalMaterial;
			segmentationEnvelope.GetComponent<Collider>().enabled = true;
			// Components are added back only when missing, so they are never duplicated.
			if (!m_segmentationItem.GetComponent<DefaultSelectionnable>())
			{
				m_segmentationItem.gameObject.AddComponent<DefaultSelectionnable>();
			}
			VSThrowable vsThrowable = m_segmentationItem.GetComponent<VSThrowable>();
			if (!vsThrowable)
			{
				vsThrowable = m_segmentationItem.gameObject.AddComponent<VSThrowable>();
			}
			RescalableWithUI rescalableWithUi = m_segmentationItem.GetComponent<RescalableWithUI>();
			if (!rescalableWithUi)
			{
				rescalableWithUi = m_segmentationItem.gameObject.AddComponent<RescalableWithUI>();
			}
			// The throwable loses the DetachFromOtherHand flag, gets empty pick-up and detach
			// events, and returns to its original parent on release.
			if ((bool)vsThrowable)
			{
				vsThrowable.attachmentFlags &= ~Hand.AttachmentFlags.DetachFromOtherHand;
				vsThrowable.onPickUp = new HandEvent();
				vsThrowable.onDetachFromHand = new HandEvent();
				vsThrowable.restoreOriginalParent = true;
			}
			if ((bool)rescalableWithUi)
			{
				// Points the UI rescaler at the envelope rather than at the item.
				rescalableWithUi.SetResizeTarget(segmentationEnvelope);
			}
		}

		public override void AttachToHand(Hand hand, GizmoPart gizmoPart)
		{
			GizmoPart.AxisType axisType = gizmoPart.GetAxisType();
			// Captured before the base call starts the drag, because UpdateFreeScale offsets from
			// these values.
			m_startPosition = base.transform.localPosition;
			m_startScale = ObjectToScale.lossyScale;
			base.AttachToHand(hand, gizmoPart);
			switch (axisType)
			{
			case GizmoPart.AxisType.RescaleXBis:
			case GizmoPart.AxisType.RescaleYBis:
			case GizmoPart.AxisType.RescaleZBis:
				// A second-handle drag clears every translation, rotation, primary rescale and
				// uniform flag, so only one Bis flag drives the update.
				m_followXAxis = false;
				m_followYAxis = false;
				m_followZAxis = false;
				m_followXTorus = false;
				m_followYTorus = false;
				m_followZTorus = false;
				m_followXAxisRescale = false;
				m_followYAxisRescale = false;
				m_followZAxisRescale = false;
				m_uniformScale = false;
				m_followXAxisBisRescale = axisType == GizmoPart.AxisType.RescaleXBis;
				m_followYAxisBisRescale = axisType == GizmoPart.AxisType.RescaleYBis;
				m_followZAxisBisRescale = axisType == GizmoPart.AxisType.RescaleZBis;
				LastOperationViaGizmo = Tooltip3D.SpecificOperation.Scaling;
				break;
			default:
				m_followXAxisBisRescale = false;
				m_followYAxisBisRescale = false;
				m_followZAxisBisRescale = false;
				break;
			}
		}

		/// <summary>
		/// Drags on a second handle also count as rescaling.
		/// </summary>
		protected override bool isRescale()
		{
			return m_uniformScale || m_followXAxisRescale || m_followYAxisRescale || m_followZAxisRescale || m_followXAxisBisRescale || m_followYAxisBisRescale || m_followZAxisBisRescale;
		}

		protected override void UpdateRadiusScale(float scaleDelta)
		{
			Vector3 localScale = ObjectToScale.transform.localScale;
			// X and Y both set the radius. For example, local scale (1, 1, 2) with delta 1.5
			// becomes (1.5, 1.5, 2), capped at MAX_SCALE_VALUE. Z changes the height through
			// UpdateFreeScale.
			if (m_followXAxisRescale || m_followYAxisRescale || m_followXAxisBisRescale || m_followYAxisBisRescale)
			{
				float scaleX = Math.Min(localScale.x * scaleDelta, MAX_SCALE_VALUE);
				ObjectToScale.transform.localScale = new Vector3(scaleX, scaleX, localScale.z);
			}
			else if (m_followZAxisRescale || m_followZAxisBisRescale)
			{
				UpdateFreeScale(scaleDelta);
			}
		}

		protected override void UpdateFreeScale(float scaleDelta)
		{
			Vector3 size = ObjectToScale.localScale;
			Vector3 lossyScale = ObjectToScale.lossyScale;
			if (m_followXAxisRescale || m_followXAxisBisRescale)
			{
				// multiplyScale is 1 for the primary handle and -1 for the second handle, which
				// picks the face that stays put.
				int multiplyScale = ((!m_followXAxisRescale) ? (-1) : 1);
				float scaleX = Math.Min(size.x * scaleDelta, MAX_SCALE_VALUE);
				ObjectToScale.localScale = new Vector3(scaleX, size.y, size.z);
				// For the primary X handle with start lossy x 2 and a lossy x of 3 when read, the
				// position is start − right × 1 + right × 1.5. The object shifts 0.5 toward the
				// pulled side, and the face at start − 1 stays where it was.
				base.transform.localPosition = m_startPosition + base.transform.right * (-multiplyScale * (m_startScale.x * 0.5f)) + base.transform.right * (multiplyScale * (lossyScale.x * 0.5f));
			}
			else if (m_followYAxisRescale || m_followYAxisBisRescale)
			{
				// Y and Z repeat the X case along up and forward.
				int multiplyScale = ((!m_followYAxisRescale) ? (-1) : 1);
				float scaleY = Math.Min(size.y * scaleDelta, MAX_SCALE_VALUE);
				ObjectToScale.localScale = new Vector3(size.x, scaleY, size.z);
				base.transform.localPosition = m_startPosition + base.transform.up * (-multiplyScale * (m_startScale.y * 0.5f)) + base.transform.up * (multiplyScale * (lossyScale.y * 0.5f));
			}
			else if (m_followZAxisRescale || m_followZAxisBisRescale)
			{
				int multiplyScale = ((!m_followZAxisRescale) ? (-1) : 1);
				float scaleZ = Math.Min(size.z * scaleDelta, MAX_SCALE_VALUE);
				ObjectToScale.localScale = new Vector3(size.x, size.y, scaleZ);
				base.transform.localPosition = m_startPosition + base.transform.forward * (-multiplyScale * (m_startScale.z * 0.5f)) + base.transform.forward * (multiplyScale * (lossyScale.z * 0.5f));
			}
		}
	}
}
