/*
 * Extends the SteamVR interaction Hand so one component drives grabbing, hovering and UI pointing
 * in VR, on a desktop with a mouse, and in power wall mode. In each Update the hand either
 * refreshes the tooltip of a held model or casts a cone (VR) or sphere (desktop) along its
 * pointing axis. That cast picks the best distant IJediable and decides whether the hand's UI
 * raycast is on. Grab queries are answered from the pinch and grip actions, the mouse button, or a
 * squeeze state fed by a pressure-sensor listener. Attachment either goes to the base hand or
 * reparents the object to a skeleton anchor found when the render model is initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Nova;
using Script.Avatars.Physics;
using Script.Avatars.SteamVrOverride;
using Script.CONFIGURATION;
using Script.General;
using Script.General.Managers;
using Script.Interaction;
using Script.Interaction.Nav.WristBracelet;
using Script.Interaction.SelectionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Interaction.UI;
using Script.Network.Photon;
using Script.Nova;
using Script.Tools.InfobulleNova;
using Script.UserMovement;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Events;
using WebSocketSharp;
using Script;
using UnityEngine.Serialization;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Script._3DModelDisplay.VsImportItem;
using Script.Avatars.SteamVrOverride;

using VS.Util;

namespace VS.Interaction
{
	/// <summary>
	/// Most overrides pick among three input sources in a fixed order: the mouse whenever
	/// noSteamVRFallbackCamera is set, then the pressure-derived m_squeezingState when
	/// m_isUsingPressureDetection is on, and otherwise the SteamVR boolean actions for handType.
	/// Hover state comes from two separate sources: hoveringInteractable from proximity checks and
	/// hoveringJediable from the distance cast.
	/// </summary>
	public class VSHand : Hand
	{


		#region ActionsAndData
		#endregion


		#region MemberVariables
		
		// For activating interactions with the new navigation using the raycast
		[SerializeField] private LayerMask m_raycastHoverMask;
		
		//custom attachment flag used to switch between attachment by parenting and been
		public const AttachmentFlags vsAttachmentFlag = AttachmentFlags.DetachOthers 
		                                                | AttachmentFlags.DetachFromOtherHand 
		                                                | AttachmentFlags.ParentToHand;
	

		// Do not use forceCurveProjection, use forceProjectionAxis instead
		[SerializeField] private Vector3 forceProjectionAxis = Vector3.right;
		/// <summary>
		/// Recomputed every Update before the cast runs. In VR it is forceProjectionAxis turned
		/// into world space by this transform; on desktop it is the unit direction from the desktop
		/// camera to the hand. ProjectTheForceLikeJedis reads it, so a cast before the first Update
		/// uses the Vector3.right default.
		/// </summary>
		private Vector3 m_forceProjectionAxisInWorldCoord = Vector3.right;
		private InputManager m_inputManager;
		//if true force debug and the controller display
		[SerializeField] private bool m_forceControllerDisplay = false;
		[SerializeField] private GameObject m_forceDebugGO;
		/// <summary>
		/// Widest radius of the VR cone cast, which reaches 20 units along the projection axis;
		/// desktop hands use a fixed 0.05 sphere instead.
		/// </summary>
		[SerializeField] private float m_raycastConeMaxRadius = 1.5f;
		[SerializeField] private bool ForceDebugMode = false;
		[SerializeField] [CanBeNull] private LineRenderer m_lr;
		[SerializeField] [CanBeNull] private HandRaycastForUI m_raycastForUI;
		private Camera m_playerCamera;
		/// <summary>
		/// Together with the minimum below, this bounds the hand-to-object distance at which a hit
		/// on the UI layer may enable the UI raycast. Both are compared against squared distances,
		/// so the defaults give a window of 0.0064 to 400 in squared units, that is 8 cm to 20 m.
		/// Desktop hands skip both checks.
		/// </summary>
		[SerializeField] private int m_distanceOfActivationForUI = 20;
		[SerializeField] private float m_minDistanceOfActivationForUI = 0.08f;
		private GameObject m_lastRaycastSelection;
		private bool m_errorMessageDisplayed;
		/// <summary>
		/// Pose coroutine recorded by SetHandPoseCoroutine. It is stored even when the hand was
		/// inactive and the coroutine never started, so StopHandPoseCoroutine still finds and
		/// clears it.
		/// </summary>
		private IEnumerator m_handPoseCoroutine;
		private IEnumerator m_switchHandPoseCoroutine;
		/// <summary>
		/// End action registered along with the last started pose coroutine; StopHandPoseCoroutine
		/// invokes it.
		/// </summary>
		private UnityAction m_onEndHoveringAction;
		/// <summary>
		/// Grip state that GetSqueezingStateViaPressureSensor derives from the analog squeeze axis.
		/// Down and Up are single-update edges, while UpdateDown and UpdateUp mean held and
		/// released. The initial value means released.
		/// </summary>
		private SqueezingState m_squeezingState = SqueezingState.UpdateUp;
		public bool m_isUsingPressureDetection = false;
		/// <summary>
		/// Axis threshold in the range 0 to 1. At the default 0.6, a squeeze reading of 0.65 counts
		/// as gripping and 0.55 does not.
		/// </summary>
		private float m_pressureTolerance = 0.6f;
		private bool m_pressureSensorWasSqueezed = false;
		[SerializeField] private bool m_blendToPoserOnAttached = true;
		private UserManager m_userManager;
		[Header("ReadyPlayerMe Avatars")]
		[SerializeField] private bool m_isUsingReadyPlayerMeHands = false;
		[SerializeField] private GameObject m_renderModelInstance;
		[SerializeField] private bool m_overrideHoveringUpdateMethod = false;
		/// <summary>
		/// Transform that the wrist bracelet and hand menu are parented to. It starts as this hand
		/// and is replaced by the avatar hand instance in InitializeSkeletonHand.
		/// </summary>
		[CanBeNull] private Transform m_refSkeletonHandTransform;
		/// <summary>
		/// Anchor read by VsAttachObject, VsHandFollowUpdate and the target pose overrides. Only
		/// InitializeSkeletonHand assigns it, so attaching through VsAttachObject needs that setup
		/// to have run.
		/// </summary>
		[CanBeNull] private Transform m_refHandAnchorTr;
		
		[Header("Wrist Bracelet")]
		[SerializeField] private WristBracelet m_wristBracelet;
		/// <summary>
		/// Fraction of hoverUpdateInterval spent sampling in UpdateHoveringEnumerator. With an
		/// interval of 0.1 s and the default 0.25, sampling lasts 0.025 s, which at a 0.02 s fixed
		/// step gives two samples.
		/// </summary>
		[Tooltip("The coefficient applied to the hoverUpdateInterval to get the time of enumeration for the new methode of getting the closest interactable. Should be between ")]
		[FormerlySerializedAs("m_minCoefficientForHoveringCalculatingTime")]
		[SerializeField] private float m_coefficientForHoveringCalculatingTime = 0.25f;
		/// <summary>
		/// Only ReInitializeControllerOnChange sets this back to true; while it is false,
		/// InitController only reshows the controller.
		/// </summary>
		private bool m_handNeedInit = true;
		[Obsolete] [SerializeField] private float m_distOfWristBraceletToWrist = 0.05f;
		/// <summary>
		/// Local offset of the hand menu from m_refSkeletonHandTransform: 5 cm along local Y and 5
		/// cm back along local Z by default.
		/// </summary>
		[SerializeField] private Vector3 m_localDistOfWristBraceletToWrist = new (0, 0.05f, -0.05f);
		/// <summary>
		/// Used in VR tooltip checks: the reference point sits this far from the hand toward the
		/// camera, 30 cm by default.
		/// </summary>
		private float m_distanceToHoverTooltip = 0.3f;
		/// <summary>
		/// Running UpdateHoveringEnumerator, if any. It is cleared when the enumerator finishes its
		/// sampling, when HoverLock stops it, and in desktop OnDisable.
		/// </summary>
		[CanBeNull] private IEnumerator m_currentHoveringCoroutine;
		
		[Header("Nova Menu")]
		[SerializeField] private NovaHandMenuController m_novaHandMenuController;
		private Vector3 m_novaWatchLocalScale;
		[SerializeField] private LayerMask m_modelLayerMask;
		[SerializeField] private InfoBubbleDisplayer m_infoBubbleDisplayer;
		[SerializeField] private HandTooltipDisplayer m_tooltipDisplayer;
		[SerializeField] private VsHandPhysics m_vsHandPhysics;
		[SerializeField] private NavigationHolder m_navigationHolder;
		[SerializeField] private bool m_isForDesktopUse;
		private Camera m_desktopCamera;
		private bool m_handIsInitialized;
		private SteamVR_Behaviour_Pose m_steamVRBehaviourPose;
		/// <summary>
		/// When false, both HandFollowUpdate and FixedUpdate skip their work, so neither the
		/// rendered hand pose nor the base fixed-step update runs.
		/// </summary>
		public bool IsHandFollowUpdateEnabled { get; set; } = true;
		
		/// <summary>
		/// Gate for enabling the UI raycast. Write it through AllowRaycastForUi so that clearing it
		/// also turns the raycast off.
		/// </summary>
		private bool m_allowRaycastForUi = true;
		private Transform m_handTransform;
		private Vector3 m_previousPosition;
		/// <summary>
		/// Three-slot ring of per-frame linear velocities sampled in power wall mode. Start fills
		/// it with zeros; Update writes at m_listCalculatedVelocityIndex, and
		/// GetCurrentCalculatedVelocityHandPowerWall averages it.
		/// </summary>
		private List<Vector3> m_listCalculatedVelocity = new();
		private int m_listCalculatedVelocityIndex = 0;
		private Quaternion m_previousRotation;
		/// <summary>
		/// Angular velocity in radians per second from the last frame's rotation change; computed
		/// in power wall mode only.
		/// </summary>
		private Vector3 m_calculatedAngularVelocity;
		#endregion


		#region Getters

		public IJediable CurrentHoveringJediable { get; protected set; }
		public SteamVR_Skeleton_Poser HoveringPoser { get; set; }
		public GameObject HoveredGameObject { get; set; }

		public HandTooltipDisplayer TooltipDisplayer
		{
			get { return m_tooltipDisplayer; }
		}

		public VsHandPhysics VsHandPhysics
		{
			get { return m_vsHandPhysics; }
		}

		public bool BlendToPoserOnAttach
		{
			get { return m_blendToPoserOnAttached; }
		}

		public GameObject RenderModelInstance
		{
			get { return m_renderModelInstance; }
			set { m_renderModelInstance = value; }
		}

		/// <summary>
		/// Tolerance for activation of trigger box when using squeeze behaviour of index controllers
		/// Needs to be between 0 and 1
		/// </summary>
		public float PressureTolerance
		{
			get
			{
				return m_pressureTolerance;
			}
			set
			{
				m_pressureTolerance = value;
			}
		}
		
		/// <summary>
		/// To handle switching of GO to attach when not attached to hand but hovering object
		/// </summary>
		public GameObject SelectedButNotAttachedObject { get; set; }

		public NavigationHolder NavigationHolder
		{
			get { return m_navigationHolder; }
			private set { m_navigationHolder = value; }
		}

		/// <summary>
		/// Returns null while the UI raycast component is disabled, so callers can test it like a
		/// bool. Update uses this to suppress model tooltips while the UI ray is active.
		/// m_raycastForUI must be assigned.
		/// </summary>
		public HandRaycastForUI ActiveRaycastForUI
		{
			get
			{
				if (!m_raycastForUI.enabled)
				{
					return null;
				}

				return m_raycastForUI;
			}
		}

		public HandRaycastForUI RaycastForUI
		{
			get { return m_raycastForUI; }
		}

		public bool AllowRaycastForUi
		{
			get
			{
				return m_allowRaycastForUi;
			}
			// Turning the flag off disables the UI raycast at once. Turning it on from off, while
			// an interactable is hovered and nothing is attached, runs the cast immediately
			// instead of waiting for the next Update.
			set
			{
				if (m_raycastForUI.enabled && !value)
				{
					m_raycastForUI.enabled = false;
				}
				
				bool lastValue = m_allowRaycastForUi;
				m_allowRaycastForUi = value;
				if (!lastValue && m_allowRaycastForUi && hoveringInteractable && AttachedObjects.Count == 0)
				{
					ProjectTheForceLikeJedis();
				}
			}
		}

		/// <summary>
		/// True when the render model shows the controller by default or m_forceControllerDisplay
		/// forces it; InitController reads it to decide whether to reshow the controller.
		/// </summary>
		public bool DisplayController => mainRenderModel.displayControllerByDefault || m_forceControllerDisplay;
		
		public PhotonNetworkHand PhotonNetworkHand { get; set; }

		/// <summary>
		/// At play time writes go through the base setter. In the editor the backing field is
		/// written directly, so no hover messages are sent outside play mode.
		/// </summary>
		public override Interactable hoveringInteractable {
			get
			{
				return base.hoveringInteractable;
			}
			set
			{
				if (Application.isPlaying)
				{
					base.hoveringInteractable = value;
				}
				else
				{
					_hoveringInteractable = value;
				}
			}
		}
		#endregion

		
		#region LocalTypes
		
		/// <summary>
		/// Declaration for hand object (watch mostly)
		/// </summary>
		[Serializable]
		public struct HandObject
		{
			public SteamVR_Input_Sources HandSource;
			public HandObjectsType HandObjectType;
			public GameObject HandObjectRef;

			/// <summary>
			/// Returns the associated gameObject for the hand.
			/// Current behaviour only returns the NavigationHolder of the given hand
			/// used for navigation
			/// </summary>
			/// <param name="handObjectType"></param>
			/// <param name="handType"></param>
			/// <returns></returns>
			public GameObject GetObjectRef(HandObjectsType handObjectType, SteamVR_Input_Sources handType)
			{
				// Outside VR no hand object exists, so null is returned. Only Watch is handled:
				// the method returns the GameObject of the NavigationHolder under VSPlayer's left
				// or right hand. Any other source, or a hand without a NavigationHolder, yields
				// null.
				if (!VSPlayer.Instance.IsVRMode())
				{
					return null;
				}
				
				GameObject gam = null;
				if(handObjectType == HandObjectsType.Watch)
				{
					NavigationHolder navigationHolderTemp = null;
					if(handType == SteamVR_Input_Sources.LeftHand)
					{
						navigationHolderTemp = VSPlayer.Instance.leftHand.GetComponentInChildren<NavigationHolder>();
					}
					else if(handType == SteamVR_Input_Sources.RightHand)
					{
						navigationHolderTemp = VSPlayer.Instance.rightHand.GetComponentInChildren<NavigationHolder>();
					}

					if (navigationHolderTemp)
					{
						gam = navigationHolderTemp.gameObject;
					}
				}
				return gam;
			}
		}
		
		[Serializable]
		public enum HandObjectsType
		{
			Watch = 0
		}

		private enum SqueezingState
		{
			Down = 0,
			Up = 1,
			UpdateDown = 2,
			UpdateUp = 3
		}

		/// <summary>
		/// Mutable pair so that CalculateBetterJediable can write each candidate's score in place
		/// and return the winning entry.
		/// </summary>
		private class JediableScore
		{
			public IJediable jediable;
			public float score;
		}

		/// <summary>
		/// Declaration des actions
		/// </summary>
		[Serializable]
		public struct HandAction
		{
			public SteamVR_Input_Sources m_source;
			public SteamVR_Action_Boolean m_action;
		}
		#endregion

		#region HoveringThings

		/// <summary>
		/// Distance-hover target chosen by the cone cast. Assigning it is the path that sends the
		/// force-hover messages: OnForceHoverEnd goes to the old target's object and
		/// OnParentForceHoverEnd down this hand's hierarchy. Then OnForceHoverBegin goes to the new
		/// target, and OnParentForceHoverBegin is sent only when nothing is attached. Reassigning
		/// the same value does nothing.
		/// </summary>
		private IJediable hoveringJediable
		{
			get
			{
				// The underlying object can be destroyed without us getting a chance to Unset it, so do a null check via UnityEngine.Object
				if (CurrentHoveringJediable != null && CurrentHoveringJediable.IsDestroyed())
				{
					CurrentHoveringJediable = null;
				}

				return CurrentHoveringJediable;
			}
			set
			{
				IJediable prevJediable;
				// The compare-and-swap happens under the lock; the messages are sent after the
				// lock is released.
				lock (this)
				{
					prevJediable = this.CurrentHoveringJediable;
					if (prevJediable == value)
					{
						return;
					}

					CurrentHoveringJediable = value;
				}

				// A destroyed previous target gets no end message, since it has no object left to
				// receive one.
				if (prevJediable != null && !prevJediable.IsDestroyed())
				{
					GameObject prevGameObject = prevJediable.gameObject;
					if (prevGameObject)
					{
						if (spewDebugText)
						{
							HandDebugLog("ForceHoverEnd " + prevJediable);
						}

						prevGameObject.SendMessage("OnForceHoverEnd", this, SendMessageOptions.DontRequireReceiver);
						if (prevJediable != null)
						{
							BroadcastMessage("OnParentForceHoverEnd", prevJediable, SendMessageOptions.DontRequireReceiver);
						}
					}
				}

				if (value != null && value.gameObject)
				{
					if (spewDebugText)
					{
						HandDebugLog("ForceHoverBegin " + value.gameObject);
					}

					value.gameObject.SendMessage("OnForceHoverBegin", this, SendMessageOptions.DontRequireReceiver);
					if (value != null && !currentAttachedObject)
					{
						BroadcastMessage("OnParentForceHoverBegin", this, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}

		/// <summary>
		/// Hand private onCollision function, used for jediable thing to work
		/// </summary>
		/// <param name="other"></param>
		public void OnParentHandHoverBegin(Interactable other)
		{
			// Acts only when the interactable the hand now touches is also the one being
			// force-hovered. Once that object reaches the hand, the distance hover is dropped. If
			// grip is held, the object is attached at once, using the Throwable's own flags when
			// it has one, otherwise vsAttachmentFlag plus SnapOnAttach.
			if (other != hoveringInteractable || hoveringJediable == null || !hoveringJediable.gameObject)
			{
				return;
			}
			
			if (other.gameObject == hoveringJediable.gameObject)
			{
				hoveringJediable = null;
				
				//if grabbing, grab it too
				if (IsGrabbingWithType(GrabTypes.Grip))
				{
					Throwable t = other.gameObject.GetComponent<Throwable>();
					if (t)
					{
						AttachObject(other.gameObject, GrabTypes.Grip, t.attachmentFlags);
					}
					else
					{
						AttachObject(other.gameObject, GrabTypes.Grip, vsAttachmentFlag | AttachmentFlags.SnapOnAttach);
					}
				}
			}
		}


		/// <summary>
		/// Update hand and ui stuff
		/// Don't cocerned by steamVR Inputs
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			// Until a skeleton hand is set up, the wrist and menu placement reference is this hand
			// itself.
			m_refSkeletonHandTransform = transform;
			m_desktopCamera = noSteamVRFallbackCamera;
			m_userManager = GlobalManager.Instance.UserManager;
			// Desktop hands stop here after linking the navigation holder. The input manager, the
			// grab actions, m_playerCamera and the menu references are therefore not assigned here
			// for them, and their grab queries take the mouse branch.
			if(m_isForDesktopUse)
			{
				if (NavigationHolder)
				{
					NavigationHolder.Hand = this;
				}
				return;
			}

			m_inputManager = FindObjectOfType<InputManager>();

			if(m_forceDebugGO)
				m_lr = m_forceDebugGO.GetComponent<LineRenderer>();
			
			// The hand's pinch and grip actions are replaced by the InputManager's, so every grab
			// query below reads those bindings. This requires an InputManager in the scene.
			grabPinchAction = m_inputManager.Grab;
			grabGripAction = m_inputManager.GrabGrip;
			
			m_playerCamera = VSPlayer.Instance.GetMainVrCamera();

			if (!NavigationHolder)
			{
				NavigationHolder = GetComponent<NavigationHolder>();
			}

			if (NavigationHolder)
			{
				NavigationHolder.Hand = this;
			}

			if (!HoveringPoser)
			{
				HoveringPoser = GetComponent<SteamVR_Skeleton_Poser>();
			}

			if (!m_wristBracelet)
			{
				m_wristBracelet = GetComponentInChildren<WristBracelet>();
			}

			if (!m_novaHandMenuController)
			{
				m_novaHandMenuController = GetComponentInChildren<NovaHandMenuController>();
			}

			// Records the menu's authored scale before any reparenting, so
			// SetNovaHandMenuPositionAndRotationBasedOnSkeleton can restore it. In VR a hand menu
			// controller must exist by this point.
			m_novaWatchLocalScale = m_novaHandMenuController.transform.localScale;

		}

		/// <summary>
		/// Initialization of velocity calculation references
		/// </summary>
		protected override IEnumerator Start()
		{
			// Seeds three zero samples so the power wall ring buffer is full from the start and
			// its average begins at zero. The count of three matches the index wrap in Update.
			for (int i = 0; i < 3; i++)
			{
				m_listCalculatedVelocity.Add(Vector3.zero);
			}
			m_handTransform = transform;
			m_previousPosition = m_handTransform.position;
			m_previousRotation = m_handTransform.rotation;

			// These static VSPlayer subscriptions are removed in OnDestroy; otherwise the player
			// events would keep calling into destroyed hands.
			VSPlayer.BeforeSwitchingToVr += BeforePlacingHeadset;
			VSPlayer.BeforeSwitchingToDesktop += BeforeRemovingHeadset;

			return base.Start();
		}

		/// <summary>
		/// Before leaving VR the hand ends the distance hover and drops any held object. It also
		/// moves both watches back under this hand's root, so they no longer follow the skeleton
		/// transforms.
		/// </summary>
		private void BeforeRemovingHeadset()
		{
			// Only the message is sent here; hoveringJediable itself keeps its value.
			hoveringJediable?.gameObject.SendMessage("OnForceHoverEnd", this, SendMessageOptions.DontRequireReceiver);
			if (currentAttachedObject)
			{
				DetachObject(currentAttachedObject);
			}
			
			applicationLostFocusObject.SetActive(false);
			ResetWatch();
			ResetNovaWatch();
		}

		private void BeforePlacingHeadset()
		{
			if (currentAttachedObject)
			{
				DetachObject(currentAttachedObject);
			}

			applicationLostFocusObject.SetActive(false);
		}

		/// <summary>
		/// Update hand and ui stuff
		/// Don't cocerned by steamVR Inputs
		/// </summary>
		protected override void Update()
		{
			if(m_isForDesktopUse)
			{
				noSteamVRFallbackCamera = VSPlayer.Instance.GetCurrentDesktopCamera();
			}
			base.Update();
			
			// Power wall mode has no tracked velocity here, so one is derived by finite
			// difference. Example: moving 0.02 m in a 0.02 s frame stores 1 m/s in the current
			// slot; the index then steps 0, 1, 2, 0.
			if (InputManager.IsPowerWallMode())
			{
				Vector3 tempCurrentPos = m_handTransform.position;
				m_listCalculatedVelocity[m_listCalculatedVelocityIndex] = (tempCurrentPos - m_previousPosition) / Time.deltaTime;
				m_listCalculatedVelocityIndex++;
				if (m_listCalculatedVelocityIndex > 2)
				{
					m_listCalculatedVelocityIndex = 0;
				}

				m_previousPosition = tempCurrentPos;

				Quaternion tempCurrentRotation = m_handTransform.rotation;
				// Rotation since the last frame, as a delta quaternion. ToAngleAxis gives degrees,
				// so a 9 degree turn in 0.02 s becomes 0.157 rad / 0.02 s, about 7.85 rad/s about
				// the axis.
				Quaternion rotationQuaternion = tempCurrentRotation * Quaternion.Inverse(m_previousRotation);
				rotationQuaternion.ToAngleAxis(out float angle, out Vector3 axis);
				m_calculatedAngularVelocity = axis * (angle * Mathf.Deg2Rad) / Time.deltaTime;

				m_previousRotation = tempCurrentRotation;
			}

			// While something is held, no cast runs this frame. Only the tooltip is refreshed, and
			// only in Manipulation mode, for the held model itself, while the UI ray is off.
			if (currentAttachedObject)
			{
				if (m_userManager.CurrentInteractionMode == UserManager.InteractionMode.Manipulation && m_infoBubbleDisplayer && m_infoBubbleDisplayer.HoveredModel
					&& m_infoBubbleDisplayer.HoveredModel.gameObject == currentAttachedObject && !ActiveRaycastForUI)
				{
					TryDisplayToolTip();
				}

				return;
			}
			else
			{
				if (m_infoBubbleDisplayer && m_infoBubbleDisplayer.HoveredModel && !ActiveRaycastForUI)
				{
					TryDisplayToolTip();
				}
			}

			// Forward is only a default. In desktop mode this becomes the camera-to-hand
			// direction, which also serves as the projection axis.
			Vector3 currentHandOriginWorldSpace = Vector3.forward;
			if(m_isForDesktopUse)
			{
				m_desktopCamera = VSPlayer.Instance.GetCurrentDesktopCamera();
				currentHandOriginWorldSpace = (transform.position - m_desktopCamera.transform.position).normalized;
				m_forceProjectionAxisInWorldCoord = currentHandOriginWorldSpace;
			}
			else
			{
				m_forceProjectionAxisInWorldCoord = transform.TransformDirection(forceProjectionAxis);
			}

			// Must come after the axis update so the cast uses this frame's direction.
			CreateOrDestroyRaycast();

			if(!m_isForDesktopUse)
			{
				// Draws the projection axis 5 units long. VR hands need m_forceDebugGO assigned,
				// since both branches use it, and debug mode also needs m_lr.
				if (ForceDebugMode)
				{
					m_forceDebugGO.SetActive(true);
					m_lr.SetPositions(new [] {transform.position, transform.position + m_forceProjectionAxisInWorldCoord * 5f });
					m_lr.SetWidth(0.008f, 0.008f);
				}
				else
				{
					m_forceDebugGO.SetActive(false);
				}
			}
			
			// RayDirection is local to the UI raycast's transform. On desktop the world
			// camera-to-hand direction is converted into that space; in VR the hand-local
			// forceProjectionAxis is passed unchanged.
			if (m_raycastForUI.enabled)
			{
				if(m_isForDesktopUse)
				{
					m_raycastForUI.RayDirection = m_raycastForUI.transform.InverseTransformDirection(currentHandOriginWorldSpace);
				}
				else
				{
					m_raycastForUI.RayDirection = forceProjectionAxis;
				}
			}

			// The target receives a ForceHoverUpdate every frame while it stays hovered and the
			// hand is empty.
			if (!m_isForDesktopUse && hoveringJediable != null && !hoveringJediable.IsDestroyed() && !currentAttachedObject)
			{
				hoveringJediable.gameObject.SendMessage("ForceHoverUpdate", this, SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// Both checks get the same arguments: the first tests hovering over a tooltip's bounds,
		/// the second shows the tooltip itself. The direction points from the hand to the camera.
		/// In VR the reference point lies m_distanceToHoverTooltip along it, 30 cm toward the
		/// viewer by default; on desktop it is the camera position.
		/// </summary>
		private void TryDisplayToolTip()
		{
			Vector3 handPosition = transform.position;
			bool isVRMode = VSPlayer.Instance.IsVRMode();
			Transform mainVrCamera = VSPlayer.Instance.GetCurrentCameraTransform();
			Vector3 cameraPosition = mainVrCamera.position;

			Vector3 normalizedPlayerCameraToHand = (cameraPosition - handPosition).normalized;

			// Replace camera position by the point 10cm around with the distance, to check if they hover the tooltip frontiers
			m_infoBubbleDisplayer.CheckIfDisplayTooltipSurvol(isVRMode, handPosition, normalizedPlayerCameraToHand,
				m_infoBubbleDisplayer.HoveredModel, isVRMode ? handPosition + normalizedPlayerCameraToHand * m_distanceToHoverTooltip : cameraPosition);
			
			m_infoBubbleDisplayer.CheckIfDisplayToolTip(isVRMode, this, handPosition, normalizedPlayerCameraToHand,
				m_infoBubbleDisplayer.HoveredModel, isVRMode ? handPosition + normalizedPlayerCameraToHand * m_distanceToHoverTooltip : cameraPosition);
		}

		/// <summary>
		/// Returns whether the hand is over an editable model, and moves the info bubble's hover
		/// highlight to that model. In VR it needs finger-joint hovering and a visible hand; on
		/// desktop, hovering the toolbar or its tool panel blocks it. While something is held, the
		/// result only says whether the held object is the hovered model, with no new search.
		/// </summary>
		private bool HoveringModel()
		{
			VSPlayer playerInstance = VSPlayer.Instance;
			
			bool isVRMode = playerInstance.IsVRMode();
			if (isVRMode)
			{
				if (!useFingerJointHover || mainRenderModel == null || !mainRenderModel.IsHandVisible())
				{
					return false;
				}
			}
			else
			{
				if (playerInstance.GetDesktopToolbar().IsHoveringToolPanel 
					|| playerInstance.GetDesktopToolbar().IsHovering)
				{
					return false;
				}
			}
			
			if (currentAttachedObject)
			{
				if (m_infoBubbleDisplayer && m_infoBubbleDisplayer.HoveredModel
				    && currentAttachedObject == m_infoBubbleDisplayer.HoveredModel.gameObject)
				{
					return true;
				}

				return false;
			}
			
			// Overlaps at the hover bone (VR) or the hand position (desktop), using half the
			// scaled finger-joint radius and filtering by m_modelLayerMask. The 50-slot buffer
			// caps the results; overlaps beyond it are not seen.
			float checkRadius = GetModifiedFingerJointHoverRadius() * Mathf.Abs(SteamVR_Utils.GetLossyScale(transform));
			Collider[] overlappedColliders = new Collider[50];
			
			Vector3 checkPosition = isVRMode ? mainRenderModel.GetBonePosition((int)fingerJointHover) : transform.position;
			int count = Physics.OverlapSphereNonAlloc(checkPosition, checkRadius/2f, 
													   overlappedColliders, m_modelLayerMask);
			if (count <= 0)
			{
				return false;
			}
			
			// Closeness is measured to each collider's transform position, not to its surface, so
			// a large collider with a distant pivot can lose to a small one.
			float closestDistance = Mathf.Infinity;
			Collider closestCollider = null;
			for (int i = 0; i < count; i++)
			{
				// Check if the interactable is usable
				Collider overlappedCollider = overlappedColliders[i];
				float distance = Vector3.Distance(overlappedCollider.transform.position, checkPosition);

				if (distance < closestDistance)
				{
					closestCollider = overlappedCollider;
					closestDistance = distance;
				}
			}

			if (!closestCollider)
			{
				return false;
			}
			
			//NOVA
			Model3DInfo modelInfo = closestCollider.gameObject.GetComponent<Model3DInfo>();
			// Imports at the Environment interaction level are never hovered, which matches the
			// refusal in AttachObject.
			if (modelInfo != null)
			{
				VsImportItem vsImportItem = modelInfo.ImportItem;
				if (vsImportItem != null && vsImportItem.CurrentInteractionLevel == VsImportItem.InteractionLevel.Environment)
				{
					return false;
				}
			}
				
			// Looked up on the collider first, then on its parents, since colliders can sit on
			// child objects of the model.
			IDisplayable model = closestCollider.gameObject.GetComponent<IDisplayable>();
			if (model == null)
			{
				model = closestCollider.gameObject.GetComponentInParent<IDisplayable>();	
			}
				
			// Only a ModelItemInfo counts as a hoverable model; any other IDisplayable returns
			// false.
			if (model is not ModelItemInfo modelItemInfo)
			{
				return false;
			}

			// Non-editable models, and the None interaction mode, return false without touching
			// the current highlight; callers decide whether to clear it.
			if (!modelItemInfo.IsEditable || m_userManager.CurrentInteractionMode == UserManager.InteractionMode.None)
			{
				return false;
			}
						
			// When the model changes, the previous highlight is cleared before the new one is set.
			// The highlight goes through the ImportItem when there is one, otherwise through the
			// model. Hovering the same model again sends nothing.
			if (m_infoBubbleDisplayer.HoveredModel != modelItemInfo)
			{
				TryUndisplayModelHighlight();
				m_infoBubbleDisplayer.HoveredModel = modelItemInfo;
				if (m_infoBubbleDisplayer.HoveredModel)
				{
					if (m_infoBubbleDisplayer.HoveredModel.ImportItem != null)
					{
						m_infoBubbleDisplayer.HoveredModel.ImportItem.TryDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Hovering, m_infoBubbleDisplayer.HoveredModel);
					}
					else 
					{
						m_infoBubbleDisplayer.HoveredModel.TryDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Hovering);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Removes the hover highlight the same two ways it was added and clears HoveredModel.
		/// m_infoBubbleDisplayer must be assigned.
		/// </summary>
		private void TryUndisplayModelHighlight()
		{
			if (m_infoBubbleDisplayer.HoveredModel)
			{
				if (m_infoBubbleDisplayer.HoveredModel.ImportItem != null)
				{
					m_infoBubbleDisplayer.HoveredModel.ImportItem.TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Hovering, m_infoBubbleDisplayer.HoveredModel);
				}
				else 
				{
					m_infoBubbleDisplayer.HoveredModel.TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Hovering);
				}
					
				m_infoBubbleDisplayer.HoveredModel = null;
			}
		}

		/// <summary>
		/// Decides on each empty-hand Update whether the distance cast runs. The cast is blocked
		/// only when the hovered proximity interactable is not a DefaultSelectionnable or asks for
		/// raycasting to be disabled, and then only if the info bubble displayer is missing or is
		/// hovering a model. Otherwise, with nothing attached, the cast runs and switches the UI
		/// raycast itself; when blocked, the UI raycast is turned off in VR.
		/// </summary>
		private void CreateOrDestroyRaycast()
		{
			bool blockRaycast = false;
			if (!m_infoBubbleDisplayer || m_infoBubbleDisplayer.HoveredModel != null)
			{
				if (hoveringInteractable)
				{
					if (hoveringInteractable is not DefaultSelectionnable selectionnable || selectionnable.DisableRaycastWhenHovered)
					{
						blockRaycast = true;
					}
				}
			}
			
    
			if (!blockRaycast && AttachedObjects.Count == 0)
			{
				ProjectTheForceLikeJedis();
			}
			else if (m_raycastForUI && m_raycastForUI.enabled && !m_isForDesktopUse)
				m_raycastForUI.enabled = false;	
		}

		private void HandDebugLog(string msg)
		{
			if (spewDebugText)
			{
				UnityEngine.Debug.Log("<b>[GalmeNo SteamVR Interaction]</b> Hand (" + name + "): " + msg);
			}
		}


		/// <summary>
		/// Raycasting with cone + layermask 
		/// Then stock jediable
		/// </summary>
		private void ProjectTheForceLikeJedis()
		{
			// While there is a distance target and grip is held, the cast is skipped, so the
			// target and the UI ray state stay as they are.
			if(hoveringJediable != null)
			{
				if (IsGrabbingWithType(GrabTypes.Grip))
				{
				    return;
				}
			}
            
			// Desktop casts from the camera along the camera-to-hand direction with a 0.05 sphere.
			// VR casts a cone from the hand along its projection axis with m_raycastConeMaxRadius.
			// Both reach 20 units and include triggers.
			Vector3 currentHandOriginWorldSpace = m_isForDesktopUse ? m_desktopCamera.transform.position : transform.position;
			RaycastHit[] sphereHits;
			if(m_isForDesktopUse)
			{
				sphereHits = Physics.SphereCastAll(currentHandOriginWorldSpace, 0.05f, 
					m_forceProjectionAxisInWorldCoord, 20, m_raycastHoverMask, QueryTriggerInteraction.Collide);
			}
			else
			{
				sphereHits = VS.Math.PhysicsCones.ConeCastAll(currentHandOriginWorldSpace, m_raycastConeMaxRadius, m_forceProjectionAxisInWorldCoord, 20, m_raycastHoverMask, QueryTriggerInteraction.Collide);
			}

			bool isUIHit = false;
			List<JediableScore> jediablesHitWithScore = new();
			foreach (RaycastHit hit in sphereHits)
			{
				int hitObjectLayer = hit.collider.gameObject.layer;
				// Both layer names must exist in the project; NameToLayer returns -1 for an
				// unknown name, and then that check never matches.
				bool isPar3dLayerHit = hitObjectLayer == LayerMask.NameToLayer("UI");
				bool isPar3dUIOverlay = hitObjectLayer == LayerMask.NameToLayer("HUDOverlay");
				if (isPar3dLayerHit || isPar3dUIOverlay)
				{
					float objectDistanceFromHand =
						RvUtilGeom.SquareDistance(hit.collider.transform.position, transform.position);

					// Squared distances avoid a square root. Example with the defaults: a UI panel
					// 1 m away has a squared distance of 1, which is under 400 and over 0.0064, so
					// it enables the UI ray; one 5 cm away (0.0025) does not. HUDOverlay hits
					// count at any distance.
					bool canGetActivationFlagForHit = m_isForDesktopUse || objectDistanceFromHand < (m_distanceOfActivationForUI * m_distanceOfActivationForUI);
					bool canGetDesactivationFlagForHit = m_isForDesktopUse || objectDistanceFromHand > (m_minDistanceOfActivationForUI * m_minDistanceOfActivationForUI);

					if ((isPar3dLayerHit && canGetActivationFlagForHit && canGetDesactivationFlagForHit) || isPar3dUIOverlay)
					{
						isUIHit = true;
					}
						
				}
				else
				{
					IJediable vsObject = hit.transform.GetComponent<IJediable>();
					if (vsObject != null)
					{
						// Jediables count only in VR, only when IsJediable reports true, and only
						// at least 0.3 m from the hand (0.09 squared); closer ones are ignored by
						// the cast. Scores are filled in later.
						if (!m_isForDesktopUse && vsObject.IsJediable() && !(RvUtilGeom.SquareDistance(transform.position, hit.collider.transform.position) < 0.09f))
						{
							JediableScore newScore = new JediableScore()
							{
								jediable = vsObject,
								score = 0
							};
							jediablesHitWithScore.Add(newScore);
						}
					}
				}
			}

			if (!m_isForDesktopUse)
			{
				// With no candidates, the returned entry holds a null jediable, so assigning it
				// clears the distance hover through the setter.
				JediableScore betterJediable = CalculateBetterJediable(m_playerCamera, jediablesHitWithScore);
				hoveringJediable = betterJediable?.jediable;
			}
			
			// The UI raycast turns on only for a qualifying UI hit, with an empty hand, while
			// allowed, and it is linked to the networked hand when one is set. It turns off as
			// soon as any of those conditions fails; when nothing has changed, neither branch
			// runs.
			if (!m_raycastForUI.enabled && isUIHit && currentAttachedObject == null && m_allowRaycastForUi)
			{
				m_raycastForUI.enabled = true;
				if (PhotonNetworkHand)
				{
					PhotonNetworkHand.LinkRaycast(m_raycastForUI);
				}
			}
			else if (m_raycastForUI.enabled && (!isUIHit || currentAttachedObject != null || !m_allowRaycastForUi))
			{
				m_raycastForUI.enabled = false;
			}
		}
        
		/// <summary>
		/// Scores each candidate by the inverse squared distance from its position to the camera's
		/// forward line, so the object nearest the gaze line wins regardless of depth. Example: one
		/// 0.5 m off the line scores 1/0.25 = 4 and one 1 m off scores 1, so the first wins. Ties
		/// keep the earlier candidate. The result is never null; for an empty list its jediable is
		/// null.
		/// </summary>
		private JediableScore CalculateBetterJediable(Camera playerCamera, List<JediableScore> listOfJediables)
		{
			Vector3 playerPosition = playerCamera.transform.position;
			Vector3 playerVector = playerCamera.transform.forward;
			JediableScore bestJediable = new JediableScore()
			{
				jediable = null,
				score = 0
			};
			foreach(JediableScore jediable in listOfJediables)
			{
				Vector3 jediablePosition = jediable.jediable.gameObject.transform.position;
				Vector3 projectionOnCamera = Vector3.Project(jediablePosition - playerPosition, playerVector) + playerPosition;
				jediable.score = 1/RvUtilGeom.SquareDistance(projectionOnCamera, jediablePosition);
				if (jediable.score > bestJediable.score)
				{
					bestJediable = jediable;
				}
			}

			return bestJediable;
		}

		/// <summary>
		/// Returns a point between the hand and startPosition that moves toward the hand as the
		/// object closes in. The coefficient is 0.9 times the object's distance to the hand divided
		/// by the start's distance. Start 2 m away and object 1 m away gives 0.45; an object 0.2 m
		/// away gives 0.09, which drops to 0 and returns the hand position. Slerp interpolates
		/// direction and length about the world origin.
		/// </summary>
		public Vector3 CalculateTrajectoryOfMovement(Vector3 startPosition, Vector3 movingObject)
		{
			Vector3 handPosition = transform.position;
			float distanceStartToHand = Vector3.Distance(startPosition, handPosition);
			float distanceObjectToHand = Vector3.Distance(movingObject, handPosition);

			//use relative to hand for smoother precision
			float newCoeff = 0.9f * (distanceObjectToHand / distanceStartToHand);
			if (newCoeff < 0.1f)
			{
				newCoeff = 0;
			}
			return Vector3.Slerp(handPosition, startPosition, newCoeff);
		}

		#endregion
		#region GrabtypeStuff

		/// <summary>
		/// virtual function for attachobject
		/// 
		/// Now called by OnParentHandHoverBegin
		/// </summary>
		/// <param name="objectToAttach"></param>
		/// <param name="grabbedWithType"></param>
		/// <param name="flags"></param>
		/// <param name="attachmentOffset"></param>
		public override void AttachObject(GameObject objectToAttach, GrabTypes grabbedWithType,
			AttachmentFlags flags = defaultAttachmentFlags, Transform attachmentOffset = null)
		{
			//if already attached to an object
			if (currentAttachedObject && currentAttachedObject != objectToAttach)
			{
				// This hand holds one object at a time: a different object is refused while one is
				// held, while the same object passes through and is attached again.
				return;
			}
			
			// Change behaviour if object in environment
			Model3DInfo modelInfo = objectToAttach.GetComponent<Model3DInfo>();
			// Imports at the Environment interaction level cannot be grabbed.
			if (modelInfo != null)
			{
				VsImportItem vsImportItem = modelInfo.ImportItem;
				if (vsImportItem != null && vsImportItem.CurrentInteractionLevel == VsImportItem.InteractionLevel.Environment)
				{
					return;
				}
			}
			
			// The UI ray is switched off before attaching; ProjectTheForceLikeJedis also keeps it
			// off while something is attached.
			if (m_raycastForUI.enabled)
			{
				m_raycastForUI.enabled = false;
			}

			// m_isUsingReadyPlayerMeHands selects VsAttachObject, which anchors to
			// m_refHandAnchorTr, instead of the base attach.
			if (m_isUsingReadyPlayerMeHands)
			{
				VsAttachObject(objectToAttach, grabbedWithType, flags, attachmentOffset);
			}
			else
			{
				base.AttachObject(objectToAttach, grabbedWithType, flags, attachmentOffset);
			}
			
			// Sends the hover end to the target directly; hoveringJediable keeps its value here.
			hoveringJediable?.OnForceHoverEnd(this);

			// Remove highlight because is parented
			if (m_infoBubbleDisplayer && m_infoBubbleDisplayer.HoveredModel
				&& m_infoBubbleDisplayer.HoveredModel.gameObject == objectToAttach)
			{
				TryUndisplayModelHighlight();
			}
		}

		/// <summary>
		/// After the base detach and the physics helper's own detach, HoveringModel runs at once,
		/// so the model under the now empty hand gets its highlight back without waiting for the
		/// next hover pass.
		/// </summary>
		public override void DetachObject(GameObject objectToDetach, bool restoreOriginalParent = true)
		{
			base.DetachObject(objectToDetach, restoreOriginalParent);
			m_vsHandPhysics?.DetachObject(objectToDetach);
			HoveringModel();
		}

		/// <summary>
		/// VS custom attach object where we just do the ref stuff and keep the parenting to the hand instead of the manual grab
		/// </summary>
		/// <param name="objectToAttach"></param>
		/// <param name="grabbedWithType"></param>
		/// <param name="flags"></param>
		/// <param name="attachmentOffset"></param>
		private void VsAttachObject(GameObject objectToAttach, GrabTypes grabbedWithType, AttachmentFlags flags = defaultAttachmentFlags, Transform attachmentOffset = null)
		{
			// Follows the base attach steps but uses m_refHandAnchorTr as the default attachment
			// point and parent, so InitializeSkeletonHand must have set it. The offsets stored
			// here are relative to handAttachmentPointTransform; TargetItemPosition and
			// TargetItemRotation read them back.
			AttachedObject attachedObjectChoice = new AttachedObject {
				attachmentFlags = flags,
				attachedOffsetTransform = attachmentOffset,
				attachTime = Time.time
			};

			if (flags == 0)
			{
				flags = defaultAttachmentFlags;
			}

			// Stale entries are cleaned, and an existing attachment of the same object is detached
			// first, so the list never holds the object twice.
			CleanUpAttachedObjectStack();
			if (ObjectIsAttached(objectToAttach))
			{
				DetachObject(objectToAttach);
			}

			// vsAttachmentFlag sets both DetachFromOtherHand and DetachOthers, so attaching with
			// it takes the object from the other hand and empties this one.
			if (attachedObjectChoice.HasAttachFlag(AttachmentFlags.DetachFromOtherHand) && otherHand != null)
			{
				otherHand.DetachObject(objectToAttach);
			}

			if (attachedObjectChoice.HasAttachFlag(AttachmentFlags.DetachOthers))
			{
				// Loops on the first entry, because each DetachObject removes that entry from
				// attachedObjects.
				while (attachedObjects.Count > 0)
				{
					DetachObject(attachedObjects[0].attachedObject);
				}
			}

			if (currentAttachedObject)
			{
				// The object losing focus is told before the new one is recorded.
				currentAttachedObject.SendMessage("OnHandFocusLost", this, SendMessageOptions.DontRequireReceiver);
			}
			attachedObjectChoice.attachedObject = objectToAttach;

			attachedObjectChoice.interactable = objectToAttach.GetComponent<Interactable>();
			attachedObjectChoice.allowTeleportWhileAttachedToHand =
				objectToAttach.GetComponent<AllowTeleportWhileAttachedToHand>();

			// The anchor is the default. An interactable that asks for the hand's object
			// attachment point gets objectAttachmentPoint instead, which InitializeSkeletonHand
			// also points at the anchor.
			attachedObjectChoice.handAttachmentPointTransform = m_refHandAnchorTr;

			// Interactable settings are applied in this order: ease-in source pose, attachment
			// point, hiding the hand, skeleton or controller, pickup animation, then range of
			// motion.
			if (attachedObjectChoice.interactable != null)
			{
				if (attachedObjectChoice.interactable.attachEaseIn)
				{
					attachedObjectChoice.easeSourcePosition = attachedObjectChoice.attachedObject.transform.position;
					attachedObjectChoice.easeSourceRotation = attachedObjectChoice.attachedObject.transform.rotation;
					attachedObjectChoice.interactable.snapAttachEaseInCompleted = false;
				}

				if (attachedObjectChoice.interactable.useHandObjectAttachmentPoint)
				{
					attachedObjectChoice.handAttachmentPointTransform = objectAttachmentPoint;
				}

				if (attachedObjectChoice.interactable.hideHandOnAttach)
				{
					Hide();
				}

				if (attachedObjectChoice.interactable.hideSkeletonOnAttach && mainRenderModel != null &&
				    mainRenderModel.displayHandByDefault)
				{
					HideSkeleton();
				}

				if (attachedObjectChoice.interactable.hideControllerOnAttach && mainRenderModel != null &&
				    mainRenderModel.displayControllerByDefault)
				{
					HideController();
				}

				if (attachedObjectChoice.interactable.handAnimationOnPickup != 0)
				{
					SetAnimationState(attachedObjectChoice.interactable.handAnimationOnPickup);
				}

				if (attachedObjectChoice.interactable.setRangeOfMotionOnPickup != SkeletalMotionRangeChange.None)
				{
					SetTemporarySkeletonRangeOfMotion(attachedObjectChoice.interactable.setRangeOfMotionOnPickup);
				}
			}

			// Save the hand state before parenting it to the hand to avoid object scale issues (when physic feature is deactivated).

			Transform currentTransformParent = objectToAttach.transform.parent;
			attachedObjectChoice.originalParent =
				(currentTransformParent != null) ? currentTransformParent.gameObject : null;
			attachedObjectChoice.attachedRigidbody = objectToAttach.GetComponent<Rigidbody>();
			// When the object comes from another VSHand, this reuses the kinematic, gravity and
			// parent state that hand saved. The values restored on final release are then the
			// object's state before its first grab, not the held state. An object with a Rigidbody
			// needs an Interactable here.
			if (attachedObjectChoice.attachedRigidbody != null)
			{
				VSHand previousHand = attachedObjectChoice.interactable.attachedToHand as VSHand;
				if (previousHand != null)
				{
					for (int i = 0; i < previousHand.attachedObjects.Count; i++)
					{
						AttachedObject attached = previousHand.attachedObjects[i];
						if (attached.interactable == attachedObjectChoice.interactable)
						{
							attachedObjectChoice.attachedRigidbodyWasKinematic = attached.attachedRigidbodyWasKinematic;
							attachedObjectChoice.attachedRigidbodyUsedGravity = attached.attachedRigidbodyUsedGravity;
							attachedObjectChoice.originalParent = attached.originalParent;
						}
					}
				}
				else
				{
					attachedObjectChoice.attachedRigidbodyWasKinematic = attachedObjectChoice.attachedRigidbody.isKinematic;
					attachedObjectChoice.attachedRigidbodyUsedGravity = attachedObjectChoice.attachedRigidbody.useGravity;
				}
			}

			attachedObjectChoice.grabbedWithType = grabbedWithType;
			// With ParentToHand the object becomes a child of the anchor, so it moves with the
			// skeleton hand.
			if (attachedObjectChoice.HasAttachFlag(AttachmentFlags.ParentToHand))
			{
				//parent to the hand
				objectToAttach.transform.parent = m_refHandAnchorTr;
				attachedObjectChoice.isParentedToHand = true;
			}
			else
			{
				attachedObjectChoice.isParentedToHand = false;
			}

			// SnapOnAttach moves the object before the offsets are measured. With a skeleton
			// poser, the blended pose, given in the anchor's space, places the object. Otherwise
			// the attachmentOffset transform is aligned with the attachment point, or the object
			// itself when no offset is given.
			if (attachedObjectChoice.HasAttachFlag(AttachmentFlags.SnapOnAttach))
			{
				if (attachedObjectChoice.interactable != null && attachedObjectChoice.interactable.skeletonPoser != null &&
				    HasSkeleton() && BlendToPoserOnAttach)
				{
					SteamVR_Skeleton_PoseSnapshot blendedPose =
						attachedObjectChoice.interactable.skeletonPoser.GetBlendedPose(skeleton);
					objectToAttach.transform.position = m_refHandAnchorTr.TransformPoint(blendedPose.position);
					objectToAttach.transform.rotation = m_refHandAnchorTr.rotation * blendedPose.rotation;

					attachedObjectChoice.initialPositionalOffset =
						attachedObjectChoice.handAttachmentPointTransform.InverseTransformPoint(
							objectToAttach.transform.position);
					attachedObjectChoice.initialRotationalOffset =
						Quaternion.Inverse(attachedObjectChoice.handAttachmentPointTransform.rotation) *
						objectToAttach.transform.rotation;
				}
				else
				{
					if (attachmentOffset != null)
					{
						Quaternion relativeRotationDif = Quaternion.Inverse(attachmentOffset.transform.rotation) *
						                                 objectToAttach.transform.rotation;
						objectToAttach.transform.rotation = attachedObjectChoice.handAttachmentPointTransform.rotation *
						                                    relativeRotationDif;
						Vector3 relativePositionDif = objectToAttach.transform.position - attachmentOffset.transform.position;
						objectToAttach.transform.position =
							attachedObjectChoice.handAttachmentPointTransform.position + relativePositionDif;
					}
					else
					{
						objectToAttach.transform.rotation = attachedObjectChoice.handAttachmentPointTransform.rotation;
						objectToAttach.transform.position = attachedObjectChoice.handAttachmentPointTransform.position;
					}

					Transform objectTransform = objectToAttach.transform;
					attachedObjectChoice.initialPositionalOffset =
						attachedObjectChoice.handAttachmentPointTransform.InverseTransformPoint(objectTransform.position);
					attachedObjectChoice.initialRotationalOffset =
						Quaternion.Inverse(attachedObjectChoice.handAttachmentPointTransform.rotation) * objectTransform.rotation;
				}
			}
			else if (attachedObjectChoice.interactable != null && attachedObjectChoice.interactable.skeletonPoser != null &&
			         HasSkeleton() && BlendToPoserOnAttach)
			{
				// Without snapping, the offsets record the current relative pose and the object
				// stays where it is.
				attachedObjectChoice.initialPositionalOffset =
					attachedObjectChoice.handAttachmentPointTransform.InverseTransformPoint(objectToAttach.transform.position);
				attachedObjectChoice.initialRotationalOffset =
					Quaternion.Inverse(attachedObjectChoice.handAttachmentPointTransform.rotation) *
					objectToAttach.transform.rotation;
			}
			else if (attachmentOffset != null)
			{
				// Computes where the object would sit if attachmentOffset coincided with the
				// attachment point, without moving it. rotationDiff turns the offset-to-object
				// vector into that pose, and the stored rotation is the object's rotation relative
				// to the offset transform.
				Quaternion relativeRotationDif = Quaternion.Inverse(attachmentOffset.transform.rotation) *
				                                 objectToAttach.transform.rotation;
				Quaternion rotationDiff = attachedObjectChoice.handAttachmentPointTransform.rotation * relativeRotationDif *
				                          Quaternion.Inverse(objectToAttach.transform.rotation);
				Vector3 relativePositionDif = rotationDiff * objectToAttach.transform.position -
				                              rotationDiff * attachmentOffset.transform.position;

				attachedObjectChoice.initialPositionalOffset =
					attachedObjectChoice.handAttachmentPointTransform.InverseTransformPoint(
						attachedObjectChoice.handAttachmentPointTransform.position + relativePositionDif);
				attachedObjectChoice.initialRotationalOffset = Quaternion.Inverse(
					attachedObjectChoice.handAttachmentPointTransform.rotation) *
				                                               (attachedObjectChoice.handAttachmentPointTransform.rotation *
				                                                relativeRotationDif);
			}
			else
			{
				attachedObjectChoice.initialPositionalOffset =
					attachedObjectChoice.handAttachmentPointTransform.InverseTransformPoint(objectToAttach.transform.position);
				attachedObjectChoice.initialRotationalOffset =
					Quaternion.Inverse(attachedObjectChoice.handAttachmentPointTransform.rotation) *
					objectToAttach.transform.rotation;
			}

			// Unity kinematic bodies do not support Continuous collision detection, so the mode is
			// saved and switched to Discrete before the body becomes kinematic.
			if (attachedObjectChoice.HasAttachFlag(AttachmentFlags.TurnOnKinematic) &&
			    attachedObjectChoice.attachedRigidbody != null)
			{
				attachedObjectChoice.collisionDetectionMode = attachedObjectChoice.attachedRigidbody.collisionDetectionMode;
				if (attachedObjectChoice.collisionDetectionMode == CollisionDetectionMode.Continuous)
				{
					attachedObjectChoice.attachedRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
				}

				attachedObjectChoice.attachedRigidbody.isKinematic = true;
			}

			if (attachedObjectChoice.HasAttachFlag(AttachmentFlags.TurnOffGravity) &&
			    attachedObjectChoice.attachedRigidbody != null)
			{
				attachedObjectChoice.attachedRigidbody.useGravity = false;
			}

			// With ease-in the object is put back at its pre-attach pose so the ease starts where
			// it was; the snapping above only set the offsets.
			if (attachedObjectChoice.interactable != null && attachedObjectChoice.interactable.attachEaseIn)
			{
				attachedObjectChoice.attachedObject.transform.position = attachedObjectChoice.easeSourcePosition;
				attachedObjectChoice.attachedObject.transform.rotation = attachedObjectChoice.easeSourceRotation;
			}

			// Adding the record makes this the current attached object; UpdateHovering and
			// OnAttachedToHand come afterwards, so both see the hand as holding it.
			attachedObjects.Add(attachedObjectChoice);

			UpdateHovering();
			if (spewDebugText)
			{
				HandDebugLog("AttachObject " + objectToAttach);
			}
			objectToAttach.SendMessage("OnAttachedToHand", this, SendMessageOptions.DontRequireReceiver);
			
			// The physics helper is told last, once the attachment record exists.
			m_vsHandPhysics?.AttachObject(attachedObjectChoice.attachedObject);
		}

		#endregion


		/// <summary>
		/// Reached through the broadcast in InitController, and acts only when the index matches
		/// this hand's device. With m_forceControllerDisplay the controller is shown and the
		/// skeleton range of motion set to WithController. Each matching call adds
		/// OnRenderModelInitialized to onControllerLoaded.
		/// </summary>
		public void OnHandInitialized(int deviceIndex)
		{
			if (deviceIndex == GetDeviceIndex())
			{
				// The render model is taken from the children first, then from mainRenderModel;
				// with neither, nothing happens.
				RenderModel renderModel = GetComponentInChildren<RenderModel>();
				if (!renderModel)
				{
					renderModel = mainRenderModel;
					
					if (!renderModel)
					{
						return;
					}
				}
		 
				if (m_forceControllerDisplay)
				{
					ShowController(true);

					SteamVR_Behaviour_Skeleton component = renderModel.transform.parent
						.GetComponentInChildren<SteamVR_Behaviour_Skeleton>();
					if (component)
					{
						component.rangeOfMotion = EVRSkeletalMotionRange.WithController;
					}
				}
		 
				renderModel.onControllerLoaded += OnRenderModelInitialized;
			}
		}

		// FORCE HAND POSE ROUTINE
		// Function to launch pose coroutines
		public void SetHandPoseCoroutine(IEnumerator poseCoroutine,
			UnityAction onEndAction = null)
		{
			// Remove existing pose coroutine
			StopHandPoseCoroutine();

			// Assign variables
			m_handPoseCoroutine = poseCoroutine;

			// Launch coroutine
			if (!enabled || !gameObject.activeInHierarchy)
			{
				// StopHandPoseCoroutine runs first and so fires the previous coroutine's end
				// actions. On a disabled or inactive hand the new coroutine is stored but not
				// started, and the previous end action stays registered.
				return;
			}

			StartCoroutine(m_handPoseCoroutine);
			// The end action is recorded only after the start, for the coroutine that just began.
			m_onEndHoveringAction = onEndAction;
		}

		// Function to stop pose coroutines
		public void StopHandPoseCoroutine(UnityAction onEndAction = null)
		{
			// On verifie que la coroutine existe bel et bien
			if (m_handPoseCoroutine == null)
			{
				return;
			}
			
			// The stored end action and the one passed in both run after the coroutine is stopped;
			// nothing runs when no pose coroutine is recorded.
			StopCoroutine(m_handPoseCoroutine);
			m_onEndHoveringAction?.Invoke();
			onEndAction?.Invoke();
			
			// On retire les references aux variables
			m_handPoseCoroutine = null;
		}

		// Function to destroy pose coroutines that has been launched from editor context
		public void ClearHandPoseCoroutineIfExecuted()
		{
			// Unlike StopHandPoseCoroutine, this invokes no end actions.
			if (m_handPoseCoroutine != null)
			{
				StopCoroutine(m_handPoseCoroutine);
			}

			m_handPoseCoroutine = null;
		}

		/// <summary>
		/// Kept apart from the pose coroutine, so a pose coroutine and a switch coroutine can run
		/// at the same time; a new switch coroutine replaces the previous one.
		/// </summary>
		public void SetSwitchHandPoseCoroutine(IEnumerator switchPoseCoroutine)
		{
			// Remove existing pose coroutine
			if (m_switchHandPoseCoroutine != null)
			{
				StopSwitchHandPoseCoroutine();
			}

			// Assign variables
			m_switchHandPoseCoroutine = switchPoseCoroutine;

			// Launch coroutine
			StartCoroutine(m_switchHandPoseCoroutine);
		}

		public void StopSwitchHandPoseCoroutine()
		{
			// On verifie que la coroutine existe bel et bien
			if (m_switchHandPoseCoroutine == null)
			{
				return;
			}

			StopCoroutine(m_switchHandPoseCoroutine);

			// On retire les references aux variables
			m_switchHandPoseCoroutine = null;
		}


		/// <summary>
		/// Used for hand controller type identification
		/// </summary>
		public void OnRenderModelInitialized()
		{
			// Identifies the controller from the SteamVR render model name. Pressure detection
			// turns on only when the Squeeze action has an active binding and the name contains
			// both expected substrings; the squeeze listener for this hand's source then feeds
			// m_squeezingState. Every other case uses the boolean grip action. An empty name
			// leaves the previous setup unchanged.
			SteamVR_RenderModel renderModel = GetComponentInChildren<SteamVR_RenderModel>();
			string renderModelName = renderModel.renderModelName;

			if (renderModelName.IsNullOrEmpty())
			{
				return;
			}

			// The controller type is written to the shared InputManager, so whichever hand
			// initializes last sets it.
			m_inputManager.SetVrControllerType(renderModelName);

			if (m_inputManager.Squeeze.activeBinding)
			{
				if (!renderModelName.IsNullOrEmpty() && renderModelName.Contains("indexcontroller") &&
				    renderModelName.Contains("valve"))
				{
					m_inputManager.m_controllerType = InputManager.ControllerTypes.ControllerWithPressureSensor;
					InputManager.Instance.Squeeze.AddOnUpdateListener(GetSqueezingStateViaPressureSensor,
						handType);
					m_isUsingPressureDetection = true;
				}
				else
				{
					m_inputManager.m_controllerType = InputManager.ControllerTypes.ControllerWithoutPressureSensor;
					m_isUsingPressureDetection = false;
				}
			}
			else
			{
				m_inputManager.m_controllerType = InputManager.ControllerTypes.ControllerWithoutPressureSensor;
				m_isUsingPressureDetection = false;
			}

			// The configuration menu is told which pressure UI to show; a missing menu only logs
			// an error.
			ConfigurationMenu configurationMenu =
				GlobalManager.Instance.ConfigManager?.VSConfigurationIhmManager.GetConfigurationMenu();
			if (configurationMenu)
			{
				configurationMenu.InitializePressureUIs(m_isUsingPressureDetection);
			}
			else
			{
				Debug.LogError("[Hand] After hand's initialization : no configuration ui found");
			}
		}


		/// <summary>
		/// Reports a grab starting this frame. With noSteamVRFallbackCamera set, left mouse down
		/// counts as the explicit type, or as Grip when none is given. In VR, pinch is checked
		/// before grip. Grip uses the Down edge of m_squeezingState under pressure detection,
		/// otherwise the grip action's down edge. An explicit type only matches its own input.
		/// </summary>
		public override GrabTypes GetGrabStarting(GrabTypes explicitType = GrabTypes.None)
		{
			if (explicitType != GrabTypes.None)
			{
				if (noSteamVRFallbackCamera)
				{
					if (InputManager.Instance.GetMouseButtonDown(0))
					{
						return explicitType;
					}

					return GrabTypes.None;
				}

				if (explicitType == GrabTypes.Pinch && grabPinchAction.GetStateDown(handType))
				{
					return GrabTypes.Pinch;
				}

				if (m_isUsingPressureDetection)
				{
					if (explicitType == GrabTypes.Grip && m_squeezingState == SqueezingState.Down)
					{
						return GrabTypes.Grip;
					}
				}
				else
				{
					if (explicitType == GrabTypes.Grip && grabGripAction.GetStateDown(handType))
					{
						return GrabTypes.Grip;
					}
				}
			}
			else
			{
				if (noSteamVRFallbackCamera)
				{
					if (InputManager.Instance.GetMouseButtonDown(0))
					{
						return GrabTypes.Grip;
					}

					return GrabTypes.None;
				}

				if (grabPinchAction != null && grabPinchAction.GetStateDown(handType))
				{
					return GrabTypes.Pinch;
				}

				if (m_isUsingPressureDetection)
				{
					if (grabGripAction != null && m_squeezingState == SqueezingState.Down)
					{
						return GrabTypes.Grip;
					}
				}
				else
				{
					if (grabGripAction != null && grabGripAction.GetStateDown(handType))
					{
						return GrabTypes.Grip;
					}
				}
			}

			return GrabTypes.None;
		}

		/// <summary>
		/// Mirrors GetGrabStarting with mouse-up and up edges; under pressure detection, the Up
		/// state set by GetSqueezingStateViaPressureSensor ends a grip.
		/// </summary>
		public override GrabTypes GetGrabEnding(GrabTypes explicitType = GrabTypes.None)
		{
			if (explicitType != GrabTypes.None)
			{
				if (noSteamVRFallbackCamera)
				{
					if (InputManager.Instance.GetMouseButtonUp(0))
					{
						return explicitType;
					}

					return GrabTypes.None;
				}

				if (explicitType == GrabTypes.Pinch && grabPinchAction.GetStateUp(handType))
				{
					return GrabTypes.Pinch;
				}

				if (m_isUsingPressureDetection)
				{
					if (explicitType == GrabTypes.Grip && m_squeezingState == SqueezingState.Up)
					{
						return GrabTypes.Grip;
					}
				}
				else
				{
					if (explicitType == GrabTypes.Grip && grabGripAction.GetStateUp(handType))
					{
						return GrabTypes.Grip;
					}
				}
			}
			else
			{
				if (noSteamVRFallbackCamera)
				{
					if (InputManager.Instance.GetMouseButtonUp(0))
					{
						return GrabTypes.Grip;
					}

					return GrabTypes.None;
				}

				if (grabPinchAction.GetStateUp(handType))
				{
					return GrabTypes.Pinch;
				}

				if (m_isUsingPressureDetection)
				{
					if (m_squeezingState == SqueezingState.Up)
					{
						return GrabTypes.Grip;
					}
				}
				else
				{
					if (grabGripAction.GetStateUp(handType))
					{
						return GrabTypes.Grip;
					}
				}
			}

			return GrabTypes.None;
		}

		/// <summary>
		/// True once the input that grabbed this object is no longer held; an object not attached
		/// to this hand returns false.
		/// </summary>
		public override bool IsGrabEnding(GameObject attachedObject)
		{
			for (int i = 0; i < attachedObjects.Count; i++)
			{
				if (attachedObjects[i].attachedObject == attachedObject)
				{
					return !IsGrabbingWithType(attachedObjects[i].grabbedWithType);
				}
			}

			return false;
		}

		/// <summary>
		/// Checks whether a grab is held. On desktop every type counts as held while the left
		/// button is down. Under pressure detection a grip is held in Down and UpdateDown, so a
		/// squeeze that fell below the tolerance still counts until the grip action reports
		/// release.
		/// </summary>
		public override bool IsGrabbingWithType(GrabTypes type)
		{
			if (noSteamVRFallbackCamera)
			{
				if (InputManager.Instance.GetMouseButton(0))
				{
					return true;
				}

				return false;
			}

			switch (type)
			{
				case GrabTypes.Pinch: return grabPinchAction.GetState(handType);
				case GrabTypes.Grip:
					if (m_isUsingPressureDetection)
					{
						return m_squeezingState == SqueezingState.Down ||
						       m_squeezingState == SqueezingState.UpdateDown;
					}
					else
					{
						return grabGripAction.GetState(handType);
					}
				default: return false;
			}
		}

		/// <summary>
		/// Reads the raw action of the other grab type, including the grip action even under
		/// pressure detection.
		/// </summary>
		public override bool IsGrabbingWithOppositeType(GrabTypes type)
		{
			if (noSteamVRFallbackCamera)
			{
				if (InputManager.Instance.GetMouseButton(0))
				{
					return true;
				}

				return false;
			}

			switch (type)
			{
				case GrabTypes.Pinch: return grabGripAction.GetState(handType);
				case GrabTypes.Grip: return grabPinchAction.GetState(handType);
				default: return false;
			}
		}

		public override GrabTypes GetBestGrabbingType()
		{
			return GetBestGrabbingType(GrabTypes.None, false);
		}

		/// <summary>
		/// Tries the preferred type first; with forcePreference, a preferred type that is not held
		/// returns None at once. Otherwise pinch wins over grip. On desktop the preferred value is
		/// returned while the button is down, so a None preference yields None.
		/// </summary>
		public override GrabTypes GetBestGrabbingType(GrabTypes preferred, bool forcePreference = false)
		{
			if (noSteamVRFallbackCamera)
			{
				if (InputManager.Instance.GetMouseButton(0))
				{
					return preferred;
				}

				return GrabTypes.None;
			}

			if (preferred == GrabTypes.Pinch)
			{
				if (grabPinchAction.GetState(handType))
				{
					return GrabTypes.Pinch;
				}
				else if (forcePreference)
				{
					return GrabTypes.None;
				}
			}

			if (preferred == GrabTypes.Grip)
			{
				if (m_isUsingPressureDetection)
				{
					if (m_squeezingState == SqueezingState.Down || m_squeezingState == SqueezingState.UpdateDown)
					{
						return GrabTypes.Grip;
					}
					else if (forcePreference)
					{
						return GrabTypes.None;
					}
				}
				else
				{
					if (grabGripAction.GetState(handType))
					{
						return GrabTypes.Grip;
					}
					else if (forcePreference)
					{
						return GrabTypes.None;
					}
				}
			}

			if (grabPinchAction.GetState(handType))
			{
				return GrabTypes.Pinch;
			}

			if (m_isUsingPressureDetection)
			{
				if (m_squeezingState == SqueezingState.Down || m_squeezingState == SqueezingState.UpdateDown)
				{
					return GrabTypes.Grip;
				}
			}
			else
			{
				if (grabGripAction.GetState(handType))
				{
					return GrabTypes.Grip;
				}
			}

			return GrabTypes.None;
		}

		/// <summary>
		/// Squeeze update listener that turns the analog axis into m_squeezingState, using the
		/// tolerance as threshold. Example at 0.6: going from lastAxis 0.5 to axis 0.7 gives Down,
		/// and 0.72 next gives UpdateDown. Falling to 0.4 keeps UpdateDown until the grip action's
		/// up edge gives Up; after that, low readings give UpdateUp.
		/// </summary>
		private void GetSqueezingStateViaPressureSensor(SteamVR_Action_Single action,
			SteamVR_Input_Sources source, float currentPressure, float deltaPressure)
		{
			if (action[handType].axis >= m_pressureTolerance)
			{
				if (action[handType].lastAxis < m_pressureTolerance)
				{
					m_squeezingState = SqueezingState.Down;
					m_pressureSensorWasSqueezed = true;
				}
				else
				{
					m_squeezingState = SqueezingState.UpdateDown;
				}
			}
			else if (grabGripAction.GetStateUp(handType))
			{
				m_squeezingState = SqueezingState.Up;
				m_pressureSensorWasSqueezed = false;
			}
			else
			{
				if (m_pressureSensorWasSqueezed)
				{
					m_squeezingState = SqueezingState.UpdateDown;
				}
				else
				{
					m_squeezingState = SqueezingState.UpdateUp;
				}
			}
		}


		protected override void HandFollowUpdate()
		{
			if (!IsHandFollowUpdateEnabled)
			{
				return;
			}

			if (m_isUsingReadyPlayerMeHands)
			{
				VsHandFollowUpdate();
				return;
			}

			base.HandFollowUpdate();
		}
		
		/// <summary>
		/// Moves the rendered hand, not the object, to match an attached interactable that has
		/// handFollowTransform set, for both the main and the hover-highlight render models.
		/// Without a blended pose, the hand keeps the offset between m_refHandAnchorTr and the
		/// attachment point, taken relative to the interactable.
		/// </summary>
		private void VsHandFollowUpdate()
		{
			if(currentAttachedObject != null)
			{
				if(currentAttachedObjectInfo.Value.interactable != null)
				{
					SteamVR_Skeleton_PoseSnapshot blendedPose = null;
					if (currentAttachedObjectInfo.Value.interactable.skeletonPoser != null && HasSkeleton() && BlendToPoserOnAttach)
					{
						blendedPose = currentAttachedObjectInfo.Value.interactable.skeletonPoser.GetBlendedPose(skeleton);
					}
					
					// Valide si on choppe par parenting, ouvre le bloc
					if(currentAttachedObjectInfo.Value.interactable.handFollowTransform)
					{
						Quaternion targetHandRotation;
						Vector3 targetHandPosition;
						if (blendedPose == null)
						{
							Quaternion rotDiff = Quaternion.Inverse(m_refHandAnchorTr.rotation) 
							                     * currentAttachedObjectInfo.Value.handAttachmentPointTransform.rotation;
							targetHandRotation = currentAttachedObjectInfo.Value.interactable.transform.rotation 
							                     * Quaternion.Inverse(rotDiff);
    
							Vector3 posDiff = m_refHandAnchorTr.position
							                  - currentAttachedObjectInfo.Value.handAttachmentPointTransform.position;
							Vector3 handOffset = mainRenderModel.GetHandRotation()
							                     * Quaternion.Inverse(m_refHandAnchorTr.rotation)
							                     * posDiff;
							targetHandPosition = currentAttachedObjectInfo.Value.interactable.transform.position + handOffset;
						}
						else
						{
							// With a blended pose, the object is moved to its target pose just
							// long enough to measure the anchor relative to it, then restored.
							// That relative pose is applied to the object's real pose, so the hand
							// ends where the pose would put it.
							Transform tr = currentAttachedObjectInfo.Value.attachedObject.transform;
							Vector3 pos = tr.position;
							Quaternion quat = tr.transform.rotation;
    
							tr.position = TargetItemPosition(currentAttachedObjectInfo.Value);
							tr.rotation = TargetItemRotation(currentAttachedObjectInfo.Value);
    
							Vector3 itemToHandPosition = tr.InverseTransformPoint(m_refHandAnchorTr.position);
							Quaternion itemToHandQuaternion = Quaternion.Inverse(tr.rotation) * (m_refHandAnchorTr.rotation);
    
							tr.position = pos;
							tr.rotation = quat;
							targetHandPosition = tr.TransformPoint(itemToHandPosition);
							targetHandRotation = tr.rotation * itemToHandQuaternion;
						}
    
						if (mainRenderModel != null)
						{
							mainRenderModel.SetHandRotation(targetHandRotation);
						}
						if (hoverhighlightRenderModel != null)
						{
							hoverhighlightRenderModel.SetHandRotation(targetHandRotation);
						}
    
						if (mainRenderModel != null)
						{
							mainRenderModel.SetHandPosition(targetHandPosition);
						}
						if (hoverhighlightRenderModel != null)
						{
							hoverhighlightRenderModel.SetHandPosition(targetHandPosition);
						}
					}
				}
			}
		}

		/// <summary>
		/// While time is paused, the base fixed-step work is skipped; it is also skipped when hand
		/// following is disabled.
		/// </summary>
		protected override void FixedUpdate()
		{
			// On ignore le fixed update Steam si on est en pause.
			if (Time.timeScale == 0f)
			{
				return;
			}
			
			if (IsHandFollowUpdateEnabled)
				base.FixedUpdate();
		}
		
		/// <summary>
		/// m_overrideHoveringUpdateMethod swaps the base single-shot check for the sampling
		/// coroutine, which restarts on every call.
		/// </summary>
		protected override void UpdateHovering()
		{
			if (m_overrideHoveringUpdateMethod)
			{
				StartHoveringCoroutine();
				return;
			}

			base.UpdateHovering();
		}

		protected override bool CheckHoveringForTransform(Vector3 hoverPosition,
			float hoverRadius, ref float closestDistance, ref Interactable closestInteractable, Color debugColor)
		{
			// The base check needs an overlap buffer, so a 32-slot one is created when it is
			// missing or empty.
			if (overlappingColliders.IsNullOrEmpty())
			{
				overlappingColliders = new Collider[32];
			}

			return base.CheckHoveringForTransform(hoverPosition, hoverRadius, ref closestDistance, ref closestInteractable, debugColor);
		}

		private void StartHoveringCoroutine()
		{
			if (m_currentHoveringCoroutine != null)
			{
				StopCoroutine(m_currentHoveringCoroutine);
			}

			m_currentHoveringCoroutine = UpdateHoveringEnumerator();
			StartCoroutine(m_currentHoveringCoroutine);
		}
		
		/// <summary>
		/// Samples hover candidates once per FixedUpdate for hoverUpdateInterval *
		/// m_coefficientForHoveringCalculatingTime seconds and counts votes. Each sample adds one
		/// to the closest interactable among the hover sphere, controller and finger-joint checks,
		/// which share closestDistance, so the nearest across all three wins. The interactable with
		/// the most votes becomes hoveringInteractable, or null when no sample found one.
		/// </summary>
		private IEnumerator UpdateHoveringEnumerator()
		{
			Dictionary<Interactable, int> hoveringResults = new Dictionary<Interactable, int>();
			float currentPassedTime = 0f;
			float maxTime = hoverUpdateInterval * m_coefficientForHoveringCalculatingTime;
			
			while (currentPassedTime < maxTime)
			{
				// Outside power wall mode, an inactive VR hand stops sampling. That exit, a hover
				// lock or lost focus leaves hoveringInteractable as it was and skips the model
				// highlight update.
				if (!InputManager.IsPowerWallMode())
				{
					if (noSteamVRFallbackCamera == null && !isActive)
					{
						yield break;
					}
				}

				if (hoverLocked)
				{
					yield break;
				}

				if (applicationLostFocusObject.activeSelf)
				{
					yield break;
				}
			
				float closestDistance = float.MaxValue;
				Interactable closestInteractable = null;
			
				// Check hover interactables
				
				if (useHoverSphere)
				{
					float checkRadius = hoverSphereRadius * Mathf.Abs(SteamVR_Utils.GetLossyScale(hoverSphereTransform));
					CheckHoveringForTransform(hoverSphereTransform.position, checkRadius,
						ref closestDistance, ref closestInteractable, Color.green);
				}

				if (useControllerHoverComponent && mainRenderModel != null && mainRenderModel.IsControllerVisibile())
				{
					float checkRadius = controllerHoverRadius * Mathf.Abs(SteamVR_Utils.GetLossyScale(transform));
					CheckHoveringForTransform(
						mainRenderModel.GetControllerPosition(controllerHoverComponent), checkRadius / 2f,
						ref closestDistance, ref closestInteractable, Color.blue);
				}
			
				if (useFingerJointHover && mainRenderModel != null && mainRenderModel.IsHandVisible())
				{
					float checkRadius = GetModifiedFingerJointHoverRadius() * Mathf.Abs(SteamVR_Utils.GetLossyScale(transform));
					CheckHoveringForTransform(
						mainRenderModel.GetBonePosition((int)fingerJointHover), checkRadius / 2f,
						ref closestDistance, ref closestInteractable, Color.yellow);
				}
			
				if (closestInteractable)
				{
					if (hoveringResults.ContainsKey(closestInteractable))
					{
						hoveringResults[closestInteractable]++;
					}
					else
					{
						hoveringResults.Add(closestInteractable, 1);
					}
				}
				
				// Time is counted in fixed steps rather than real time, so for a positive maxTime
				// the sample count is about maxTime / fixedDeltaTime rounded up, and at least one.
				yield return new WaitForFixedUpdate();
				currentPassedTime += Time.fixedDeltaTime;
			}

			// Strict greater-than keeps the first entry enumerated among equal counts.
			int bestCount = int.MinValue;
			Interactable bestTarget = null;
			foreach (KeyValuePair<Interactable, int> item in hoveringResults)
			{
				if (item.Value > bestCount)
				{
					bestCount = item.Value;
					bestTarget = item.Key;
				}
			}
			hoveringInteractable = bestTarget;

			// Once hovering is settled, the model hover is recomputed, and the highlight is
			// cleared when the hand is off any editable model.
			if (!HoveringModel())
			{
				TryUndisplayModelHighlight();
			}

			m_currentHoveringCoroutine = null;
		}

		/// <summary>
		/// Gets the position targeted by an attached object
		/// </summary>
		/// <param name="attachedObject"></param>
		/// <returns></returns>
		protected override Vector3 TargetItemPosition(AttachedObject attachedObject)
		{
			// With a blended skeleton pose, the target comes from the pose position in anchor
			// space (this transform when there is no anchor), re-expressed through the attachment
			// point. Otherwise it comes from the offset stored at attach time.
			if (attachedObject.interactable != null && attachedObject.interactable.skeletonPoser != null &&
			    HasSkeleton() && BlendToPoserOnAttach)
			{
				Vector3 position = attachedObject.handAttachmentPointTransform.InverseTransformPoint(
					(m_refHandAnchorTr ? m_refHandAnchorTr : transform).TransformPoint(
						attachedObject.interactable.skeletonPoser.GetBlendedPose(skeleton).position));
				return currentAttachedObjectInfo.Value.handAttachmentPointTransform.TransformPoint(position);
			}
			return currentAttachedObjectInfo.Value.handAttachmentPointTransform.TransformPoint(attachedObject.initialPositionalOffset);
		}

		/// <summary>
		/// Gets the rotation targeted by an attached object
		/// </summary>
		/// <param name="attachedObject"></param>
		/// <returns></returns>
		protected override Quaternion TargetItemRotation(AttachedObject attachedObject)
		{
			// Rotation counterpart of TargetItemPosition: the blended pose rotation relative to
			// the anchor, or else the rotational offset stored at attach time.
			if (attachedObject.interactable != null && attachedObject.interactable.skeletonPoser != null &&
			    HasSkeleton() && BlendToPoserOnAttach)
			{
				Quaternion quaternion = Quaternion.Inverse(attachedObject.handAttachmentPointTransform.rotation) *
				                        ((m_refHandAnchorTr ? m_refHandAnchorTr : transform).rotation *
				                         attachedObject.interactable.skeletonPoser.GetBlendedPose(skeleton).rotation);
				return currentAttachedObjectInfo.Value.handAttachmentPointTransform.rotation * quaternion;
			}
			return currentAttachedObjectInfo.Value.handAttachmentPointTransform.rotation *
			       attachedObject.initialRotationalOffset;
		}
		
		/// <summary>
		/// Stops the sampling coroutine first, so a later vote cannot overwrite the interactable
		/// locked here.
		/// </summary>
		public override void HoverLock(Interactable interactable)
		{
			if (m_currentHoveringCoroutine != null)
			{
				StopCoroutine(m_currentHoveringCoroutine);
				m_currentHoveringCoroutine = null;
			}
			
			base.HoverLock(interactable);
		}

		/// <summary>
		/// Positions the desktop hand from the mouse. While an object or the button is held, the
		/// hand stays noSteamVRFallbackInteractorDistance along the mouse ray, so a dragged object
		/// keeps the depth at which it was picked.
		/// </summary>
		protected override void UpdateNoSteamVRFallback()
		{
			if (noSteamVRFallbackCamera)
			{
				Ray mouseRay = VSPlayer.Instance.GetCurrentDesktopCamera().ScreenPointToRay(InputManager.Instance
					.MousePosition);

				if (attachedObjects.Count > 0 || InputManager.Instance.GetMouseButton(0))
				{
					transform.position = mouseRay.origin + noSteamVRFallbackInteractorDistance * mouseRay.direction;
				}
				else
				{
					// When idle, the hand is first parked at 1000 units along the negative camera
					// forward from the world origin, then moved to the first hoverLayerMask hit
					// within noSteamVRFallbackMaxDistanceNoItem. Example with a maximum of 10: a
					// hit at 3 m puts the hand there and stores 3 as the drag depth. With no hit
					// the stored depth is reused, capped at 10; with no stored depth the previous
					// position is restored.
					Vector3 lastHandPosition = transform.position;
					transform.position = VSPlayer.Instance.GetCurrentCameraTransform().forward * -1000f;

					if (Physics.Raycast(mouseRay, out RaycastHit hit, noSteamVRFallbackMaxDistanceNoItem, hoverLayerMask))
					{
						transform.position = hit.point;
						noSteamVRFallbackInteractorDistance = Mathf.Min(noSteamVRFallbackMaxDistanceNoItem, hit.distance);
						
					}
					else if (noSteamVRFallbackInteractorDistance > 0)
					{
						transform.position = mouseRay.origin + Mathf.Min(noSteamVRFallbackMaxDistanceNoItem,
							noSteamVRFallbackInteractorDistance) * mouseRay.direction;
					}
					else
					{
						transform.position = lastHandPosition;
					}
				}
			}
		}

		protected override void OnDrawGizmos()
		{
			base.OnDrawGizmos();
		}

		/// <summary>
		/// Initialize controller and display
		/// Now use render model with steamVr_Override for avatar
		/// </summary>
		protected override void InitController()
		{
			//If needsinit is false , no need to create new controller
			if (!m_handNeedInit)
			{
				// Once initialized, later calls only reshow the controller when it should be
				// displayed; ReInitializeControllerOnChange forces a full run.
				if(DisplayController)
				{
					ShowController(false);
				}
				return;
			}
			
			// A configured renderModelPrefab uses the base initialization; otherwise the existing
			// m_renderModelInstance becomes the render model. With neither, the method returns
			// early and m_handNeedInit stays true, so the next call tries again.
			if (renderModelPrefab)
			{
				base.InitController();
			}
			else
			{
				//Detect if there is a render model
				if(m_renderModelInstance == null)
				{
					return;
				}
 
				if (spewDebugText)
				{
					HandDebugLog("Hand " + name + " connected with type " + handType);
				}
 
				//Save some settings
				bool previousMainRenderModelExists = mainRenderModel != null;
				EVRSkeletalMotionRange motionRange = EVRSkeletalMotionRange.WithController;
				// The range of motion carries over from the previous render model; the default is
				// WithController.
				if (previousMainRenderModelExists)
				{
					motionRange = mainRenderModel.GetSkeletonRangeOfMotion;
				}
 
				foreach (RenderModel renI in renderModels)
				{
					if (renI != null)
					{
						//check armik target to avoid deleting this one when hand is destroyed (go to watch), let's prevent it ;)
						Transform tr = renI.transform;
						if (tr == VSPlayer.Instance.VrIkLeftArmTarget || tr == VSPlayer.Instance.VrIkRightArmTarget)
						{
							// For IK arm targets only the RenderModel component is removed and the
							// GameObject stays; other render models are destroyed with their
							// objects.
							DestroyImmediate(renI);
						}
						else
						{
							GameObjectUtil.Destroy(renI.gameObject);
						}
					}
				}
				
				// The list is emptied and refilled with the new model alone, so mainRenderModel
				// becomes its only entry.
				renderModels.Clear();
 
				// Assign variables
				m_renderModelInstance.layer = gameObject.layer;
				m_renderModelInstance.tag = gameObject.tag;
 
				mainRenderModel = m_renderModelInstance.GetComponent<RenderModel>();
				renderModels.Add(mainRenderModel);
 
				if (previousMainRenderModelExists)
				{
					mainRenderModel.SetSkeletonRangeOfMotion(motionRange);
				}
				
				// Only in play mode. The broadcasts reach this hand's own components, including
				// OnHandInitialized here, and then the render model's.
				if (Application.isPlaying)
				{
					int deviceIndex = trackedObject.GetDeviceIndex();
					BroadcastMessage("SetInputSource", handType, SendMessageOptions.DontRequireReceiver);
					BroadcastMessage("OnHandInitialized", deviceIndex, SendMessageOptions.DontRequireReceiver);

					mainRenderModel.BroadcastMessage("SetInputSource", handType, SendMessageOptions.DontRequireReceiver);
					mainRenderModel.BroadcastMessage("OnHandInitialized", deviceIndex, SendMessageOptions.DontRequireReceiver);
				}
 
				// Must come after the render model assignment, since it reads mainRenderModel.
				InitializeSkeletonHand();
			}
			
			m_handNeedInit = false;
		}

		/// <summary>
		/// Only for a VsRenderModel with m_isUsingReadyPlayerMeHands. It points
		/// m_refSkeletonHandTransform at the avatar hand, the anchor at HandAnchor or else that
		/// hand, and objectAttachmentPoint at the anchor. The bracelet and menu are then placed
		/// from the skeleton's index and pinky metacarpals. Without that skeleton, the avatar
		/// Animator's proximal bones are used, and neither component is enabled on that path.
		/// </summary>
		private void InitializeSkeletonHand()
		{
			if (mainRenderModel is VsRenderModel && m_isUsingReadyPlayerMeHands)
			{
				VsRenderModel vsRenderModel = ((VsRenderModel)mainRenderModel);
				m_refSkeletonHandTransform = vsRenderModel.HandInstanceRef.transform;
				m_refHandAnchorTr = vsRenderModel.HandAnchor
					? vsRenderModel.HandAnchor.transform 
					: m_refSkeletonHandTransform;
				objectAttachmentPoint = m_refHandAnchorTr;

				VsSteamVrBehaviourSkeleton skeleton = vsRenderModel.GetSkeleton() as VsSteamVrBehaviourSkeleton;
				if (!skeleton)
				{
					skeleton =
						m_refSkeletonHandTransform.gameObject.GetComponent<VsSteamVrBehaviourSkeleton>();
				}

				if (skeleton != null)
				{
					if (!m_wristBracelet)
					{
						m_wristBracelet = GetComponentInChildren<WristBracelet>();
					}

					// The menu scale is read again only when the controller has just been found
					// here.
					if (!m_novaHandMenuController)
					{
						m_novaHandMenuController = GetComponentInChildren<NovaHandMenuController>();
						m_novaWatchLocalScale = m_novaHandMenuController.transform.localScale;
					}

					if (m_wristBracelet)
					{
						bool isLeft = handType == SteamVR_Input_Sources.LeftHand;
						Transform indexProximal = skeleton.GetBone(SteamVR_Skeleton_JointIndexes.indexMetacarpal);
						Transform pinkyProximal = skeleton.GetBone(SteamVR_Skeleton_JointIndexes.pinkyMetacarpal);

						SetWristBraceletPositionAndRotationBasedOnSkeleton(indexProximal, pinkyProximal, isLeft);
						m_wristBracelet.enabled = true;
					}

					if (m_novaHandMenuController)
					{
						bool isLeft = handType == SteamVR_Input_Sources.LeftHand;
						SetNovaHandMenuPositionAndRotationBasedOnSkeleton(isLeft);
						m_novaHandMenuController.enabled = true;
					}
				}
				else
				{
					Debug.LogError("OnRenderingNewHand :: No VsSteamVrBehaviourSkeleton found on skeleton");
					Animator avatarAnimator = VSPlayer.Instance.AvatarAnimator;
					if (avatarAnimator)
					{
						bool isLeft = handType == SteamVR_Input_Sources.LeftHand;
						Transform indexProximal =
							avatarAnimator.GetBoneTransform(isLeft
								? HumanBodyBones.LeftIndexProximal
								: HumanBodyBones.RightIndexProximal);
						Transform pinkyProximal =
							avatarAnimator.GetBoneTransform(isLeft
								? HumanBodyBones.LeftLittleProximal
								: HumanBodyBones.RightLittleProximal);

						SetWristBraceletPositionAndRotationBasedOnSkeleton(indexProximal, pinkyProximal, isLeft);
						SetNovaHandMenuPositionAndRotationBasedOnSkeleton(isLeft);
					}
					else
					{
						Debug.LogError("OnRenderingNewHand :: No Animator found on skeleton");
					}
				}
			}
		}


		/// <summary>
		/// The cross product of wrist-to-index and wrist-to-pinky is normal to the palm plane. It
		/// is negated for the left hand because the two vectors swap sides on a mirrored hand,
		/// which puts both bracelets on the same side of their hands. The bracelet is placed
		/// m_distOfWristBraceletToWrist (5 cm by default) along that normal, parented to the hand
		/// with identity local rotation. Both bones must be non-null.
		/// </summary>
		private void SetWristBraceletPositionAndRotationBasedOnSkeleton(Transform indexProximal, Transform pinkyProximal, bool isLeft)
		{
			if (!m_wristBracelet)
			{
				return;
			}

			Vector3 handPosition = m_refSkeletonHandTransform.position;
			Vector3 distanceIndexFromWrist = indexProximal.position - handPosition;
			Vector3 distancePinkyFromWrist = pinkyProximal.position - handPosition;

			Vector3 perpendicularDistance = Vector3.Cross(distanceIndexFromWrist, distancePinkyFromWrist);
			perpendicularDistance *= isLeft? -1 : 1;

			Transform wristBraceletTransform = m_wristBracelet.transform;
			wristBraceletTransform.parent = m_refSkeletonHandTransform;
			wristBraceletTransform.position = m_refSkeletonHandTransform.position + perpendicularDistance.normalized * m_distOfWristBraceletToWrist;
			wristBraceletTransform.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// Parents the menu to the skeleton hand at m_localDistOfWristBraceletToWrist with the
		/// scale recorded earlier; the right hand's menu is turned 180 degrees about local Z.
		/// </summary>
		private void SetNovaHandMenuPositionAndRotationBasedOnSkeleton(bool isLeft)
		{
			if (!m_novaHandMenuController)
			{
				return;
			}
			
			m_novaHandMenuController.SetHand(this);
			Transform novaHandMenuTransform = m_novaHandMenuController.transform;
			novaHandMenuTransform.parent = m_refSkeletonHandTransform;
			novaHandMenuTransform.localScale = m_novaWatchLocalScale;
			novaHandMenuTransform.localPosition = m_localDistOfWristBraceletToWrist;
			novaHandMenuTransform.localRotation = Quaternion.identity;
			if (!isLeft)
			{
				novaHandMenuTransform.localRotation *= Quaternion.Euler(0, 0, 180);
			}
		}

		/// <summary>
		/// Moves the bracelet back under this hand's root. The warning appears only when neither
		/// watch exists; ResetNovaWatch makes the same check, so calling both logs it twice.
		/// </summary>
		public void ResetWatch()
		{
			if (!m_wristBracelet)
			{
				if (!m_novaHandMenuController)
				{
					Debug.LogWarning($"No WristBracelet nor NovaHandMenuController found for {gameObject.name}");
				}

				return;
			}

			if (m_wristBracelet.transform.parent == transform)
			{
				return;
			}

			m_wristBracelet.transform.parent = transform;
		}

		public void ResetNovaWatch()
		{
			if (!m_novaHandMenuController)
			{
				if (!m_wristBracelet)
				{
					Debug.LogWarning($"No WristBracelet nor NovaHandMenuController found for {gameObject.name}");
				}

				return;
			}

			if (m_novaHandMenuController.transform.parent == transform)
			{
				return;
			}

			m_novaHandMenuController.transform.parent = transform;
		}

		/// <summary>
		/// force initialization of hand
		/// </summary>
		public void ReInitializeControllerOnChange()
		{
			// Clearing the guard makes InitController rebuild the render model setup instead of
			// only reshowing the controller.
			m_handNeedInit = true;
			InitController();
		}


		protected override void OnDestroy()
		{
			base.OnDestroy();
			VSPlayer.BeforeSwitchingToVr -= BeforePlacingHeadset;
			VSPlayer.BeforeSwitchingToDesktop -= BeforeRemovingHeadset;
		}
		#region SteamVRInterractionOverride

		/// <summary>
		/// Haptic pulses are dropped in power wall mode and go to the base hand otherwise.
		/// </summary>
		public override void TriggerHapticPulse(ushort microSecondsDuration)
		{
			if (!InputManager.IsPowerWallMode())
			{
				base.TriggerHapticPulse(microSecondsDuration);
			}
		}

		public override void TriggerHapticPulse(float duration, float frequency, float amplitude)
		{
			if (!InputManager.IsPowerWallMode())
			{
				base.TriggerHapticPulse(duration, frequency, amplitude);
			}
		}

		/// <summary>
		/// In power wall mode the velocity comes from the finite differences taken in Update
		/// instead of from tracking, and timeOffset is ignored.
		/// </summary>
		public override Vector3 GetTrackedObjectVelocity(float timeOffset = 0)
		{
			Vector3 velocity;
			if (!InputManager.IsPowerWallMode())
			{
				velocity = base.GetTrackedObjectVelocity(timeOffset);
			}
			else
			{
				velocity = GetCurrentCalculatedVelocityHandPowerWall();
			}

			return velocity;
		}

		public override Vector3 GetTrackedObjectAngularVelocity(float timeOffset = 0)
		{
			Vector3 velocity;
			if (!InputManager.IsPowerWallMode())
			{
				velocity = base.GetTrackedObjectAngularVelocity(timeOffset);
			}
			else
			{
				velocity = m_calculatedAngularVelocity;
			}

			return velocity;
		}

		/// <summary>
		/// In power wall mode the peak estimates are the averaged linear velocity and the last
		/// frame's angular velocity, so a throw uses the mean of the last three frames.
		/// </summary>
		public override void GetEstimatedPeakVelocities(out Vector3 velocity, out Vector3 angularVelocity)
		{
			if (!InputManager.IsPowerWallMode())
			{
				base.GetEstimatedPeakVelocities(out velocity, out angularVelocity);
			}
			else
			{
				velocity = GetCurrentCalculatedVelocityHandPowerWall();
				angularVelocity = m_calculatedAngularVelocity;
			}
		}
		#endregion

		/// <summary>
		/// Caches the pose component on first use; without one, nothing happens.
		/// </summary>
		public void SteamVRBehaviourPoseSetActive(bool setActive)
		{
			if (m_steamVRBehaviourPose == null)
			{
				m_steamVRBehaviourPose = GetComponent<SteamVR_Behaviour_Pose>();
			}

			if (m_steamVRBehaviourPose != null)
			{
				m_steamVRBehaviourPose.enabled = setActive;
			}
		}

		#region NovaUIElementsProcedures
		
		/// <summary>
		/// Detaches the menu from the hand and shows it in front of the head. It is parented to the
		/// player, placed distanceZfromPlayer along the head's forward, then set to head height
		/// minus offsetY. Example: head at y 1.7, offsetY 0.3 and distance 0.5 put it 0.5 m along
		/// the gaze at y 1.4. It is then turned to face the head and rotated 180 degrees about Y
		/// and -90 degrees about Z.
		/// </summary>
		public void SetNovaHandMenuInFrontOfUser(float offsetY, float distanceZfromPlayer)
		{
			Transform novaHandMenuTransform = m_novaHandMenuController.transform;
			novaHandMenuTransform.parent = VSPlayer.Instance.transform;
			Vector3 position = VSPlayer.Instance.hmdTransform.position;
			novaHandMenuTransform.position = position + VSPlayer.Instance.hmdTransform.forward * distanceZfromPlayer;
			Vector3 novaWatchPosition = novaHandMenuTransform.position;
			Vector3 newWatchPosition = new Vector3(novaWatchPosition.x, position.y - offsetY,
				novaWatchPosition.z);
			novaHandMenuTransform.position = newWatchPosition;
			
			novaHandMenuTransform.localRotation = Quaternion.identity;
			novaHandMenuTransform.LookAt(VSPlayer.Instance.hmdTransform);
			novaHandMenuTransform.localRotation =
				novaHandMenuTransform.localRotation * (Quaternion.Euler(0, 180, 0) * Quaternion.Euler(0, 0, -90));

			m_novaHandMenuController.ForceHideShowMontre(true);
		}

		/// <summary>
		/// Reverses SetNovaHandMenuInFrontOfUser by parenting the menu to the skeleton hand again
		/// at its wrist offset.
		/// </summary>
		public void ReturnNovaHandMenuToHand()
		{
			bool isLeft = handType == SteamVR_Input_Sources.LeftHand;
			SetNovaHandMenuPositionAndRotationBasedOnSkeleton(isLeft);
			m_novaHandMenuController.ForceHideShowMontre(false);
		}

		#endregion


		/// <summary>
		/// Mean of the three ring-buffer samples: samples of 1, 2 and 3 m/s along X average to 2
		/// m/s.
		/// </summary>
		private Vector3 GetCurrentCalculatedVelocityHandPowerWall()
		{
			Vector3 results = Vector3.zero;
			foreach (Vector3 value in m_listCalculatedVelocity)
			{
				results += value;
			}

			return results / m_listCalculatedVelocity.Count;
		}

		/// <summary>
		/// In VR mode this returns at once. On desktop the sampling coroutine and any pending
		/// invoked UpdateHovering are cancelled and the model highlight removed, so the highlight
		/// does not stay lit while the hand is off.
		/// </summary>
		protected override void OnDisable()
		{
			if (VSPlayer.Instance.IsVRMode())
			{
				return;
			}

			if (m_currentHoveringCoroutine != null)
			{
				StopCoroutine(m_currentHoveringCoroutine);
			}
			m_currentHoveringCoroutine = null;
			
			CancelInvoke("UpdateHovering");
			TryUndisplayModelHighlight();
		}
	}
}
