/*
 * Casts a ray each frame from a point set relative to the parent transform, draws it with the
 * LineRenderer and reacts to what it hits. A hit on a collider in the tooltip layer mask that is
 * tagged VR_HUD or VR_IHM is handled as UI hover and click messages and ends the frame's work.
 * Otherwise an async pick looks for a ModelItemInfo, highlights it on hover and may show an info
 * bubble. In Manipulation mode, starting the configured grab on a User or Formation item makes it
 * the grab target. Later frames take network control of it, then drag it along the ray until the
 * grab ends, which releases control and saves its transform. A short, quick press and release
 * opens a tooltip.
 */
using Script;
using Script._3DModelDisplay.VsImportItem;
using Script.Detection;
using Script.General.Managers;
using Script.Interaction.Tools;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Interaction.UI;
using Script.IHM.Desktop.Toolbar;
using Script.Network.Photon;
using Script.Tools.InfobulleNova;
using Script.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using VS.Util;

/// <summary>
/// A laser pointer for objects inside a Valve.Hand that needs to be enabled during when the object is held with it's related type(s) of grasp.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class LaserPointer : DetectionMeshLineRenderer
{
	[SerializeField]
	protected InfoBubbleDisplayer m_infoBubbleDisplayer;

	[SerializeField]
	protected GameObject m_hitSpherePointer;

	[SerializeField]
	protected PickingMask m_pickMask;

	[SerializeField]
	private Valve.VR.InteractionSystem.GrabTypes m_grabType;

	[SerializeField]
	private float m_maxDistance = 50f;

	[SerializeField]
	protected LayerMask m_hoveringTooltipLayerMask;

	/// <summary>
	/// Set to false by the desktop subclass. It picks between the picked world point and the mouse
	/// position for click detection, and it turns UI layer switching and hand messages on or off.
	/// </summary>
	protected bool m_isVRMode = true;

	/// <summary>
	/// Static, so every instance shares it; Start sets it from the "HUDOverlay" layer name, and
	/// LayerMask.NameToLayer gives -1 if no layer has that name.
	/// </summary>
	private static int s_overlayTooltipLayer;

	/// <summary>
	/// Layer of this object when Start runs; BackToStandardLayer returns the laser and hit sphere
	/// to it.
	/// </summary>
	private int m_standardLayer;

	/// <summary>
	/// UI object hovered on the previous frame, so begin and end hover messages are only sent when
	/// the hovered object changes.
	/// </summary>
	private GameObject m_lastTooltipUiHovered;

	protected LineRenderer lr;

	private ModelItemInfo m_lastHitObject;

	/// <summary>
	/// Authored first LineRenderer point. GetOrigin reads it as an offset along the parent's right,
	/// up and forward axes.
	/// </summary>
	private Vector3 m_initialLocalDisplacementToCenter;

	/// <summary>
	/// Holds the Time.time of the last press; on release it is subtracted from the current time to
	/// decide whether the press was a click.
	/// </summary>
	private float m_laserGrabDuration;
	/// <summary>
	/// Position at the last press: the picked world point in VR, the mouse position on desktop.
	/// </summary>
	private Vector3 m_laserGrabStartPosition;
	/// <summary>
	/// Distance from this transform to the picked point at grab start; it stays fixed while
	/// dragging.
	/// </summary>
	private float m_laserOriginDistance;
	/// <summary>
	/// Set when a grab starts over a User or Formation item; ReleaseObjectHeld clears it.
	/// </summary>
	private ModelItemInfo m_laserGrabTarget;
	protected UserManager m_userManager;

	/// <summary>
	/// Becomes true once network control is taken, so Update moves the object instead of trying to
	/// attach it again.
	/// </summary>
	private bool m_isObjectAttached;
	//state
	private ModelItemInfo m_previousLaserGrabTarget;
	/// <summary>
	/// Offset from the picked point to the moved transform at grab start, so the object keeps its
	/// place relative to the ray instead of snapping its pivot onto it.
	/// </summary>
	private Vector3 m_laserGrabbedDeltaPosition = Vector3.zero;

	/// <summary>
	/// Reads LineRenderer point 0 before the first Update overwrites it with a world position,
	/// which is the only moment it still holds the authored offset. The detection line renderer is
	/// assigned before base.Start so the base class can use it.
	/// </summary>
	protected override void Start()
	{
		lr = GetComponent<LineRenderer>();
		m_pickMask = new(PickingMask.PickingMode.All);
		m_standardLayer = gameObject.layer;
		s_overlayTooltipLayer = LayerMask.NameToLayer("HUDOverlay");
		m_initialLocalDisplacementToCenter = lr.GetPosition(0);
		m_userManager = GlobalManager.Instance.UserManager;
		m_lineRendererUsedForDetection = lr;
		base.Start();
    }

    /// <summary>
    /// Unity calls OnEnable before Start, so the LineRenderer is fetched here if needed before
    /// base.OnEnable uses it.
    /// </summary>
    protected override void OnEnable()
    {
        if (!lr)
        {
            lr = GetComponent<LineRenderer>();
			m_lineRendererUsedForDetection = lr;
        }
        base.OnEnable();
    }

    /// <summary>
    /// Turns the stored offset into world space along the parent's axes, without scale. For
    /// example, an offset of (0, 0, 0.1) puts the origin 0.1 units along the parent's forward axis.
    /// </summary>
    protected virtual Vector3 GetOrigin()
	{
		Transform handTransform = transform.parent;
		Vector3 rotatedDispalcement = handTransform.right * m_initialLocalDisplacementToCenter.x + handTransform.forward * m_initialLocalDisplacementToCenter.z + handTransform.up * m_initialLocalDisplacementToCenter.y;
		return handTransform.position + rotatedDispalcement;
	}

	protected virtual Vector3 GetDirection()
    {
		return transform.parent.forward;
    }

	/// <summary>
	/// async void: everything after the await on Picking.GetPickedPoint runs when that task
	/// completes.
	/// </summary>
	private async void Update()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}

		Vector3 origin = GetOrigin();
		if (lr)
		{
			// CheckIfDisplayToolTip and the hover tooltip check read point 0 back as the ray
			// origin, so it has to be current before they run.
			lr.SetPosition(0, origin);//the set of 0 is very important!
		}

		Vector3 direction = GetDirection();

		VSHand attachedHand = GetAttachedHand();
		bool hasAnAttachedHand = attachedHand;
        // Drag handling runs before any hover or pick early return, so a held object keeps
        // following the ray even while the ray is over UI. It only runs when the target is a
        // Model3DInfo.
        if (hasAnAttachedHand && m_userManager.CurrentInteractionMode == UserManager.InteractionMode.Manipulation && m_laserGrabTarget is Model3DInfo)
        {
			// When the grab ends the object is released. While the grab is held, the first frame
			// attaches the object and later frames move it.
			if (attachedHand.GetGrabEnding(m_grabType) == m_grabType)
			{
				ReleaseObjectHeld(attachedHand);
			}
			else if (attachedHand.IsGrabbingWithType(m_grabType) && m_laserGrabTarget)
            {
				if(!m_isObjectAttached)
				{
					AttachObject();
				}
				else
				{
					UpdateObjectHeld(direction);
				}
			}
		}


		// A UI hit takes precedence: it clears the model hover and skips picking for this frame.
		bool isHovering = CheckIfHoveringTooltip(origin, direction);
		if (isHovering)
		{
			if (m_lastHitObject)
			{
                TryUndisplayHoveringHighlight(m_lastHitObject);
			}
			m_lastHitObject = null;
			return;
		}

		// picking
		(Vector3 pickedPointInWorldCoord3DDum, Vector3 hitNormalInWorldCoord3DDum, Collider pickedCollider) = await Picking.GetPickedPoint(origin, direction, m_pickMask, m_maxDistance);

		// When nothing is picked, the line is drawn 5000 units out, the hit sphere is hidden and
		// all hover state is cleared.
		if (!pickedPointInWorldCoord3DDum.IsValid())
		{
			if (lr)
			{
				lr.SetPosition(1, GetOrigin() + direction * 5000);
			}
			if(m_hitSpherePointer)
			{
				m_hitSpherePointer.SetActive(false);
			}
			if (m_lastHitObject)
			{
                TryUndisplayHoveringHighlight(m_lastHitObject);
			}
			m_lastHitObject = null;
			m_infoBubbleDisplayer.HoveredModel = null;
			return;
		}

		if(m_hitSpherePointer)
		{
			m_hitSpherePointer.SetActive(true);
			m_hitSpherePointer.transform.position = pickedPointInWorldCoord3DDum;
		}

		if (lr)
		{
			lr.SetPosition(1, pickedPointInWorldCoord3DDum);
		}


		ModelItemInfo newHoveredModel = null;

		if (pickedCollider)
		{
			newHoveredModel = pickedCollider.GetComponent<ModelItemInfo>();//Le boxCollider est sur le parent de l'obj affich√© lors du lancement
		}

		// The collider can sit on a child, so the parent is searched for the ModelItemInfo next.
		if (newHoveredModel == null && pickedCollider.transform.parent)
		{
			newHoveredModel = pickedCollider.transform.parent.gameObject.GetComponent<ModelItemInfo>();
		}

		if (newHoveredModel == null)
		{
			m_infoBubbleDisplayer.HoveredModel = null;
			if (m_lastHitObject)
			{
                TryUndisplayHoveringHighlight(m_lastHitObject);
			}
			m_lastHitObject = null;
			return;
		}
		ModelItemInfo newModel = newHoveredModel;

		// Highlight and info bubble change only when the hovered model changes. The bubble's model
		// is set only when a hand holds the laser.
		if (m_lastHitObject != newModel)//gestion affichage de Highlight
        {
			if (m_lastHitObject != null)
			{
                TryUndisplayHoveringHighlight(m_lastHitObject);
            }
			if (hasAnAttachedHand)
			{
				m_infoBubbleDisplayer.HoveredModel = newModel;
			}
            newModel.TryDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Hovering);
		}

		if (hasAnAttachedHand
			&& m_infoBubbleDisplayer.CheckIfDisplayTooltipSurvol(m_isVRMode, pickedPointInWorldCoord3DDum, hitNormalInWorldCoord3DDum, newModel, lr.GetPosition(0))
			&& m_userManager.CurrentInteractionMode == UserManager.InteractionMode.Manipulation
			&& newModel.ImportItem != null)
        {

			VsImportItem.VSItemDataType dataType = newModel.ImportItem.ItemDataType;
            // Only User and Formation items can be grabbed with the laser.
            if (dataType == VsImportItem.VSItemDataType.User || dataType == VsImportItem.VSItemDataType.Formation)
            {
                if (attachedHand.GetGrabStarting(m_grabType) == m_grabType)
                {
                    m_laserGrabTarget = newModel;
					m_laserGrabDuration = Time.time;
                    m_laserGrabStartPosition = m_isVRMode ? pickedPointInWorldCoord3DDum : InputManager.Instance.MousePosition;
					m_laserOriginDistance = Vector3.Distance(pickedPointInWorldCoord3DDum, transform.position);
					// The delta is measured from the transform that will actually move, which is
					// the holder when gravity is used.
					m_laserGrabbedDeltaPosition = GetLaserTargetDependingOnGravity().position - pickedPointInWorldCoord3DDum;
				}
			}
		}


		// Every press records its time and position, not only grabs, so that click detection on
		// release works for both VR and mouse.
		if (hasAnAttachedHand && attachedHand.GetGrabStarting(m_grabType) == m_grabType || !m_isVRMode && InputManager.Instance.GetMouseButtonDown(0))
		{
			m_laserGrabDuration = Time.time;
			m_laserGrabStartPosition = m_isVRMode ? pickedPointInWorldCoord3DDum : InputManager.Instance.MousePosition;

		}

		if (hasAnAttachedHand && attachedHand.GetGrabEnding(m_grabType) == m_grabType || !m_isVRMode && InputManager.Instance.GetMouseButtonUp(0))
		{
			ReleaseObjectHeld(attachedHand);
			Vector3 currentPosition = m_isVRMode ? pickedPointInWorldCoord3DDum : InputManager.Instance.MousePosition;
			// A click is a release within 15 units of the press point and less than 0.2 s after
			// it. For example, pressing at t=3.00 and releasing at t=3.15 after moving 4 units
			// opens the tooltip. Units are world units in VR and mouse-position units on desktop.
			if(Vector3.Distance(m_laserGrabStartPosition, currentPosition) <= 15f && Time.time - m_laserGrabDuration < 0.2f)
            {
				CheckIfDisplayToolTip(pickedPointInWorldCoord3DDum, hitNormalInWorldCoord3DDum, newModel);
			}
				
			
		}

		// Stored so the next frame can detect a change of hovered model.
		m_lastHitObject = newHoveredModel;
	}

    /// <summary>
    /// Moves the object only if it has no networked model or the networked model is owned locally.
    /// For example, with a grab distance of 2, a forward direction and a delta of (0, 0.1, 0), the
    /// object sits 2 units ahead of this transform and 0.1 units up.
    /// </summary>
    private void UpdateObjectHeld(Vector3 direction)
    {
        if(m_laserGrabTarget.ImportItem == null 
			|| (m_laserGrabTarget.ImportItem.GetModel3DSerializable() == null || m_laserGrabTarget.ImportItem.GetModel3DSerializable().IsMine)
			)
		{
			Transform target = GetLaserTargetDependingOnGravity();
			target.position = (transform.position + direction.normalized * m_laserOriginDistance) +  m_laserGrabbedDeltaPosition;
		}
    }

	/// <summary>
	/// Runs once per new target. If the model cannot be found on the network, the method returns
	/// before recording the target, so the next frame tries again. The failure callback records the
	/// target, which stops further tries.
	/// </summary>
	private void AttachObject()
	{
        if (m_previousLaserGrabTarget != m_laserGrabTarget)
		{
			bool doesObjectExistsInNetwork = PhotonNetworkManager.Instance.PhotonNetworkHelper.TryToTakeControlOfModel(m_laserGrabTarget.ImportItem?.GetModel3DSerializable(), OnFailedTryToTakeControl);

			if (!doesObjectExistsInNetwork)
			{
				return;
			}
			m_isObjectAttached = true;
			GetLaserTargetDependingOnGravity().gameObject.SendMessage("OnAttachedToLaser", SendMessageOptions.DontRequireReceiver);
		}
		m_previousLaserGrabTarget = m_laserGrabTarget;
    }

	/// <summary>
	/// If the VsImportItem has an holder, then the Holder is holded rather than the item itself.
	/// </summary>
    private Transform GetLaserTargetDependingOnGravity()
    {
		VsImportItem laserTargetVsImportItem = m_laserGrabTarget.ImportItem;
		if (laserTargetVsImportItem == null || !laserTargetVsImportItem.UseGravity)
		{
			return m_laserGrabTarget.transform;
		}
		return m_laserGrabTarget.ImportItem.Holder.transform;
	}

    /// <summary>
    /// Reports that the model is already in use and marks this target as tried, so AttachObject
    /// does not retry it while it stays the target.
    /// </summary>
    private void OnFailedTryToTakeControl()
    {
        string notificationMessage = LocalizationUtil.GetLocalizedString("Infobulle Nova", "AlreadyUsed");
		NotificationManager.Get().CreateNotification(notificationMessage);
        m_previousLaserGrabTarget = m_laserGrabTarget;
        m_isObjectAttached = false;
    } 

    /// <summary>
    /// For a Model3DInfo, unlocks it, releases network control and saves its transform. Then it
    /// sends the detach message and resets all grab state, so the next grab attaches again from the
    /// start.
    /// </summary>
    private void ReleaseObjectHeld(Hand attachedHand)
	{
		if((m_laserGrabTarget as Model3DInfo) is Model3DInfo model3DInfo && model3DInfo)
		{
			PhotonNetworkManager.Instance.PhotonNetworkHelper.UnLockModel(model3DInfo.ImportItem.GetModel3DSerializable());
			PhotonNetworkManager.Instance.PhotonNetworkHelper.ReleaseControl(model3DInfo.ImportItem.GetModel3DSerializable());
			model3DInfo.CreateCurrentTransformStateAndChangeIt(saveChanges: true);
		}
		if (m_laserGrabTarget)
		{
			GetLaserTargetDependingOnGravity().gameObject.SendMessage("OnDetachedFromLaser", SendMessageOptions.DontRequireReceiver);
		}
		m_isObjectAttached = false;
		m_previousLaserGrabTarget = null;
        m_laserGrabTarget = null;
	}

    protected virtual bool CheckIfDisplayToolTip(Vector3 pickedPoint3DDumInWorldCoord, Vector3 hitNormal, ModelItemInfo iDisplayable)
	{
		Vector3 origin = lr.GetPosition(0);
		return m_infoBubbleDisplayer.CheckIfDisplayToolTip(m_isVRMode, GetAttachedHand(), pickedPoint3DDumInWorldCoord, hitNormal, iDisplayable, origin);
	}

    /// <summary>
    /// Raycasts only against the tooltip layer mask. A miss ends any previous UI hover. A hit
    /// without the VR_HUD or VR_IHM tag returns false and leaves the previous hover as it is.
    /// </summary>
    private bool CheckIfHoveringTooltip(Vector3 origin, Vector3 direction)
	{
        Ray ray = new Ray(origin, direction);
		bool didAnythingHitTooltipMask = Physics.Raycast(ray, out RaycastHit hit, m_maxDistance, m_hoveringTooltipLayerMask);

		if (!didAnythingHitTooltipMask || !hit.transform)
		{
			UnhighlightUiHovered();
			return false;
		}

		GameObject hitObject = hit.collider.gameObject;
		if (!hitObject.CompareTag("VR_HUD") && !hitObject.CompareTag("VR_IHM"))
		{
			return false;
		}

		VSHand attachedHand = GetAttachedHand();

		UiRaycastLaserInteractions(hitObject, attachedHand, hit);

		// HoveringTooltipUpdate is only sent in VR and only when a hand holds the laser.
		if (m_isVRMode && attachedHand)
		{
			hit.transform.SendMessage("HoveringTooltipUpdate", attachedHand, SendMessageOptions.DontRequireReceiver);
		}

		if (lr)
		{
			lr.SetPosition(1, hit.point);
		}

		if (m_hitSpherePointer)
		{
			m_hitSpherePointer.SetActive(true);
			m_hitSpherePointer.transform.position = hit.point;
		}

		return true;

	}

	/// <summary>
	/// In VR, restores the standard layer before ending the hover.
	/// </summary>
	private void UnhighlightUiHovered()
	{
		if (m_lastTooltipUiHovered)
		{
			if (m_isVRMode && gameObject.layer == s_overlayTooltipLayer)
			{
				BackToStandardLayer();
			}


			m_lastTooltipUiHovered.transform.SendMessage("OnRaycastHoverEnd", SendMessageOptions.DontRequireReceiver);
			m_lastTooltipUiHovered = null;
		}
	}


	/// <summary>
	/// Finds the hand whose attached object is this laser's parent, checking the right hand first;
	/// returns null if neither hand holds it.
	/// </summary>
	private VSHand GetAttachedHand()
	{
		VSHand leftHand = Script.VSPlayer.Instance.leftHand as VSHand;
		VSHand rightHand = Script.VSPlayer.Instance.rightHand as VSHand;
		VSHand attachedHand = null;

		if (rightHand && rightHand.currentAttachedObject == transform.parent.gameObject)
		{
			attachedHand = rightHand;
		}
		else if (leftHand && leftHand.currentAttachedObject == transform.parent.gameObject)
		{
			attachedHand = leftHand;
		}

		return attachedHand;
	}


	/// <summary>
	/// On desktop the right hand is always used. When the hovered UI object changes, Begin is sent
	/// to the new object before End is sent to the old one.
	/// </summary>
	private void UiRaycastLaserInteractions(GameObject hitObject, VSHand attachedHand, RaycastHit hit)
	{
		if (!m_isVRMode)
		{
			attachedHand = Script.VSPlayer.Instance.rightHand as VSHand;
		}
		if (hitObject != m_lastTooltipUiHovered)
		{
			var e = new PointerEventArgs();

			if (m_isVRMode)
			{

				int hitObjectLayer = hitObject.layer;
				int currentLayer = gameObject.layer;

				// Moves the laser and hit sphere onto the same layer as the hovered UI whenever
				// they differ.
				bool changeFromStandardToOverlay = hitObjectLayer == s_overlayTooltipLayer && currentLayer == m_standardLayer;
				bool changeFromOverlayToStandard = hitObjectLayer == m_standardLayer && currentLayer == s_overlayTooltipLayer;

				if (changeFromStandardToOverlay)
				{
					ChangeToOverlayLayer();
				}
				else if (changeFromOverlayToStandard)
				{
					BackToStandardLayer();
				}

				if (attachedHand)
				{
					e.fromInputSource = attachedHand.handType;
					e.distance = hit.distance;
					e.flags = 0;
					e.target = hit.collider.transform;
					e.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
					e.hitTexCoord = hit.textureCoord;
				}
			}
            
			HandRaycastForUI.RaycastStruct raycastStruct = new()
            {
                hand = attachedHand,
                e = e
            };

			hitObject.SendMessage("OnRaycastHoverBegin", raycastStruct, SendMessageOptions.DontRequireReceiver);
			if (m_lastTooltipUiHovered)
			{
				//Unhighlight from the object we were looking at.
				m_lastTooltipUiHovered.transform.SendMessage("OnRaycastHoverEnd", SendMessageOptions.DontRequireReceiver);
			}
			//And highlight all objects in this button.
			m_lastTooltipUiHovered = hitObject;
		}
		else
		{
			// Update events report a distance of 0, while begin and click events report the hit
			// distance.
			var e = new PointerEventArgs();

			if (m_isVRMode && attachedHand)
			{
				e.fromInputSource = attachedHand.handType;
				e.distance = 0;
				e.flags = 0;
				e.target = hit.collider.transform;
				e.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
				e.hitTexCoord = hit.textureCoord;
			}

			HandRaycastForUI.RaycastStruct raycastStruct = new()
			{
				hand = attachedHand,
				e = e
			};

			hitObject.SendMessage("OnRaycastHoverUpdate", raycastStruct, SendMessageOptions.DontRequireReceiver);
		}

		//detecting a click on UI
		if ((attachedHand && attachedHand.GetGrabEnding(m_grabType) == m_grabType) || (!m_isVRMode && InputManager.Instance.GetMouseButtonUp(0)))
		{
			var e = new PointerEventArgs();

			if (m_isVRMode)
			{
				e.fromInputSource = attachedHand.handType;
				e.distance = hit.distance;
				e.flags = 0;
				e.target = hit.collider.transform;
				e.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
				e.hitTexCoord = hit.textureCoord;
			}

			HandRaycastForUI.RaycastStruct raycastStruct = new()
			{
				hand = attachedHand,
				e = e
			};

			hitObject.SendMessage("OnRaycastHoverClick", raycastStruct, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void BackToStandardLayer()
	{
		gameObject.ChangeLayerTo(m_standardLayer, false);
		if(m_hitSpherePointer)
		{
			m_hitSpherePointer.ChangeLayerTo(m_standardLayer, false);
		}
	}

	private void ChangeToOverlayLayer()
	{
		gameObject.ChangeLayerTo(s_overlayTooltipLayer, false);

		if (m_hitSpherePointer)
		{
			m_hitSpherePointer.ChangeLayerTo(s_overlayTooltipLayer, false);
		}
	}

	private void TryUndisplayHoveringHighlight(ModelItemInfo lastHitObject)
	{
		if (lastHitObject)
		{
			lastHitObject.TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Hovering);
		}
	}

	/// <summary>
	/// Clears the model highlight and the UI hover so nothing stays highlighted after this object
	/// is destroyed.
	/// </summary>
	protected override void OnDestroy()
	{
		if(m_lastHitObject)
		{
			TryUndisplayHoveringHighlight(m_lastHitObject);
		}
		UnhighlightUiHovered();
		base.OnDestroy();
	}

    /// <summary>
    /// Also clears the info bubble's hovered model, so a disabled laser leaves no hover state
    /// behind.
    /// </summary>
    protected override void OnDisable()
	{
		if (m_lastHitObject)
		{
            TryUndisplayHoveringHighlight(m_lastHitObject);
		}
		m_lastHitObject = null;
		UnhighlightUiHovered();
        m_infoBubbleDisplayer.HoveredModel = null;
        base.OnDisable();
	}
}
