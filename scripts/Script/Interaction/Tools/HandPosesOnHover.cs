/*
 * Gives a VR hand feedback while it hovers over this object: a blended hand pose, material or
 * image highlighting, haptic pulses, a sound and an optional controller button hint. Hover
 * messages from the hand first pass the distance check in IsPreviousHoveredGameObjectStillCloser.
 * DoHandPosesAndUserFeedbackOnHover then highlights the object, makes it the hand's
 * HoveredGameObject and, for a newly hovered object, calls SetHandPose, which records the hover
 * finger bone position and starts HoverStartCoroutine through the hand. On hover end, disable or
 * destroy, HoverEndCoroutine waits until that bone has moved away or a timeout passes, then blends
 * the hand back to its skeleton; m_currentHandsWithPose tracks which hands still wear a pose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Script.Interaction.SelectionSystem;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using Script.CONFIGURATION;
using Script.Interaction.SelectionSystem.Raycast;


namespace Script.Interaction.Tools
{
	[RequireComponent(typeof(DefaultSelectionnable))]
	public class HandPosesOnHover : MonoBehaviour, IRaycastable
	{
		[SerializeField] private bool m_showControllerHintOnHovering;
		[SerializeField] private bool m_allowHandPosesOnRaycast;

		[SerializeField] private ManualPoseTypes m_poseTypeOnRaycast = ManualPoseTypes.CategoriesAndNavigationTools;

		[SerializeField]
		private bool m_hasHapticsOnBegin = true;

		[SerializeField]
		private bool m_hasHapticsOnUpdate = false;

		[Obsolete] private float m_hapticsDuration = 0.05f;
		[Obsolete] private float m_hapticsFrequency = 20;
		[Obsolete] private float m_hapticsAmplitude = 0.1f;

		[SerializeField] private bool m_hasAudioClipOnBegin;
		[SerializeField] private AudioSource m_audioSource;
		[SerializeField] private AudioClip m_hoveredSound;

		[SerializeField] private bool m_hasHighlightOnHovered;
		[SerializeField] private bool m_useSteamVrHoverHighlight;
		[SerializeField] private Material m_hoverMaterial;
		[SerializeField] private Material m_steamVrHoverHighlightMaterial;
		/// <summary>
		/// Seconds between steps of the pulsing outline width in HighlightChanges.
		/// </summary>
		[SerializeField] private float m_steamVrHoverSwitchPeriod = 0.1f;

		[SerializeField] private bool m_hasImageHighlightOnHovered;
		[SerializeField] private Image m_imageToHighlight;
		[SerializeField] private Color m_imageHighlightColor = Color.green;

		/// <summary>
		/// StartHighlighting appends the highlight materials at the end of each renderer's array
		/// and StopHighlighting trims the same count from the end, so nothing else may append
		/// materials between those two calls.
		/// </summary>
		[SerializeField] private Renderer[] m_renderers;
		/// <summary>
		/// Pulse coroutine for the outline; overwritten for each renderer in StartHighlighting and
		/// cleared when stopped or when HighlightChanges times out.
		/// </summary>
		private IEnumerator m_steamVrHighlightCoroutine;
		private Color m_initialColorHighlightedImage;

		private bool m_controllerStateOnHoveringBegin;

		/// <summary>
		/// Filled from this GameObject in Start when left empty; the RequireComponent attribute
		/// makes sure one exists.
		/// </summary>
		[SerializeField] private DefaultSelectionnable m_selectionnable;

		[SerializeField] private ManualPoseTypes m_manualPoseType;

		/// <summary>
		/// Names of blending behaviours looked up on the hand's HoveringPoser; they must match the
		/// names configured on that poser.
		/// </summary>
		private static readonly string S_CATEGORY_AND_NAV_POSE = "CategoryAndNavigationTools";
		private static readonly string S_TOOLS_POSE = "Tools";
		private static readonly string S_STANDARD_POSE = "Standard";

		/// <summary>
		/// Seconds after which HighlightChanges and HoverEndCoroutine stop waiting.
		/// </summary>
		private float m_maxTimeOutForCoroutines = 3;
		/// <summary>
		/// Distance the hover finger bone must move from m_initialBonePosition before
		/// HoverEndCoroutine restores the standard pose.
		/// </summary>
		[SerializeField] private float m_maxDistBeforeReturningToStandardHandPose = .1f;

		/// <summary>
		/// Set by SetHandPose and shared by all hands, so the latest SetHandPose call sets the
		/// reference point for every running HoverEndCoroutine.
		/// </summary>
		private Vector3 m_initialBonePosition;
		private Vector3 m_outBonePosition;
		private Vector3 m_inBonePosition;

		/// <summary>
		/// True when the last hover began on an object other than the hand's current
		/// HoveredGameObject; gates the pose, haptics and sound so repeated hover messages for the
		/// same object don't restart them.
		/// </summary>
		private bool m_newGameObjectHovered;

		/// <summary>
		/// Cached shader property ID so SetFloat avoids a string lookup on every pulse step.
		/// </summary>
		private static readonly int GFlOutlineWidth = Shader.PropertyToID("g_flOutlineWidth");
		/// <summary>
		/// Hands whose pose was set by this component; ResetHandPosesToNormal walks it on disable
		/// and destroy.
		/// </summary>
		private List<VSHand> m_currentHandsWithPose = new List<VSHand>();
		public bool IsHighlighted { get; private set; }

		public enum ManualPoseTypes
		{
			Default,
			CategoriesAndNavigationTools,
			Tools
		}

		public ManualPoseTypes HandPose => m_manualPoseType;

		/// <summary>
		/// Maps the pose type to the action whose button hint is shown or hidden: Grab for
		/// categories and navigation tools, GrabGrip for tools, and null for Default.
		/// </summary>
		private SteamVR_Action_Boolean GetHandActionBasedOnPoseType(Valve.VR.InteractionSystem.Hand hand)
		{
			SteamVR_Action_Boolean actionOut = null;
			switch (m_manualPoseType)
			{
				case ManualPoseTypes.CategoriesAndNavigationTools:
					actionOut = InputManager.Instance.Grab;
					break;
				case ManualPoseTypes.Tools:
					actionOut = InputManager.Instance.GrabGrip;
					break;
				case ManualPoseTypes.Default:
				default:
					break;
			}

			return actionOut;
		}

		#region Unity events functions

		private void Start()
		{
			if (!m_selectionnable)
			{
				m_selectionnable = GetComponent<DefaultSelectionnable>();
			}

			if (m_selectionnable)
			{
				// Enabled only when both haptic flags are off; with either flag set, this
				// component sends the hover haptics itself.
				m_selectionnable.HasTriggerResponseActivated = !m_hasHapticsOnBegin && !m_hasHapticsOnUpdate;
			}

			if (m_hasImageHighlightOnHovered)
			{
				if (m_imageToHighlight)
				{
					// Stored so StopHighlighting can restore the image color.
					m_initialColorHighlightedImage = m_imageToHighlight.color;
				}
			}
		}

		#endregion

		#region pose and lab bottle events functions

		/// <summary>
		/// Sent by the hand when hover starts; ignored while the hand holds an object or outside VR
		/// mode.
		/// </summary>
		public void OnHandHoverBegin(Valve.VR.InteractionSystem.Hand standardHand)
		{
			if (!enabled || standardHand.currentAttachedObject || !InputManager.IsVRMode())
			{
				return;
			}

			VSHand hand = standardHand as VSHand;
			// Compared before DoHandPosesAndUserFeedbackOnHover replaces HoveredGameObject, so
			// re-entering the object the hand already points at doesn't restart the pose.
			m_newGameObjectHovered = gameObject != hand.HoveredGameObject;
			//if the new hovered object is further than the the previous hovered object, don't do anything
			if (m_newGameObjectHovered && IsPreviousHoveredGameObjectStillCloser(hand))
			{
				return;
			}

			DoHandPosesAndUserFeedbackOnHover(hand);
		}

		/// <summary>
		/// Sent when the hand picks up this object: the hover feedback is torn down at once instead
		/// of waiting for the finger to move away.
		/// </summary>
		void OnAttachedToHand(Valve.VR.InteractionSystem.Hand standardHand)
		{
			if (!enabled || !InputManager.IsVRMode())
			{
				return;
			}

			VSHand hand = standardHand as VSHand;

			if (!hand)
			{
				return;
			}

			StopHighlighting();

			hand.StopHandPoseCoroutine();

			HideTooltips(hand);

			if (hand.skeleton != null)
			{
				SteamVR_Skeleton_Poser handPoser = hand.HoveringPoser;

				// Zeroes both pose weights so the held pose starts without the hover blend.
				handPoser.SetBlendingBehaviourValue(S_TOOLS_POSE, 0);
				handPoser.SetBlendingBehaviourValue(S_CATEGORY_AND_NAV_POSE, 0);

				// With BlendToPoserOnAttach the poser stays active with the hover behaviours
				// turned off; otherwise the hand returns to its skeleton over 0.1 seconds.
				if (hand.BlendToPoserOnAttach)
				{
					handPoser.SetBlendingBehaviourEnabled(S_CATEGORY_AND_NAV_POSE, false);
					handPoser.SetBlendingBehaviourEnabled(S_TOOLS_POSE, false);
				}
				else
				{
					hand.skeleton.BlendToSkeleton(0.1f);
				}

				hand.HoveredGameObject = null;
			}
		}

		/// <summary>
		/// Sent every frame while hovering. Acts only after a hover began on a new object, and
		/// re-applies the feedback when the hand has since taken another HoveredGameObject and this
		/// object is now clearly closer.
		/// </summary>
		private void HandHoverUpdate(Valve.VR.InteractionSystem.Hand standardHand)
		{
			if (!enabled || standardHand.currentAttachedObject || !InputManager.IsVRMode() || !m_newGameObjectHovered)
			{
				return;
			}

			VSHand hand = standardHand as VSHand;

			if (hand.HoveredGameObject == gameObject)
			{
				return;
			}

			//if the new hovered object is further than the the previous hovered object, don't do anything
			if (IsPreviousHoveredGameObjectStillCloser(hand))
			{
				return;
			}

			m_newGameObjectHovered = true;

			DoHandPosesAndUserFeedbackOnHover(hand);

			// These haptics fire only on the frames where the feedback is re-applied, not on every
			// hover frame.
			if (m_hasHapticsOnUpdate)
			{
				if (!InputManager.IsVRMode())
				{
					return;
				}

				hand.TriggerHapticPulse(ConfigurationMenu.HandInteractionHapticsDuration,
					ConfigurationMenu.HandInteractionHapticsFrequency,
					ConfigurationMenu.HandInteractionHapticsAmplitude);
			}
		}

		/// <summary>
		/// The highlight is removed on every hover end, even when this object never took over the
		/// hand's pose.
		/// </summary>
		public void OnHandHoverEnd(Valve.VR.InteractionSystem.Hand standardHand)
		{
			if (!enabled || !InputManager.IsVRMode())
			{
				return;
			}

			VSHand hand = standardHand as VSHand;

			StopHighlighting();

			// Without a new-object hover this component set no pose, so there is nothing to
			// return.
			if (!m_newGameObjectHovered)
			{
				return;
			}

			if (hand.currentAttachedObject)
			{
				return;
			}

			if (hand.skeleton != null)
			{
				// The return to the standard pose waits until the finger has moved away; the
				// callback passed with it runs ResetAllToStandardState for this hand.
				hand.SetHandPoseCoroutine(
					HoverEndCoroutine(hand, hand.mainRenderModel.GetBone((int)hand.fingerJointHover),
						m_maxDistBeforeReturningToStandardHandPose),
					() => { ResetAllToStandardState(hand); }
				);
			}
		}

		#endregion

		#region raycast events functions

		/// <summary>
		/// Raycast hovering produces no pose or highlight here.
		/// </summary>
		public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct raycastStruct)
		{
		}


		public void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
		{
		}

		public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
		{
		}

		public void OnRaycastHoverEnd()
		{
		}

		#endregion

		/// <summary>
		/// Hides a hint only when hints are enabled for this component.
		/// </summary>
		private void HideTooltips(Valve.VR.InteractionSystem.Hand hand)
		{
			if (!m_showControllerHintOnHovering)
			{
				return;
			}

			ControllerButtonHints.HideButtonHint(hand, GetHandActionBasedOnPoseType(hand));
		}

		#region highlight events functions

		/// <summary>
		/// Guarded by IsHighlighted so repeated hover calls don't append highlight materials twice.
		/// </summary>
		public void StartHighlighting()
		{
			if (IsHighlighted)
			{
				return;
			}

			if (m_hasHighlightOnHovered || m_useSteamVrHoverHighlight || m_hasImageHighlightOnHovered)
			{
				if (m_hasImageHighlightOnHovered && m_imageToHighlight)
				{
					m_imageToHighlight.color = m_imageHighlightColor;
				}

				// With no renderers only the image tint applies, but the state is still marked
				// highlighted so StopHighlighting restores the image color.
				if (m_renderers.IsNullOrEmpty())
				{
					IsHighlighted = true;
					return;
				}

				foreach (Renderer meshRenderer in m_renderers)
				{
					if (!meshRenderer)
					{
						continue;
					}

					if (m_hoverMaterial || m_steamVrHoverHighlightMaterial)
					{
						// One slot per enabled highlight kind. Example: a renderer with 3
						// materials and both kinds enabled gets a 5-slot array, hover material at
						// index 3 and the SteamVR outline at index 4; with one kind, that material
						// lands at index 3.
						int numberOfAddedHighlights = m_hasHighlightOnHovered && m_useSteamVrHoverHighlight ? 2 : 1;

						Material[] materialsTemp = new Material[meshRenderer.materials.Length + numberOfAddedHighlights];

						for (int i = 0; i < meshRenderer.materials.Length; i++)
						{
							materialsTemp[i] = meshRenderer.materials[i];
						}

						int lastMaterialIndex = materialsTemp.Length;

						if (m_hasHighlightOnHovered)
						{
							materialsTemp[lastMaterialIndex - numberOfAddedHighlights] = m_hoverMaterial;
						}

						if (m_useSteamVrHoverHighlight)
						{
							materialsTemp[lastMaterialIndex - 1] = m_steamVrHoverHighlightMaterial;
						}

						// Assigning the array back is required because Renderer.materials returns
						// a copy of the array.
						meshRenderer.materials = materialsTemp;

						if (m_useSteamVrHoverHighlight)
						{
							// Pulses the material read back from the renderer, which is that
							// renderer's own instance, so the outline width changes on this
							// renderer only.
							m_steamVrHighlightCoroutine = HighlightChanges(m_steamVrHoverSwitchPeriod,
								meshRenderer.materials[lastMaterialIndex - 1]);

							StartCoroutine(m_steamVrHighlightCoroutine);
						}
					}
				}

				IsHighlighted = true;
			}
		}

		public void StopHighlighting()
		{
			if (!IsHighlighted)
			{
				return;
			}

			if (m_hasHighlightOnHovered || m_useSteamVrHoverHighlight || m_hasImageHighlightOnHovered)
			{
				if (m_hasImageHighlightOnHovered && m_imageToHighlight)
				{
					m_imageToHighlight.color = m_initialColorHighlightedImage;
				}

				if (m_renderers.IsNullOrEmpty())
				{
					IsHighlighted = false;
					return;
				}

				foreach (Renderer meshRenderer in m_renderers)
				{
					if (!meshRenderer)
					{
						continue;
					}

					if (m_steamVrHighlightCoroutine != null)
					{
						StopCoroutine(m_steamVrHighlightCoroutine);
						m_steamVrHighlightCoroutine = null;
					}

					// Removes as many trailing materials as StartHighlighting added, using the
					// current flags, so the highlight flags must stay the same between the two
					// calls.
					int numberOfAddedHighlights = m_hasHighlightOnHovered && m_useSteamVrHoverHighlight ? 2 : 1;

					int initialAmountOfRenderers = meshRenderer.materials.Length;
					// A renderer with no more materials than the highlight count exits the whole
					// method: later renderers keep their materials and IsHighlighted stays true.
					if (numberOfAddedHighlights >= initialAmountOfRenderers)
					{
						return;
					}

					Material[] materialsTemp = new Material[initialAmountOfRenderers - numberOfAddedHighlights];

					for (int i = 0; i < materialsTemp.Length; i++)
					{
						materialsTemp[i] = meshRenderer.materials[i];
					}

					meshRenderer.materials = materialsTemp;
				}

				IsHighlighted = false;
			}
		}

		/// <summary>
		/// Pulses the outline width between 0 and about 0.03 in 0.005 steps, one step per period.
		/// Example: 0.025, 0.03, then 0.035 exceeds the limit, so the step flips to -0.005 and the
		/// value is pulled back by 0.01 to 0.025; reaching -0.005 flips it up again to 0.005.
		/// </summary>
		IEnumerator HighlightChanges(float period, Material material)
		{
			float currentPeriodTime = 0;
			float currentCount = 0;
			float added = 0.005f;

			float currentTime = 0;

			while (true)
			{
				float deltaTime = Time.deltaTime;
				currentPeriodTime += deltaTime;
				currentTime += deltaTime;

				// After the timeout the pulse stops and the width is left at the current step
				// value.
				if (currentTime >= m_maxTimeOutForCoroutines)
				{
					material.SetFloat(GFlOutlineWidth, added);
					m_steamVrHighlightCoroutine = null;

					break;
				}

				if (currentPeriodTime >= period)
				{
					currentCount += added;

					if (currentCount > 0.03f || currentCount < 0)
					{
						added = -added;
						currentCount += 2 * added;
					}

					material.SetFloat(GFlOutlineWidth, currentCount);
					// Subtracting the period instead of zeroing keeps the leftover time, so steps
					// don't drift.
					currentPeriodTime -= period;
				}

				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Appends the outline material with a fixed width, apart from the hover state; the width
		/// is set on the serialized material before it is assigned.
		/// </summary>
		public void AddSteamVrHighlight(float width = 0.01f)
		{
			if (m_renderers.IsNullOrEmpty())
			{
				return;
			}

			foreach (Renderer meshRenderer in m_renderers)
			{
				if (!meshRenderer)
				{
					continue;
				}

				Material[] materialsTemp = new Material[meshRenderer.materials.Length + 1];

				for (int i = 0; i < meshRenderer.materials.Length; i++)
				{
					materialsTemp[i] = meshRenderer.materials[i];
				}

				int lastMaterialIndex = materialsTemp.Length;

				materialsTemp[lastMaterialIndex - 1] = m_steamVrHoverHighlightMaterial;
				materialsTemp[lastMaterialIndex - 1].SetFloat(GFlOutlineWidth, width);

				meshRenderer.materials = materialsTemp;
			}
		}

		/// <summary>
		/// Removes the first material whose name contains HoverHighlight; if none matches, the
		/// index stays 0 and the first material is removed.
		/// </summary>
		public void RemoveSteamVrHighlight()
		{
			if (m_renderers.IsNullOrEmpty())
			{
				return;
			}

			foreach (Renderer meshRenderer in m_renderers)
			{
				int initialAmountOfMaterials = meshRenderer.materials.Length;

				if (initialAmountOfMaterials == 0)
				{
					// An empty renderer ends the whole method, skipping any renderers after it.
					return;
				}

				int materialToRemoveIndex = 0;
				for (int i = 0; i < initialAmountOfMaterials; i++)
				{
					if (meshRenderer.materials[i].name.Contains("HoverHighlight"))
					{
						materialToRemoveIndex = i;
						break;
					}
				}

				Material[] materialsTemp = new Material[initialAmountOfMaterials - 1];

				int correctedIndex = 0;
				for (int i = 0; i < initialAmountOfMaterials; i++)
				{
					if (i != materialToRemoveIndex)
					{
						// Materials after the removed one shift down by one. Example: A, B,
						// HoverHighlight, C with index 2 becomes A, B, C.
						correctedIndex = i < materialToRemoveIndex ? i : i - 1;
						materialsTemp[correctedIndex] = meshRenderer.materials[i];
					}
				}

				meshRenderer.materials = materialsTemp;
			}
		}

		#endregion

		//states can be: Default | CategoriesAndNavigationTools | Tools

		#region hand poses events functions

		private IEnumerator HoverStartCoroutine(VSHand hand, ManualPoseTypes manualPoseTypes)
		{
			// Over 10 steps of at least 0.01 seconds, the pose weight rises 0.5, 0.55 up to 0.95
			// while Standard falls 0.5 down to 0.05; then the pose is set to 1 and Standard is
			// switched off. Default skips the animation.
			hand.HoveringPoser.SetBlendingBehaviourEnabled(S_STANDARD_POSE, true);
			switch (manualPoseTypes)
			{
				case ManualPoseTypes.CategoriesAndNavigationTools:
					for (int i = 0; i < 10; i++)
					{
						float rate = i * 0.05f;

						hand.HoveringPoser.SetBlendingBehaviourValue(S_CATEGORY_AND_NAV_POSE, .5f + rate);
						hand.HoveringPoser.SetBlendingBehaviourValue(S_STANDARD_POSE, .5f - rate);

						yield return new WaitForSeconds(0.01f);
					}

					hand.HoveringPoser.SetBlendingBehaviourValue(S_CATEGORY_AND_NAV_POSE, 1);
					break;
				case ManualPoseTypes.Tools:
					for (int i = 0; i < 10; i++)
					{
						float rate = i * 0.05f;

						hand.HoveringPoser.SetBlendingBehaviourValue(S_TOOLS_POSE, .5f + rate);
						hand.HoveringPoser.SetBlendingBehaviourValue(S_STANDARD_POSE, .5f - rate);

						yield return new WaitForSeconds(0.01f);
					}

					hand.HoveringPoser.SetBlendingBehaviourValue(S_TOOLS_POSE, 1);
					break;
				case ManualPoseTypes.Default:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(manualPoseTypes), manualPoseTypes, null);
			}

			hand.HoveringPoser.SetBlendingBehaviourValue(S_STANDARD_POSE, 0);
			hand.HoveringPoser.SetBlendingBehaviourEnabled(S_STANDARD_POSE, false);
		}

		/// <summary>
		/// Holds the hover pose until the bone is at least distanceMax from m_initialBonePosition,
		/// the timeout passes or the bone is gone, then clears the pose and hints, blends the hand
		/// to its skeleton over 0.1 seconds and shows the controller again.
		/// </summary>
		private IEnumerator HoverEndCoroutine(VSHand hand, Transform boneTransform, float distanceMax)
		{
			float distance = Vector3.Distance(boneTransform.position, m_initialBonePosition);
			float currentTime = 0;

			SteamVR_Skeleton_Poser handPoser = hand.HoveringPoser;

			// If the bone is already far enough away, the loop is skipped and the reset runs
			// before the first yield.
			while (distance < distanceMax)
			{
				currentTime += Time.deltaTime;

				if (currentTime >= m_maxTimeOutForCoroutines ||
				    boneTransform == null)
				{
					break;
				}

				distance = Vector3.Distance(boneTransform.position, m_initialBonePosition);

				yield return new WaitForEndOfFrame();
			}

			if (m_showControllerHintOnHovering)
			{
				HideTooltips(hand);
			}

			ResetAllToStandardState(hand);

			handPoser.SetBlendingBehaviourEnabled(S_CATEGORY_AND_NAV_POSE, false);
			handPoser.SetBlendingBehaviourEnabled(S_TOOLS_POSE, false);
			hand.skeleton.BlendToSkeleton(0.1f);
			hand.HoveredGameObject = null;

			if (hand.DisplayController)
			{
				hand.ShowController(false);
			}
		}

		//if the new hovered object is further than the the previous hovered object, don't do anything
		private bool IsPreviousHoveredGameObjectStillCloser(VSHand hand)
		{
			// Distances run from the hover finger bone when useFingerJointHover is set, otherwise
			// from the hand origin, to each object's transform position.
			var previousHoverObject = hand.HoveredGameObject;
			if (previousHoverObject)
			{
				Vector3 handHoverDistancePoint = hand.useFingerJointHover
					? hand.mainRenderModel.GetBonePosition((int)hand.fingerJointHover)
					: hand.transform.position;
				float previousDistance = Vector3.Distance(handHoverDistancePoint, previousHoverObject.transform.position);
				float newFoundDistance = Vector3.Distance(handHoverDistancePoint, transform.position);

				// The new object must be more than 0.015 closer to win. Example: previous at 0.10
				// and new at 0.09 gives 0.105 >= 0.10, so the previous object stays; new at 0.08
				// gives 0.095 and this object takes over.
				if (newFoundDistance + 0.015f >= previousDistance)
				{
					return true;
				}
			}

			// With no previous hovered object this one takes over.
			return false;
		}

		/// <summary>
		/// Without a skeleton nothing beyond stopping the pose coroutine happens, not even
		/// highlighting. Haptics, sound and the pose change only for a newly hovered object.
		/// </summary>
		private void DoHandPosesAndUserFeedbackOnHover(VSHand hand)
		{
			if (m_newGameObjectHovered)
			{
				hand.StopHandPoseCoroutine();
			}

			if (hand.skeleton != null)
			{
				// Once this object is the hand's HoveredGameObject, hover messages from other
				// objects must pass the distance check.
				hand.HoveredGameObject = gameObject;

				StartHighlighting();

				if (m_newGameObjectHovered)
				{
					if (m_hasHapticsOnBegin && InputManager.IsVRMode())
					{
						hand.TriggerHapticPulse(ConfigurationMenu.HandInteractionHapticsDuration,
							ConfigurationMenu.HandInteractionHapticsFrequency,
							ConfigurationMenu.HandInteractionHapticsAmplitude);
					}

					if (m_hasAudioClipOnBegin)
					{
						m_audioSource?.PlayOneShot(m_hoveredSound);
					}

					SetHandPose(hand);
				}
			}
		}

		/// <summary>
		/// Default enables the same behaviours as CategoriesAndNavigationTools, but
		/// HoverStartCoroutine does not animate its weights.
		/// </summary>
		private void SetHandPose(VSHand hand)
		{
			// Reference point for the distance check in HoverEndCoroutine.
			m_initialBonePosition = hand.mainRenderModel.GetBone((int)hand.fingerJointHover).position;

			SteamVR_Skeleton_Poser handPoser = hand.HoveringPoser;

			switch (m_manualPoseType)
			{
				case ManualPoseTypes.Default:
					handPoser.SetBlendingBehaviourEnabled(S_CATEGORY_AND_NAV_POSE, true);
					handPoser.SetBlendingBehaviourEnabled(S_TOOLS_POSE, false);
					break;
				case ManualPoseTypes.CategoriesAndNavigationTools:
					handPoser.SetBlendingBehaviourEnabled(S_CATEGORY_AND_NAV_POSE, true);
					handPoser.SetBlendingBehaviourEnabled(S_TOOLS_POSE, false);
					break;
				case ManualPoseTypes.Tools:
					handPoser.SetBlendingBehaviourEnabled(S_TOOLS_POSE, true);
					handPoser.SetBlendingBehaviourEnabled(S_CATEGORY_AND_NAV_POSE, false);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			handPoser.SetBlendingBehaviourEnabled(S_STANDARD_POSE, true);

			// The weight animation runs through the hand while the skeleton blends to the poser
			// over 0.1 seconds.
			hand.SetSwitchHandPoseCoroutine(HoverStartCoroutine(hand, m_manualPoseType));

			hand.skeleton.BlendToPoser(handPoser, 0.1f);

			if (m_showControllerHintOnHovering)
			{
				ControllerButtonHints.ShowButtonHint(hand, GetHandActionBasedOnPoseType(hand));
			}

			if (hand.DisplayController)
			{
				hand.HideController(false);
			}

			// The Contains check keeps each hand listed once.
			if (!m_currentHandsWithPose.Contains(hand))
			{
				m_currentHandsWithPose.Add(hand);
			}
		}
		
		/// <summary>
		/// Once removed, ResetHandPosesToNormal no longer touches this hand.
		/// </summary>
		private void ResetAllToStandardState(VSHand hand)
		{
			m_currentHandsWithPose.Remove(hand);
			hand.ClearHandPoseCoroutineIfExecuted();
		}

		/// <summary>
		/// Only stores the type; it takes effect at the next SetHandPose and hint lookup.
		/// </summary>
		public void ChangeHandPose(ManualPoseTypes newPose)
		{
			m_manualPoseType = newPose;
		}

		#endregion

		void OnDestroy()
		{
			ResetHandPosesToNormal();
		}

		/// <summary>
		/// Iterates a copy because ResetAllToStandardState, reached through HoverEndCoroutine,
		/// removes hands from m_currentHandsWithPose.
		/// </summary>
		private void ResetHandPosesToNormal()
		{
			VSHand[] hands = new VSHand[m_currentHandsWithPose.Count];
			m_currentHandsWithPose.CopyTo(hands);

			foreach (VSHand hand in hands)
			{
				hand.SetHandPoseCoroutine(HoverEndCoroutine(hand,
					hand.mainRenderModel.GetBone((int)hand.fingerJointHover), m_maxDistBeforeReturningToStandardHandPose));
			}
		}

		void OnDisable()
		{
			ResetHandPosesToNormal();
		}
	}
}
