/*
 * Links a resizable, grabbable clipping envelope (sphere, cube or cylinder) to a persisted
 * VsDeSegmentationItem record and to two segmenters, one for 3D models and one for the point
 * cloud. CreateEmptyShape must run first: it binds the record, copies its name and types,
 * subscribes to segmenter start and complete events, and registers the item with the
 * SegmentationManager. Reload then restores the pose and reruns the segmenters, and OnEndReload
 * restores the visibility flags. Visibility, display-type and transform changes are written back
 * into the record and reported through SaveChange. Isolation changes are broadcast through static
 * actions, so every item re-evaluates its own content visibility when any item enters or leaves
 * isolation.
 */
using System.Collections.Generic;
using System.Linq;
using Script._3DModelDisplay.VsImportItem;
using Script.General;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interaction.Tools;
using Script.Interaction.UI;
using Script.Interfaces;
using Script.PointCloudDisplay.Context;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using VS;
using static Script.General.AppState;
using static Script.General.Managers.GlobalManager;
using static Script.General.Managers.SessionManager;
using static Script.General.Managers.SessionManager.ActionType;
using Hand = Valve.VR.InteractionSystem.Hand;


namespace Script.Segmentation
{
	public class SegmentationItem : MonoBehaviour, IItemVignettable
	{
		public enum SegmentationDataType
		{
			None,
			Cloud,
			Model3D,
			Both
		}

		public enum SegmentationDisplayType
		{
			None,
			Isolation,
			Exclusion
		}

		public enum SegmentationEnvelopeType
		{
			Sphere,
			Cube,
			Cylinder
		}

		public Transform VisibleHolder => m_model3DSegmenter.VisibleHolder;
		public Transform HiddenHolder => m_model3DSegmenter.HiddenHolder;
		/// <summary>
		/// When there is no cloud segmentation this falls back to the type's default, so use
		/// HasScoringContext to tell the two cases apart.
		/// </summary>
		public ScoringContext GetScoringContext() => m_cloudSegmenter.ScoringContext ?? default;
		public bool HasScoringContext => m_cloudSegmenter.ScoringContext != null;
		public List<SegmentationModel3dGroupItem> Models3DGroups => m_model3DSegmenter.Models3DGroups;
		public SegmentationEnvelope Envelope => m_envelope;
		public bool Has3DModelSegmentation => Models3DGroups.Count > 0;
		public bool HasCloudSegmentation => m_cloudSegmenter.ScoringContext != null;
		/// <summary>
		/// True as soon as either the model groups list is non-empty or the cloud segmenter holds a
		/// scoring context.
		/// </summary>
		public bool IsSegmented => Has3DModelSegmentation || HasCloudSegmentation;
		public VsDeSegmentationItem VsDeSegmentationItem => m_vsDeSegmentationItem;
		public PointCloudHolder CloudHolder => m_cloudSegmenter.ScoringContext?.Holder;

		/// <summary>
		/// Reads true if either the envelope or any segmented content is active; setting it applies
		/// to both without saving and raises a single change event.
		/// </summary>
		public bool Visible
		{
			get
			{
				if (GetEnvelopeVisibility()) return true;
				if (GetContentVisibility()) return true;

				return false;
			}
			set
			{
				SetEnvelopeVisibility(value, false, false);
				SetContentVisibility(value, false);
				DispatchVisibilityChange();
			}
		}

		public void DispatchVisibilityChange() => OnVisibilityChange?.Invoke();

		/// <summary>
		/// The getter caches the RescalableWithUI lookup and reports interactable only while that
		/// component exists.
		/// </summary>
		public bool Interactable
		{
			get
			{
				if (!m_resizable) m_resizable = gameObject.GetComponent<RescalableWithUI>();
				return m_resizable != null;
			}
			set
			{
				// Enabling adds any missing selection, throw and resize components, so calling it
				// twice does not duplicate them.
				if (value)
				{
					if(!gameObject.GetComponent<DefaultSelectionnable>())
					{
						gameObject.gameObject.AddComponent<DefaultSelectionnable>();
					}

					var throwable = gameObject.GetComponent<VSThrowable>();
					if (!throwable) throwable = gameObject.gameObject.AddComponent<VSThrowable>();

					m_resizable = gameObject.GetComponent<RescalableWithUI>();
					if(!m_resizable) m_resizable = gameObject.gameObject.AddComponent<RescalableWithUI>();

					if (throwable != null)
					{
						// Clearing DetachFromOtherHand means grabbing with one hand does not
						// release the item from the other hand.
						throwable.attachmentFlags &= ~Hand.AttachmentFlags.DetachFromOtherHand;
						// Fresh HandEvent instances replace any listeners previously attached to
						// pick-up and detach.
						throwable.onPickUp = new HandEvent();
						throwable.onDetachFromHand = new HandEvent();
						throwable.restoreOriginalParent = true;
					}

					if (m_resizable != null)
					{
						// Resizing acts on the envelope representation, not on this transform;
						// SaveTransform stores the result as SegmentedScale.
						m_resizable.SetResizeTarget(m_envelope.Representation);
					}
				}
				else
				{

					var throwable = gameObject.GetComponent<VSThrowable>();
					if (throwable)
					{
						Destroy(throwable);
					}

					var defaultSelectable = gameObject.GetComponent<DefaultSelectionnable>();
					if (defaultSelectable)
					{
						Destroy(defaultSelectable);
					}

					var resizable = gameObject.GetComponent<RescalableWithUI>();
					if (resizable)
					{
						Destroy(resizable);
					}

					m_resizable = null;
				}
			}
		}

		public string Name
		{
			get => m_name;
			set
			{
				m_name = value;
				gameObject.name = m_name;
			}
		}

		public SegmentationEnvelopeType EnvelopeType
		{
			get => m_envelope.Type;
			set
			{
				// The resize target is reassigned after the shape change so that resizing follows
				// the current representation.
				m_envelope.ChangeEnvelope(value);
				if (m_resizable && m_envelope.Representation)
				{
					m_resizable.SetResizeTarget(m_envelope.Representation);
				}
			}
		}

		public SegmentationDataType DataType
		{
			get => m_dataType;
			// Writes the record first and casts the assigned value back, so the field and the
			// record hold the same number; this relies on both enums sharing numeric values.
			set => m_dataType = (SegmentationDataType)(m_vsDeSegmentationItem.DataType = (SegmentationItemBehaviour.SegmentationDataType)value);
		}

		public SegmentationDisplayType DisplayType
		{
			get => m_displayType;
			set
			{
				var previous = m_displayType;
				m_displayType = (SegmentationDisplayType)(m_vsDeSegmentationItem.DisplayType = (SegmentationItemBehaviour.SegmentationDisplayType)value);
				// The previous value is needed because leaving Isolation restores the global 3D
				// visibility and raises a different event than other transitions.
				UpdateDisplayState(previous);
				OnDisplayTypeChange?.Invoke();
			}
		}

		void Awake()
		{
			var globalManager = Instance;
			m_displayManager = globalManager.DisplayManager;
			m_sessionManager = globalManager.SessionManager;
		}

		void Start()
		{
			// OnIsolation and OnBackToNormalFromIsolation are static, so each live item's handler
			// runs whenever any item raises them.
			OnIsolation += OnIsolationClicked;
			OnBackToNormalFromIsolation += OnBackToNormalClicked;
			OnExclusion += OnBackToNormalClicked;
		}

		void OnSegmenterStart(SegmentationItem item) => OnStartItemSegmentation?.Invoke(item);
		void OnSegmenterComplete(SegmentationItem item) => OnCompleteItemSegmentation?.Invoke(item);

		/// <summary>
		/// Saves the pose, resets the global clip shader keywords to CLIP_NONE and unsubscribes
		/// every handler added in Start and CreateEmptyShape.
		/// </summary>
		void OnDestroy()
		{
			SaveTransform();
			Shader.DisableKeyword("CLIP_BOX");
			Shader.DisableKeyword("CLIP_SPHERE");
			Shader.DisableKeyword("CLIP_CYLINDER");
			Shader.EnableKeyword("CLIP_NONE");
			m_model3DSegmenter.OnStart -= OnSegmenterStart;
			m_model3DSegmenter.OnComplete -= OnSegmenterComplete;
			m_cloudSegmenter.OnStart -= OnSegmenterStart;
			m_cloudSegmenter.OnComplete -= OnSegmenterComplete;
			OnIsolation -= OnIsolationClicked;
			OnBackToNormalFromIsolation -= OnBackToNormalClicked;
			OnExclusion -= OnBackToNormalClicked;

			// During application quit the back-to-normal and destroyed events are not raised.
			if (m_isQuitting) return;

			// Broadcasting back-to-normal makes the remaining items recompute their content
			// visibility now that this item is gone.
			OnBackToNormalFromIsolation?.Invoke();
			OnDestroyed?.Invoke();
		}

		void OnApplicationQuit() => m_isQuitting = true;

		public void OnAttachedToHand(Hand hand)
		{
			// The grab time is kept for the short-click check in OnDetachedFromHand; the cloud is
			// reparented under this item so it moves with the envelope while held.
			m_timeOnAttached = Time.realtimeSinceStartupAsDouble;
#pragma warning disable S2255
			if (!HasCloudSegmentation) return;
			m_cloudParent = CloudHolder?.Main.parent;
			CloudHolder?.Main.SetParent(transform);
#pragma warning restore S2255
		}

		public void OnDetachedFromHand(Hand hand)
		{
#pragma warning disable S2255
			// Outside VR, a release less than 0.25 s after the grab is ignored entirely; for
			// example, grabbing at 10.0 s and releasing at 10.2 s saves nothing and leaves the
			// cloud parented here.
			if(!VSPlayer.Instance.IsVRMode() && (Time.realtimeSinceStartupAsDouble - m_timeOnAttached) < 0.25) return;
#pragma warning restore S2255
			SaveTransform();
			if (!HasCloudSegmentation) return;
			CloudHolder?.Main.SetParent(m_cloudParent);
		}

		public void DeleteModel3DSegmentation(SegmentationModel3dGroupItem fromModel)
		{
			foreach (var model3DSegmentationGroup in m_model3DSegmenter.Models3DGroups)
			{
				if (model3DSegmentationGroup == fromModel)
				{
					m_model3DSegmenter.Models3DGroups.Remove(model3DSegmentationGroup);
					Destroy(model3DSegmentationGroup.gameObject);
					// Returning right after Remove ends the foreach before the modified list is
					// enumerated again, which would throw.
					return;
				}
			}
		}

		public void DeleteModel3DSegmentation(VsImportItem target)
		{
			// Each group whose ImportItem equals the target is deleted through its vignette;
			// OnModelDestroyed fires even when nothing matched.
			foreach (var groupItem in Models3DGroups.Where(groupItem => Equals(groupItem.ImportItem, target)))
			{
				groupItem.Vignette.ConfirmDeleteTarget();
			}
			OnModelDestroyed?.Invoke();
		}

		public bool Model3DSegmentation() => m_model3DSegmenter.Segmentation();

		public bool CloudSegmentation() => m_cloudSegmenter.Segmentation();

		/// <summary>
		/// Clears both kinds of results, marks the record unsegmented and saves it, reactivates the
		/// object, then signals completion and model removal.
		/// </summary>
		public void DeleteAllInEnvelope()
		{
			m_model3DSegmenter.Destroy();
			if (CloudVignette)
			{
				CloudVignette.ConfirmDeleteTarget();
			}
			m_vsDeSegmentationItem.Segmented = 0;
			SaveChange();
			gameObject.SetActive(true);
			OnCompleteItemSegmentation?.Invoke(this);
			OnModelDestroyed?.Invoke();
		}

		public void CancelCloudSegmentation() => m_cloudSegmenter.Destroy();

		public void ShowModelOnKeyPlan()
		{
			// Moves the visible holder's hierarchy to the key-plan layer; HideModelOnKeyPlan moves
			// it back to the world layer, and both skip when there is no holder.
			var layer = LayerMask.NameToLayer("3D_Models_Keyplan");
			if (VisibleHolder) VS.Util.GameObjectUtil.ChangeLayerTo(VisibleHolder.gameObject, layer);
		}

		public void HideModelOnKeyPlan()
		{
			var layer = LayerMask.NameToLayer("3D_Models_World");
			if (VisibleHolder) VS.Util.GameObjectUtil.ChangeLayerTo(VisibleHolder.gameObject, layer);
		}

		public void OnEndReload()
		{
			// Force unconstraining
			DataType = m_dataType;

			// Force restore visibility state
			SetEnvelopeVisibility(VsDeSegmentationItem.EnvelopeVisible == 1, false, false);
			SetCloudVisibility(VsDeSegmentationItem.CloudVisible == 1, false);
			// Each group is redisplayed from its own stored flag without saving, so reload does
			// not emit change actions.
			foreach (var model in Models3DGroups)
			{
				model.Display(model.GetDisplay(), false);
			}

			DispatchVisibilityChange();
			// Re-adds the grab, select and resize components.
			Interactable = true;
		}

		/// <summary>
		/// Writes only the fields that moved beyond a tolerance (0.001 units for position and
		/// scales, 0.1° for rotation) and saves once if any did; a 0.0005 shift is neither recorded
		/// nor saved.
		/// </summary>
		public void SaveTransform()
		{
			// Does nothing before CreateEmptyShape has bound a record.
			if (m_vsDeSegmentationItem == null) return;

			var changesDetected = false;
			var selfTransform = transform;
			var position = selfTransform.position;
			var rotation = selfTransform.rotation;
			var localScale = selfTransform.localScale;
			// The envelope's world scale is stored so Reload can rebuild its local scale under a
			// possibly different parent scale.
			var globalScale = m_envelope.Representation.transform.lossyScale;

			if (Vector3.Distance(m_vsDeSegmentationItem.Position, position) >= 0.001f)
			{
				m_vsDeSegmentationItem.Position = transform.position;
				changesDetected = true;
			}

			if (Quaternion.Angle(m_vsDeSegmentationItem.Rotation, rotation) >= 0.1f)
			{
				m_vsDeSegmentationItem.Rotation = transform.rotation;
				changesDetected = true;
			}

			if (Vector3.Distance(m_vsDeSegmentationItem.Scale, localScale) >= 0.001f)
			{
				m_vsDeSegmentationItem.Scale = localScale;
				changesDetected = true;
			}

			if (Vector3.Distance(m_vsDeSegmentationItem.SegmentedScale, globalScale) >= 0.001f)
			{
				m_vsDeSegmentationItem.SegmentedScale = globalScale;
				changesDetected = true;
			}

			if (changesDetected)
			{
				SaveChange();
			}
		}

		public void SaveChange() => m_sessionManager.OnEditableUpdateSegmentation(m_vsDeSegmentationItem, ActionType.CHANGE);

		public void CreateEmptyShape(VsDeSegmentationItem data, bool save = true)
		{
			m_vsDeSegmentationItem = data;
			m_segmentationModelInfo = gameObject.AddComponent<SegmentationModelInfo>();
			m_segmentationModelInfo.Item = m_vsDeSegmentationItem;
			Name = m_vsDeSegmentationItem.Name;
			EnvelopeType = (SegmentationEnvelopeType)m_vsDeSegmentationItem.EnvelopeType;
			// A stored Isolation display type is loaded as None, and the field is set directly, so
			// loading neither isolates nor calls UpdateDisplayState.
			m_displayType = (SegmentationDisplayType)m_vsDeSegmentationItem.DisplayType == SegmentationDisplayType.Isolation ? SegmentationDisplayType.None : (SegmentationDisplayType)m_vsDeSegmentationItem.DisplayType;
			m_dataType = (SegmentationDataType)m_vsDeSegmentationItem.DataType;
			m_model3DSegmenter.OnStart += OnSegmenterStart;
			m_model3DSegmenter.OnComplete += OnSegmenterComplete;
			m_cloudSegmenter.OnStart += OnSegmenterStart;
			m_cloudSegmenter.OnComplete += OnSegmenterComplete;
			// Reload overwrites this with the state stored in the record.
			CurrentState = AppState.GetApplicationMode();
			Instance.SegmentationManager.AddSegmentationItem(this);

			if (save)
				m_sessionManager.OnEditableUpdateSegmentation(m_vsDeSegmentationItem, ActionType.ADD);
		}

		public void Reload()
		{
			// Reads the record bound by CreateEmptyShape, so it must be called after it.
			CurrentState = (PossibleStates) m_vsDeSegmentationItem.AppState;

			var selfTransform = transform;
			selfTransform.position = m_vsDeSegmentationItem.Position;
			selfTransform.rotation = m_vsDeSegmentationItem.Rotation;
			selfTransform.localScale = m_vsDeSegmentationItem.Scale;
			var localScale = m_envelope.Representation.transform.localScale;
			var globalScale = m_envelope.Representation.transform.lossyScale;
			// Multiplies the current local scale by the stored world scale and divides by the
			// current world scale; for example a local scale of 1, a parent scale of 2 (world
			// scale 2) and a stored 3 give 1 × 3 / 2 = 1.5, which yields a world scale of 3 again.
			localScale.Scale(m_vsDeSegmentationItem.SegmentedScale);
			m_envelope.Representation.transform.localScale = new Vector3(localScale.x/ globalScale.x, localScale.y / globalScale.y, localScale.z / globalScale.z);
			// Only records flagged as segmented rerun their segmenters; models are rebuilt first,
			// then the cloud.
			if (m_vsDeSegmentationItem.Segmented == 1)
			{
				switch ((SegmentationDataType)m_vsDeSegmentationItem.DataType)
				{
					case SegmentationDataType.Model3D:
					case SegmentationDataType.Both:
						m_model3DSegmenter.Reload();
						break;
				}
				switch ((SegmentationDataType)m_vsDeSegmentationItem.DataType)
				{
					case SegmentationDataType.Cloud:
					case SegmentationDataType.Both:
						// The cloud is resegmented from the pose it was segmented at, and the item
						// stays at that pose afterwards.
						transform.position = m_vsDeSegmentationItem.SegmentedPosition;
						transform.rotation = m_vsDeSegmentationItem.SegmentedRotation;
						m_cloudSegmenter.Reload();
						break;
				}
			}
		}

		/// <summary>
		/// Exclusion and None restore the global cloud unless some isolation is active. Leaving
		/// Isolation also restores 3D and broadcasts an event, while other transitions only
		/// recompute this item. Isolation hides both global layers and tells every item to show
		/// only isolated content. Exclusion or Isolation without any segmentation changes nothing.
		/// </summary>
		public void UpdateDisplayState(SegmentationDisplayType previous)
		{
			var notIsolationActive = !Instance.SegmentationManager.IsIsolationActive;

			if (m_displayType == SegmentationDisplayType.Exclusion && IsSegmented)
			{
				m_displayManager.SetPointCloudVisibility(notIsolationActive);
				if (previous == SegmentationDisplayType.Isolation)
				{
					m_displayManager.Set3dVisibility(notIsolationActive);
					// OnExclusion is per instance and, through Start's subscription, reaches this
					// item's own OnBackToNormalClicked.
					OnExclusion?.Invoke();
				}
				else
				{
					OnBackToNormalClicked();
				}
			}
			else if (m_displayType == SegmentationDisplayType.None)
			{
				m_displayManager.SetPointCloudVisibility(notIsolationActive);
				if (previous == SegmentationDisplayType.Isolation)
				{
					m_displayManager.Set3dVisibility(notIsolationActive);
					OnBackToNormalFromIsolation?.Invoke();
				}
				else
				{
					OnBackToNormalClicked();
				}
			}
			else if (m_displayType == SegmentationDisplayType.Isolation && IsSegmented)
			{
				m_displayManager.SetPointCloudVisibility(false);
				m_displayManager.Set3dVisibility(false);
				OnIsolation?.Invoke();
			}
		}
		
		void OnIsolationClicked()
		{
			// Under a broadcast isolation, only items whose own display type is Isolation keep
			// their content visible.
			var visible = m_displayType == SegmentationDisplayType.Isolation;
			SetContentVisibility(visible, true, false);
		}

		void OnBackToNormalClicked()
		{
			var notIsolationActive = !Instance.SegmentationManager.IsIsolationActive;
			// Unsegmented items stay visible; segmented ones show with None when no isolation is
			// active, or with Isolation while one is active. An Exclusion item is therefore always
			// hidden here.
			var visible = !IsSegmented || (m_displayType == SegmentationDisplayType.None && notIsolationActive) || (!notIsolationActive && m_displayType == SegmentationDisplayType.Isolation);
			SetContentVisibility(visible, true, false);
		}

		public bool GetContentVisibility()
		{
			// Content counts as visible if the cloud's main object is active in the hierarchy or
			// the visible model holder has any child.
			if (HasCloudSegmentation && CloudHolder.Main.gameObject.activeInHierarchy) return true;
			if (Has3DModelSegmentation && VisibleHolder.childCount > 0) return true;
			return false;
		}

		public void SetContentVisibility(bool value, bool dispatchVisibilityChange = true, bool saveChanges = true)
		{
			if (Has3DModelSegmentation)
			{
				// A missing visible holder returns before the cloud, the event and the save are
				// handled.
				if (!VisibleHolder) return;
				foreach (var model in m_model3DSegmenter.Models3DGroups)
				{
					model.Display(value, false);
				}
			}

			if (HasCloudSegmentation)
			{
				SetCloudVisibility(value, false);
			}

			if (dispatchVisibilityChange)
			{
				DispatchVisibilityChange();
			}

			if (saveChanges)
			{
				SaveChange();
			}
		}

		/// <summary>
		/// Unlike SetCloudVisibility, this dereferences CloudHolder without a null check, so call
		/// it only when HasCloudSegmentation is true.
		/// </summary>
		public bool GetCloudVisibility() => CloudHolder.Main.gameObject.activeInHierarchy;
		
		public void SetCloudVisibility(bool value, bool saveChanges = true)
		{
			CloudHolder?.Main.gameObject.SetActive(value);
			// The flag is recorded even when there is no cloud holder to toggle.
			m_vsDeSegmentationItem.CloudVisible = value ? (byte)1 : (byte)0;
			if (saveChanges)
			{
				SaveChange();
			}
		}

		public bool GetEnvelopeVisibility() => m_envelope.Representation.activeInHierarchy;
		
		public void SetEnvelopeVisibility(bool value, bool dispatchVisibilityChange = true, bool saveChanges = true)
		{
			m_envelope.Representation.SetActive(value);
			m_vsDeSegmentationItem.EnvelopeVisible = value ? (byte)1 : (byte)0;
			if (dispatchVisibilityChange)
			{
				DispatchVisibilityChange();
			}
			if (saveChanges)
			{
				SaveChange();
			}
		}
		
		/// <summary>
		/// Toggles the visible and hidden holders, where the final else covers the visible-only
		/// case, then passes the mode to every model group.
		/// </summary>
		public void SetVisibilityMode(UserManager.Visibility visibility)
		{
			if (UserManager.Visibility.Both == visibility)
			{
				VisibleHolder.gameObject.SetActive(true);
				HiddenHolder.gameObject.SetActive(true);
			}
			else if (UserManager.Visibility.HiddenOnly == visibility)
			{
				VisibleHolder.gameObject.SetActive(false);
				HiddenHolder.gameObject.SetActive(true);
			}
			// Visible only
			else
			{
				VisibleHolder.gameObject.SetActive(true);
				HiddenHolder.gameObject.SetActive(false);
			}

			foreach (var model3DGroupItem in Models3DGroups)
			{
				model3DGroupItem.SetVisibilityMode(visibility);
			}
		}

		public List<SegmentationModelVignette> ModelVignettes;
		/// <summary>
		/// DeleteAllInEnvelope deletes the cloud through this vignette.
		/// </summary>
		public SegmentationCloudVignette CloudVignette;

		public PossibleStates CurrentState;

		public UnityAction OnVisibilityChange;

		/// <summary>
		/// Private, so only items raise it, but every instance subscribes.
		/// </summary>
		static UnityAction OnIsolation;
		public UnityAction OnExclusion;
		public static UnityAction OnBackToNormalFromIsolation;

		public UnityAction OnDestroyed;
		public UnityAction OnModelDestroyed;
		public UnityAction OnDisplayTypeChange;

		public UnityAction<SegmentationItem> OnStartItemSegmentation;
		public UnityAction<SegmentationItem> OnCompleteItemSegmentation;

		[SerializeField]
		RescalableWithUI m_resizable;
		[SerializeField]
		SegmentationEnvelope m_envelope;
		[SerializeField]
		Model3dSegmenter m_model3DSegmenter;
		[SerializeField]
		CloudSegmenter m_cloudSegmenter;
		VsDeSegmentationItem m_vsDeSegmentationItem;
		
		string m_name;
		SegmentationModelInfo m_segmentationModelInfo;
		SegmentationDisplayType m_displayType;
		SegmentationDataType m_dataType = SegmentationDataType.None;
		DisplayManager m_displayManager;
		SessionManager m_sessionManager;
		/// <summary>
		/// Parent of the cloud's main object before a grab, restored on release.
		/// </summary>
		Transform m_cloudParent;

		bool m_isQuitting = false;

		double m_timeOnAttached = 0;
	}

}
