/*
 * Turns a GameObject into something VR hands can hover, grab, attach or "force" hover from a
 * distance, and reports each of these as a SelectionInfo.State to the shared UserManager.
 * ChangeState then decides which state transitions the object accepts. While the attached flag is
 * set, entering a bin trigger that allows deletion starts a blinking outline coroutine. It uses
 * the renderers and original colours collected at Start, and releasing the object then shrinks and
 * destroys it with a sparkle effect. Attaching and detaching also start a coroutine that, inside a
 * Photon room, takes or releases network control and pushes the rigidbody's gravity and kinematic
 * flags to the other clients. Awake must run first, because it caches the UserManager and the
 * components every later step uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Script.CONFIGURATION;
using Script.General.Managers;
using Script.Network.Photon;
using Script.Serialization.Objects;
using Sirenix.Utilities;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS;
using VS.Interaction;
using VS.Interaction.SelectionSystem;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Script.Interaction.SelectionSystem
{
    /// <summary>
    /// Represents an object that can be selected (hovered, selected, attached, activated, idling...) by users.
    /// </summary>
    [DisallowMultipleComponent]
    public class DefaultSelectionnable : Interactable, ISelectionnable, IJediable, IPhotonInteractable
    {
        /// <summary>
        /// Start collects renderers and colours only for types other than Default, so only
        /// Annotation and Tool objects have colour data ready for the bin blinking effect.
        /// </summary>
        [Serializable]
        public enum TrashableType
        {
            Default,
            Annotation,
            Tool
        }
        /// <summary>
        /// Set in Awake from GlobalManager.Instance; every hover, grab, force and idle state of
        /// this object goes through it.
        /// </summary>
        public UserManager UserManager { get; set; }
        /// <summary>
        /// Not assigned within this class; ChangeState reads it to allow or refuse moves into
        /// Selected, Attached and Hovering.
        /// </summary>
        public bool Selected { get; set; }
        public bool CanBeTeleportedWhileAttachedToHand => m_canBeTeleportedWhileAttachedToHand;
        public bool HasTriggerResponseActivated
        {
            get => m_activateTrigger;
            set => m_activateTrigger = value;
        }
        public SerializableObjectBehaviour SerializableBehaviour => m_serializableObjectBehaviour;

        GameObject ISelectionnable.gameObject => this.gameObject;

        GameObject IJediable.gameObject => this.gameObject;

        private GameObject m_hoverIndicatorPrefab;
        private GameObject m_hoverIndicatorHolder;

        /// <summary>
        /// Recorded when a force hover begins and again when it ends.
        /// </summary>
        public Vector3 m_startPositionWhenForceHover;
        /// <summary>
        /// Separate from the base class's attachedToHand; it gates the bin detection in
        /// OnTriggerEnter and the instant grab in OnHandHoverBegin.
        /// </summary>
        public bool attached = false;
        /// <summary>
        /// Recomputed on every ForceHoverUpdate from whether the hand currently reports a hovered
        /// jediable.
        /// </summary>
        public bool jedied = false;

        /// <summary>
        /// True while a bin has accepted deletion (cleared again by CancelBinDestroy) and after
        /// OnDestroy. While it is true, the blinking loop keeps running, and detaching from a hand
        /// destroys the object.
        /// </summary>
        private bool m_isDestroyed = false;

        [SerializeField]
        private SerializableObjectBehaviour m_serializableObjectBehaviour;

        public TrashableType m_trashType = TrashableType.Default;
        [SerializeField]
        private AudioClip m_clip;
        /// <summary>
        /// Its bounding-box renderer still gets a hover outline even when that renderer is
        /// disabled.
        /// </summary>
        private ToolRenderingInfo m_toolRenderingInfo;

        /// <summary>
        /// Shader property IDs are resolved once and shared by all instances, so the blinking loop
        /// avoids string lookups.
        /// </summary>
        private static readonly int GFlOutlineWidth = Shader.PropertyToID("g_flOutlineWidth");
        private static readonly int GVOutlineColor = Shader.PropertyToID("g_vOutlineColor");

        [SerializeField]
        private bool m_activateTrigger;
        public bool MIsDestroyed
        {
            set => m_isDestroyed = value;
            get => m_isDestroyed;
        }

        /// <summary>
        /// The outline width oscillates between these two values. With the defaults, (0.02 - 0.005)
        /// / 0.5 = 0.03 per second, so each 0.1 s step changes the width by 0.003. The direction
        /// flips once the accumulated time reaches the period.
        /// </summary>
        [SerializeField]
        private float m_steamVrHighlightWidthMin = 0.005f;
        [SerializeField]
        private float m_steamVrHighlightWidthMax = 0.02f;
        [SerializeField]
        private float m_steamVrHighlightPeriod = 0.5f;
        /// <summary>
        /// When both this and m_meshRenderers are empty, RendererInitialization fills them by
        /// scanning children. When this list is filled in the inspector, its MeshRenderer entries
        /// are moved out to m_meshRenderers.
        /// </summary>
        [SerializeField]
        private List<Renderer> m_renderers = new List<Renderer>();
        private List<MeshRenderer> m_meshRenderers = new List<MeshRenderer>();
        /// <summary>
        /// Index-aligned with m_renderers first, then m_meshRenderers. The color of mesh renderer i
        /// sits at i + m_renderers.Count, and both removal and restoration depend on this order.
        /// </summary>
        private List<Color> m_initialColors = new List<Color>();

        public bool AttachToHandInMulti = true;

        /// <summary>
        /// Fetched lazily with PhotonView.Get wherever it is needed and still unset.
        /// </summary>
        public PhotonView m_photonView = null;
        /// <summary>
        /// Written only through NetworkAttach. When another client owns the view, it makes
        /// SendPhysicalStateRPC undo a local attach.
        /// </summary>
        public bool m_photonAttached = false;

        /// <summary>
        /// Assigned in Start from the global resources; used as the outline material for force
        /// hover instead of highlightMat.
        /// </summary>
        private Material m_forceHighlightMat;

        /// <summary>
        /// When assigned, Start uses it as highlightMat in place of the global hovered-model
        /// material.
        /// </summary>
        [SerializeField]
        protected Material m_overrideHighlightMat = null;

        /// <summary>
        /// Here the value acts only as a switch. Any value differing from -1 by more than 0.1 makes
        /// OnHandHoverBegin begin an interaction at once if the hand is already grabbing, and no
        /// speed is measured.
        /// </summary>
        [Tooltip("How fast must this object be moving to attach due to a trigger hold instead of a trigger press? (-1 to disable)")]
        public float catchingSpeedThreshold = -1f;

        /// <summary>
        /// Cleared by ReduceAndDestroy, so an object that is shrinking away can no longer start or
        /// keep a force hover.
        /// </summary>
        [SerializeField]
        private bool m_isJediable = true;

        [SerializeField]
        private bool m_canBeTeleportedWhileAttachedToHand = true;

        public OtherUserBehaviour LastOwner;
        public Vector3 networkPlayerPosition = Vector3.zero;

        /// <summary>
        /// Without a rigidbody, SendPhysicalStateRPC sends nothing and PhysicalState ignores
        /// incoming calls.
        /// </summary>
        protected Rigidbody m_rigidbody;
        [SerializeField] 
        private bool m_disableRaycastWhenHovered = true;

        public bool DisableRaycastWhenHovered => m_disableRaycastWhenHovered;
        
        // Needed for a bugfix: RenderersInitialization must not be playing when another initialisation coroutine is called.
        private IEnumerator m_renderersInitializationForDestructionCoroutine = null;

        /// <summary>
        /// Gathers the renderers and their starting colours for the bin effect, spreading the work
        /// across frames. Each frame gets a budget of about 2 ms of wall-clock time; once it is
        /// used up, the coroutine waits for the end of the frame and starts a new budget.
        /// </summary>
        private IEnumerator RendererInitialization()
        {
            var waitForEndOfFrame = new WaitForEndOfFrame();
            // 2 milliseconds expressed in 100-nanosecond ticks, which is 20,000 ticks.
            var timeSpanAllowedInOneFrame = new TimeSpan(0, 0, 0, 0, 2).Ticks;
            var targetTick = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;

            var wasNull = false;

            // Children are scanned only when neither list was filled in the inspector. wasNull
            // records that the lists were built here and are therefore already split by type.
            if (m_renderers.Count == 0 && m_meshRenderers.Count == 0)
            {
                wasNull = true;
                foreach (var trans in GetComponentsInChildren<Transform>())
                {
                    if (DateTime.Now.Ticks > targetTick)
                    {
                        yield return waitForEndOfFrame;
                        targetTick = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
                    }

                    var rend = trans.gameObject.GetComponent<Renderer>();
                    var meshRenderer = rend as MeshRenderer;

                    // Only renderers whose material exposes _Color are kept, because blinking
                    // tints and restores that color.
                    if (rend && rend.material.HasProperty("_Color"))
                    {
                        if (meshRenderer)
                            m_meshRenderers.Add(meshRenderer);
                        else
                            m_renderers.Add(rend);
                    }
                }
            }

            var attachedMeshRenderers = new List<MeshRenderer>();

            // When the list came from the inspector, MeshRenderers are put aside for the move
            // below and only the other renderers record a color here. When it was built above, it
            // holds no MeshRenderers, so every entry records one.
            foreach (var rend in m_renderers)
            {
                if (!wasNull)
                {
                    if (rend is MeshRenderer meshRend)
                    {
                        attachedMeshRenderers.Add(meshRend); 
                        continue;
                    }
                }

                m_initialColors.Add(rend.material.color);
            }

            // The move happens after the loop because m_renderers cannot be modified while it is
            // being enumerated.
            if (!wasNull)
            {
                foreach (var meshRenderer in attachedMeshRenderers)
                {
                    m_renderers.Remove(meshRenderer);
                    m_meshRenderers.Add(meshRenderer);
                }
            }

            // Also save the colors for the mesh renderers
            foreach (var meshRenderer in m_meshRenderers)
            {
                // Mesh colours are appended after all m_renderers colours, which gives the offset
                // layout the blinking code relies on.
                m_initialColors.Add(meshRenderer.material.color);
            }

            // Clearing the handle marks initialisation as finished. The blinking coroutine refuses
            // to start while it is non-null, and OnDestroy only stops the coroutine while it is
            // still set.
            m_renderersInitializationForDestructionCoroutine = null;
        }

        /// <summary>
        /// Fills any reference not set in the inspector from components on the same GameObject. It
        /// reads GlobalManager.Instance, which must therefore exist before this component wakes.
        /// </summary>
        protected virtual void Awake()
        {
            if (!m_toolRenderingInfo)
                m_toolRenderingInfo = GetComponent<ToolRenderingInfo>();
            if (!m_rigidbody)
                m_rigidbody = GetComponent<Rigidbody>();
            if (!m_serializableObjectBehaviour)
                m_serializableObjectBehaviour = GetComponent<SerializableObjectBehaviour>();
            if (!skeletonPoser)
                skeletonPoser = GetComponent<SteamVR_Skeleton_Poser>();
            UserManager = GlobalManager.Instance.UserManager;
            m_hoverIndicatorPrefab = Resources.Load("UI/Force/ForceHoverIndicator") as GameObject;
        }
        /// <summary>
        /// The hover and force-hover materials are chosen before base.Start runs. For Default trash
        /// types no renderer collection is started, and the lists stay as serialized.
        /// </summary>
        protected override void Start()
        {
            GlobalResources resources = GlobalManager.Instance.GetResources();

            highlightMat = m_overrideHighlightMat != null ? m_overrideHighlightMat : resources.HoveredModelsHighlightMaterial;

            m_forceHighlightMat = resources.ForceHoverHighlightMaterial;

            base.Start();

            if(m_trashType != TrashableType.Default)
            {
                m_renderersInitializationForDestructionCoroutine = RendererInitialization();
                StartCoroutine(m_renderersInitializationForDestructionCoroutine);
            }
        }
        public void SetHighlightOnHover(bool highlightOnHoverTarget)
        {
            highlightOnHover = highlightOnHoverTarget;
        }
        /// <summary>
        /// The haptic pulse fires only when trigger response is enabled, the hand has a haptic
        /// action and the player is in VR mode. After reporting Hovering, a hand that is already
        /// grabbing begins the interaction immediately when the catching threshold is enabled and
        /// the attached flag is clear.
        /// </summary>
        protected override void OnHandHoverBegin(Hand hand)
        {
            base.OnHandHoverBegin(hand);
            if (m_activateTrigger && hand.hapticAction != null && VSPlayer.Instance.IsVRMode())
            {
                hand.TriggerHapticPulse(ConfigurationMenu.HandInteractionHapticsDuration, ConfigurationMenu.HandInteractionHapticsFrequency, ConfigurationMenu.HandInteractionHapticsAmplitude);
            }
            UserManager.InteractWithObject(this, hand.handType, SelectionInfo.State.Hovering);

            int showHint = 0;

            if (!attached)
            {
                if (Math.Abs(this.catchingSpeedThreshold - -1f) > 0.1f)
                {
                    GrabTypes bestGrabType = hand.GetBestGrabbingType();
                    if (bestGrabType != GrabTypes.None)
                    {
                        OnInteractionBegin( hand as VSHand, bestGrabType);
                    }
                }
            }

            if (showHint != 0)
            {
                hand.ShowGrabHint();
            }
        }
        
        /// <summary>
        /// Runs while a hand hovers. Whenever that hand is grabbing, the grab type is passed on so
        /// the state is reported again each call.
        /// </summary>
        protected virtual void HandHoverUpdate(Hand hand)
        {
            GrabTypes bestGrabType = hand.GetBestGrabbingType();
            if (bestGrabType != GrabTypes.None)
            {
                OnInteractionUpdate( hand as VSHand, bestGrabType);
            }
        }
        /// <summary>
        /// Both the direct call and OnInteractionEnd report Idling; the latter is the point where
        /// subclasses can react to the end of the hover.
        /// </summary>
        protected override void OnHandHoverEnd(Hand hand)
        {
            base.OnHandHoverEnd(hand);
            UserManager.InteractWithObject(this, hand.handType, SelectionInfo.State.Idling);
            OnInteractionEnd(hand, GrabTypes.Grip);
        }
        /// <summary>
        /// When a VSHand has BlendToPoserOnAttach off, the poser is hidden from the base attach so
        /// the hand does not blend into its pose. It is restored straight after so later attaches
        /// still see it.
        /// </summary>
        protected override void OnAttachedToHand(Hand hand)
        {
            var temporarySkeletonPoser = skeletonPoser;
            if (hand is VSHand { BlendToPoserOnAttach: false })
            {
                skeletonPoser = null;
            }
            
            base.OnAttachedToHand(hand);
            
            skeletonPoser = temporarySkeletonPoser;

            UserManager.InteractWithObject(this, hand.handType, SelectionInfo.State.Attached);
            StartCoroutine(SendPhysicalStateRPC(true, hand));
        }

        /// <summary>
        /// If a bin accepted this object while it was held, letting go of it starts the sparkle
        /// destruction. Idling and the network release still follow, because the shrinking takes
        /// several frames.
        /// </summary>
        protected override void OnDetachedFromHand(Hand hand)
        {
            base.OnDetachedFromHand(hand);

            if (m_isDestroyed)
            {
                DestroyViaBin(true);
            }

            UserManager.InteractWithObject(this, hand.handType, SelectionInfo.State.Idling);

            StartCoroutine(SendPhysicalStateRPC(false));
        }
        /// <summary>
        /// Any existing hand-hover outline is removed first. Force hover then does nothing if a
        /// hand is already hovering or the object is not jediable. Otherwise it draws the force
        /// outline, reports Force and records the start position.
        /// </summary>
        public virtual void OnForceHoverBegin(VSHand hand)
        {
            if (highlightHolder)
                Destroy(highlightHolder);
            
            if (isHovering || !m_isJediable)
                return;
            
            BeginIndicateHover(true);
            OnInteractionBegin(hand, GrabTypes.Scripted);
            m_startPositionWhenForceHover = transform.position;
        }

        /// <summary>
        /// Keeps each highlight copy aligned with its source renderer. It relies on the base
        /// class's existing and highlight arrays sharing indices. Copies are hidden while the
        /// object is attached to a hand, and they show only while isHovering is true and the source
        /// is active.
        /// </summary>
        protected override void UpdateHighlightRenderers()
        {
            if (highlightHolder == null)
                return;

            //Update skinned mesh renderers
            for (int rendererIndex = 0; rendererIndex < existingSkinnedRenderers.Length; rendererIndex++)
            {
                SkinnedMeshRenderer existingRenderer = existingSkinnedRenderers[rendererIndex];
                SkinnedMeshRenderer highlightRenderer = highlightSkinnedRenderers[rendererIndex];

                if (existingRenderer != null && highlightRenderer != null && !attachedToHand)
                {
                    highlightRenderer.transform.position = existingRenderer.transform.position;
                    highlightRenderer.transform.rotation = existingRenderer.transform.rotation;
                    highlightRenderer.transform.localScale = existingRenderer.transform.lossyScale;
                    highlightRenderer.localBounds = existingRenderer.localBounds;

                    highlightRenderer.enabled = isHovering && existingRenderer.enabled && existingRenderer.gameObject.activeInHierarchy;

                    // Blend shape weights are copied so the outline follows the deformation of the
                    // skinned mesh.
                    int blendShapeCount = existingRenderer.sharedMesh.blendShapeCount;
                    for (int blendShapeIndex = 0; blendShapeIndex < blendShapeCount; blendShapeIndex++)
                    {
                        highlightRenderer.SetBlendShapeWeight(blendShapeIndex, existingRenderer.GetBlendShapeWeight(blendShapeIndex));
                    }
                }
                else if (highlightRenderer != null)
                {
                    highlightRenderer.enabled = false;
                }
            }

            //Update regular renderers
            for (int rendererIndex = 0; rendererIndex < highlightRenderers.Length; rendererIndex++)
            {
                MeshRenderer existingRenderer = existingRenderers[rendererIndex];
                MeshRenderer highlightRenderer = highlightRenderers[rendererIndex];

                if (existingRenderer != null && highlightRenderer != null && !attachedToHand)
                {
                    highlightRenderer.transform.position = existingRenderer.transform.position;
                    highlightRenderer.transform.rotation = existingRenderer.transform.rotation;
                    highlightRenderer.transform.localScale = existingRenderer.transform.lossyScale;
                    // The tool's bounding-box renderer counts as visible even when disabled, so
                    // tools show an outline around their bounds.
                    highlightRenderer.enabled = isHovering &&
                                                (existingRenderer.enabled ||
                                                 (m_toolRenderingInfo &&
                                                  existingRenderer == m_toolRenderingInfo.m_boundingBoxRenderer))
                                                && existingRenderer.gameObject.activeInHierarchy;
                }
                else if (highlightRenderer != null)
                {
                    highlightRenderer.enabled = false;
                }
            }
        }
        /// <summary>
        /// isHovering must be set before the update, because UpdateHighlightRenderers enables the
        /// copies only while it is true.
        /// </summary>
        private void BeginIndicateHover(bool isForce)
        {
            isHovering = true;
            
            CreateHighlightRenderers(isForce ? m_forceHighlightMat : highlightMat);
            
            UpdateHighlightRenderers();
        }
        private void EndIndicateHover()
        {
            isHovering = false;
            
            if (highlightHolder)
                Destroy(highlightHolder);
            
        }
        /// <summary>
        /// With an empty hand and a jediable object, it refreshes the outline and drops the outline
        /// when the hand reports no hovered jediable. It also reports Force on each call. If the
        /// hand holds something or the object is not jediable, the force hover ends only when
        /// jedied is true.
        /// </summary>
        public virtual void ForceHoverUpdate(VSHand hand)
        {
            jedied = hand.CurrentHoveringJediable != null;
            if (hand.AttachedObjects.Count == 0 && m_isJediable)
            {
                if (highlightHolder)
                {
                    UpdateHighlightRenderers();
                    if (!jedied && highlightHolder != null)
                    {
                        Destroy(highlightHolder);
                    }
                }

                OnInteractionUpdate(hand, GrabTypes.Scripted);
            }
            else
            {
                if (jedied)
                    OnForceHoverEnd(hand);
            }
        }

        /// <summary>
        /// Records the position, removes the outline and reports Idling through OnInteractionEnd.
        /// </summary>
        public virtual void OnForceHoverEnd(VSHand hand)
        {
            m_startPositionWhenForceHover = transform.position;
            
            EndIndicateHover();

            OnInteractionEnd(hand, GrabTypes.Scripted);
        }

        /// <summary>
        /// Scripted grabs come from force hover and report Force. Every other grab type gives
        /// haptic feedback and reports Selected.
        /// </summary>
        protected virtual void OnInteractionBegin(VSHand hand, GrabTypes grabType)
        {
            if (grabType == GrabTypes.Scripted)
            {
                UserManager.InteractWithObject(this, hand.handType, SelectionInfo.State.Force);
            }
            else
            {
                hand.TriggerHapticPulse(1000);
                UserManager.InteractWithObject(this, hand.handType, SelectionInfo.State.Selected);
            }
        }
        protected virtual void OnInteractionUpdate(VSHand hand, GrabTypes grabType)
        {
            if (grabType == GrabTypes.Scripted)
            {
                // A hand that is holding an object stops reasserting Force on this one.
                if (hand.currentAttachedObject) return;
                UserManager.InteractWithObject(this, hand.handType, SelectionInfo.State.Force);
            }
            else
            {
                UserManager.InteractWithObject(this, hand.handType, SelectionInfo.State.Selected);
            }
        }
        protected virtual void OnInteractionEnd(Hand hand, GrabTypes grabType)
        {
            UserManager.InteractWithObject(this, hand.handType, SelectionInfo.State.Idling);
        }
        /// <summary>
        /// Decides whether the object may move from oldState to newState. Force is accepted only
        /// from Idling. Hovering is accepted from Force, Activated and Idling, and from Selected or
        /// Attached once the object is neither attached to a hand nor Selected. Idling is always
        /// accepted. Any other target state, and any transition to the same state, returns false.
        /// For example, Idling to Force gives true, while Attached to Force gives false.
        /// </summary>
        public bool ChangeState(SteamVR_Input_Sources source, SelectionInfo.State oldState, SelectionInfo.State newState)
        {
            switch (newState)
            {
                case SelectionInfo.State.Force:
                    if (oldState == SelectionInfo.State.Selected ||
                        oldState == SelectionInfo.State.Attached)
                    {
                        IsSelectedOrAttached();
                        return false;
                    }
                    else if (oldState == SelectionInfo.State.Activated)
                    {
                        return false;
                    }
                    else if (oldState == SelectionInfo.State.Forbidden)
                    {
                        return false;
                    }
                    else if (oldState == SelectionInfo.State.Idling)
                    {
                        return true;
                    }
                    return false;
                case SelectionInfo.State.Hovering:
                    if (oldState == SelectionInfo.State.Force)
                    {
                        return true;
                    }
                    else if (oldState == SelectionInfo.State.Selected ||
                        oldState == SelectionInfo.State.Attached)
                    {
                        if (!IsSelectedOrAttached()) return true;
                    }
                    else if (oldState == SelectionInfo.State.Activated)
                    {
                        return true;
                    }
                    else if (oldState == SelectionInfo.State.Idling)
                    {
                        return true;
                    }
                    return false;
                case SelectionInfo.State.Selected:
                    // Coming from Forbidden, the move into Selected is accepted only when the
                    // Selected flag is already true.
                    if (oldState == SelectionInfo.State.Forbidden)
                    {
                        if (Selected)
                        {
                            return true;
                        }
                    }
                    else if (oldState == SelectionInfo.State.Attached)
                    {
                        // Leaving Attached for Selected is accepted only once the hand has let go
                        // of the object.
                        if (!attachedToHand)
                        {
                            return true;
                        }
                    }
                    else if (oldState == SelectionInfo.State.Activated)
                    {
                        return true;
                    }
                    else if(oldState == SelectionInfo.State.Idling)
                    {
                        return true;
                    }
                    return false;
                case SelectionInfo.State.Attached:
                    if (oldState == SelectionInfo.State.Forbidden)
                    {
                        if (Selected)
                        {
                            return true;
                        }
                    }
                    else if (oldState == SelectionInfo.State.Selected)
                    {
                        // Moving from Selected to Attached is accepted only when the Selected flag
                        // is false.
                        if (!Selected)
                        {
                            return true;
                        }
                    }
                    else if (oldState == SelectionInfo.State.Activated)
                    {
                        return true;
                    }
                    else if (oldState == SelectionInfo.State.Idling)
                    {
                        return true;
                    }
                    return false;
                case SelectionInfo.State.Idling:
                    return true;
            }
            return false;
        }
        protected override bool ShouldIgnore(GameObject check)
        {
            // An object is ignored only when a hideHighlight is set and the base class also
            // ignores it.
            return hideHighlight != null && base.ShouldIgnore(check);
        }
        private bool IsSelectedOrAttached()
        {
            return attachedToHand || Selected;
        }
        /// <summary>
        /// Removes the object from the UserManager lists and stops any unfinished renderer scan,
        /// then runs the base teardown. It destroys the hover indicator and finally marks the
        /// object destroyed so IsDestroyed reports true.
        /// </summary>
        protected override void OnDestroy()
        {
            UserManager.CleanFromList(gameObject);
            if (m_renderersInitializationForDestructionCoroutine != null)
            {
                StopCoroutine(m_renderersInitializationForDestructionCoroutine);
            }
            base.OnDestroy();

            if (m_hoverIndicatorHolder)
                Destroy(m_hoverIndicatorHolder);

            m_isDestroyed = true;
        }
        public void SetJediable(bool jediable)
        {
            m_isJediable = jediable;
        }
        public bool IsJediable()
        {
            return m_isJediable;
        }
        public bool IsDestroyed()
        {
            return m_isDestroyed;
        }
        /// <summary>
        /// Bins are considered only while the attached flag is set. The bin decides whether this
        /// object may be deleted, and only then is the object added to the bin and the blinking
        /// started.
        /// </summary>
        public void OnTriggerEnter(Collider other)
        {
            if (!attached) return;

            var binBehaviour = other.gameObject.GetComponent<BinBehaviour>();
            if (binBehaviour)
            {
                MIsDestroyed = binBehaviour.canDelete(this);
                if (MIsDestroyed)
                    StartBinDestroy(binBehaviour);
            }
        }
        /// <summary>
        /// Only a pending deletion is cancelled. Clearing the flag ends the blinking loop, which
        /// then restores the original colors.
        /// </summary>
        public void OnTriggerExit(Collider other)
        {
            var binBehaviour = other.gameObject.GetComponent<BinBehaviour>();
            if (binBehaviour && MIsDestroyed)
                CancelBinDestroy(binBehaviour);
        }
        /// <summary>
        /// The bin supplies the blink color. Its AudioSource, which may be absent, is used to play
        /// this object's clip.
        /// </summary>
        public void StartBinDestroy(BinBehaviour bin)
        {
            bin.objectsInside.Add(this);
            AudioSource audioSource = bin.gameObject.GetComponent<AudioSource>();
            StartCoroutine(DestructionBlinkingWithHighlight(bin.myDestructionColor(this), audioSource));
        }
        public void CancelBinDestroy(BinBehaviour bin)
        {
            bin.objectsInside.Remove(this);
            MIsDestroyed = false;
        }

        /// <summary>
        /// Each hand skeleton that is parented anywhere other than its first render model is put
        /// back there first. If it were a child of this object, it would otherwise be destroyed
        /// along with it. This requires every hand to have at least one render model.
        /// </summary>
        protected void DestroyViaBin(bool isSparkle)
        {
            foreach (var hand in Player.instance.hands)
            {
                if (hand.skeleton && hand.skeleton.transform && hand.skeleton.transform.parent)
                {
                    var originalParent = hand.renderModels[0].transform;
                    if (hand.skeleton.transform.parent != originalParent)
                    {
                        hand.skeleton.transform.parent = originalParent;
                    }
                }
            }
            // Optional feature
            if (isSparkle)
            {
                StartCoroutine(SparkleDestruction());
            }
            else
            {
                Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Every 0.02 s of real time, the object shrinks by 7% of its starting scale. The loop ends
        /// when Unity's null check reports the object destroyed.
        /// </summary>
        private IEnumerator SparkleDestruction()
        {
            var initialLocalScale = transform.localScale;

            while (gameObject)
            {
                ReduceAndDestroy(gameObject, initialLocalScale);
                yield return new WaitForSecondsRealtime(0.02f);
            }
        }

        /// <summary>
        /// Shrinks go by 7% of initialScale per call, or 0.07 units when no scale is given, and
        /// only the x axis is checked. From scale 1, x reaches 0.02 after 14 calls and -0.05 on the
        /// 15th. The 16th call spawns the sparkle effect and destroys the object. The effect itself
        /// is destroyed after twice its particle duration.
        /// </summary>
        public void ReduceAndDestroy(GameObject go, Vector3? initialScale = null)
        {
            if (initialScale == null)
                initialScale = Vector3.one;
            
            SetJediable(false);
            
            if (go.transform.localScale.x > 0f)
            {
                go.transform.localScale -= new Vector3(0.07f * initialScale.Value.x, 0.07f * initialScale.Value.y, 0.07f * initialScale.Value.z);
            }
            else
            {
                // The effect uses this component's rotation even when go is another object.
                var destructionEffect = Object.Instantiate(Resources.Load("SparkleSystemDestroy") as GameObject, go.transform.position, transform.rotation);
                Object.Destroy(go);
                Object.Destroy(destructionEffect, destructionEffect.GetComponent<ParticleSystem>().main.duration * 2f);
            }
        }

        private IEnumerator DestructionBlinking(Color destructionColor)
        {
            yield break;
        }

        /// <summary>
        /// Refuses to run while the renderer scan is still in progress. Regular renderers get an
        /// extra outline material and a tinted base color, while mesh renderers get an outline copy
        /// on a child object. The outline width then oscillates for as long as deletion is pending,
        /// and afterwards the materials, colors and copies are undone.
        /// </summary>
        private IEnumerator DestructionBlinkingWithHighlight(Color destructionColor, AudioSource audioSource = null)
        {
            if(m_renderersInitializationForDestructionCoroutine != null)
                yield break;
            
            float stepBySeconds = (m_steamVrHighlightWidthMax - m_steamVrHighlightWidthMin) / m_steamVrHighlightPeriod;
            float timeBetweenTwoStep = 0.1f;
            float currentTime = 0f;
            float currentWidth = m_steamVrHighlightWidthMin;

            if (audioSource && m_clip)
            {
                audioSource.clip = m_clip;
                audioSource.Play();
            }

            if (!m_renderers.IsNullOrEmpty() ||
                !m_meshRenderers.IsNullOrEmpty())
            {
                var lengthOfClassicRenderers = m_renderers.Count;

                // Save renderers for which some missing items happen in the beginning and need to get deleted
                var missingRenderersOnBeginning = new List<Renderer>();

                foreach (var rend in m_renderers)
                {
                    if (!rend)// If rend is null, we cannot add another material to it
                    {
                        missingRenderersOnBeginning.Add(rend);
                        Debug.LogErrorFormat("OnDestructionBlinkCoroutine : Missing renderer");
                    }
                    else
                    {
                        // The materials array has a fixed length, so a one-longer copy is built
                        // and assigned back. Each renderer gets its own instance of highlightMat
                        // so setting its color does not affect the shared material.
                        int lastIdx = rend.materials.Length;
                        Material[] newArray = new Material[lastIdx + 1];
                        rend.materials.CopyTo(newArray, 0);
                        newArray[lastIdx] = new Material(highlightMat);
                        newArray[lastIdx].SetColor(GVOutlineColor, destructionColor);
                        rend.materials = newArray;

                        // rend.material is the first material, so only the base material is
                        // tinted.
                        rend.material.color = destructionColor;
                    }
                }

                // Delete every material from the concerned renderers and erase those renderers from our saved ones
                // We do that after a first loop because this cannot be done in a foreach loop
                missingRenderersOnBeginning.ForEach((rend) =>
                {
                    // The index is read before removal so that the matching color is removed from
                    // the same position.
                    var idx = m_renderers.IndexOf(rend);
                    m_renderers.Remove(rend);
                    m_initialColors.RemoveAt(idx);
                });

                // Save renderers for which some missing items happen in the beginning and need to get deleted
                var missingMeshRenderersOnBeginning = new List<MeshRenderer>();
                var createdHighlightRenderers = new List<MeshRenderer>();

                foreach (var rendererMesh in m_meshRenderers)
                {
                    if (!rendererMesh)// If the mesh renderer is null, the process cannot continue
                    {
                        missingMeshRenderersOnBeginning.Add(rendererMesh);
                        Debug.LogErrorFormat("OnDestructionBlinkCoroutine : Missing renderer");
                    }
                    else
                    {
                        // Duplicate the concerned mesh on a new game object
                        var sharedMesh = rendererMesh.gameObject.GetComponent<MeshFilter>();
                        // SetParent with worldPositionStays false makes the copy sit exactly on
                        // the source mesh, so the outline lines up.
                        var meshHolder = new GameObject("meshHolder");
                        meshHolder.transform.SetParent(rendererMesh.transform, false);
                        var meshFilter = meshHolder.AddComponent<MeshFilter>();
                        meshFilter.mesh = sharedMesh.mesh;

                        // Duplicate the MeshRenderer and the material of the concerned mesh and add the highlight outline effect
                        var createHighlightMesh = meshHolder.AddComponent<MeshRenderer>();
                        createHighlightMesh.material = new Material(highlightMat);
                        createHighlightMesh.material.SetColor(GVOutlineColor, destructionColor);
                        createdHighlightRenderers.Add(createHighlightMesh);

                        // The source keeps its own materials and only its first material's color
                        // is tinted; the outline comes from the child copy.
                        rendererMesh.material.color = destructionColor;
                    }
                }

                // Delete every mesh renderer from the concerned mesh renderers and erase those mesh renderers from our saved ones
                // We do that after a first loop because this cannot be done in a foreach loop
                missingMeshRenderersOnBeginning.ForEach((rend) =>
                {
                    var idx = m_meshRenderers.IndexOf(rend);
                    m_meshRenderers.Remove(rend);
                    m_initialColors.RemoveAt(idx + lengthOfClassicRenderers);
                });

                // Update highlightMat material by looping on a sequence of time: oscillations between m_steamVrHighlightPeriod min and max.
                while (MIsDestroyed)
                {
                    // The direction reverses each time a full period has accumulated, so the width
                    // moves back and forth between the minimum and maximum.
                    if (currentTime >= m_steamVrHighlightPeriod)
                    {
                        stepBySeconds *= -1f;
                        currentTime = 0f;
                    }

                    foreach (var rend in m_renderers)
                    {
                        if (!rend)
                        {
                            Debug.LogErrorFormat("The renderer is missing. Something happened during the coroutine (after its start) that destroyed the initial renderer.");
                            Destroy(gameObject);
                            yield break;
                        }

                        // The last material is the outline appended before the loop.
                        var lastIdx = rend.materials.Length - 1;
                        rend.materials[lastIdx].SetFloat(GFlOutlineWidth, currentWidth);
                    }

                    foreach (var rendMesh in createdHighlightRenderers)
                    {
                        if (!rendMesh)
                        {
                            Debug.LogErrorFormat("The renderer is missing. Something happened during the coroutine (after its start) that destroyed the initial renderer.");
                            Destroy(gameObject);
                            yield break;
                        }
                        rendMesh.material.SetFloat(GFlOutlineWidth, currentWidth);
                    }

                    // Time advances by the fixed step rather than by measured time, so both the
                    // period and the width follow the step count.
                    currentTime += timeBetweenTwoStep;
                    currentWidth += stepBySeconds * timeBetweenTwoStep;

                    yield return new WaitForSecondsRealtime(timeBetweenTwoStep);
                }

                // Make general renderer back to normal by reducing the materials.
                var classicRenderersLength = m_renderers.Count;
                // Removing the last material assumes the appended outline is still at the end.
                // Colors are restored from the first part of m_initialColors.
                for (var i = 0; i < classicRenderersLength; i++)
                {
                    var rend = m_renderers[i];
                    if (!rend)
                    {
                        Debug.LogErrorFormat("The renderer is missing. Something happened during the coroutine (after its start) that destroyed the initial renderer.");
                        Destroy(gameObject);
                        yield break;
                    }
                    var newArray = new Material[rend.materials.Length - 1];
                    Array.Copy(rend.materials, newArray, newArray.Length);
                    rend.materials = newArray;
                    rend.material.color = m_initialColors[i];
                }

                // Make mesh renderer back to normal by reducing the materials.
                for (var i = 0; i < m_meshRenderers.Count; i++)
                {
                    // Only the color is restored here, because mesh renderers received no extra
                    // material; their colors sit after the regular renderers' colors.
                    var rend = m_meshRenderers[i];
                    if (!rend)
                    {
                        Debug.LogErrorFormat("The renderer is missing. Something happened during the coroutine (after its start) that destroyed the initial renderer.");
                        Destroy(gameObject);
                        yield break;
                    }
                    rend.material.color = m_initialColors[i + classicRenderersLength];
                }

                // Destroy gameObjects for which renderer is set onto another renderer to keep outline effect.
                foreach (var r in createdHighlightRenderers)
                {
                    // Destroying the meshHolder child removes both the duplicated mesh and its
                    // outline material.
                    if (!r)
                    {
                        Debug.LogErrorFormat("The created renderer is missing. Something happened during the coroutine (after its start) that destroyed the created renderer.");
                        continue;
                    }
                    Destroy(r.gameObject);
                }

                if (audioSource)
                    audioSource.Stop();
                createdHighlightRenderers.Clear();
                missingRenderersOnBeginning.Clear();
                missingMeshRenderersOnBeginning.Clear();
            }
        }

        // For network Bin destruction purpose, in regards of the concerned hand if not null, sending "counterpart" ownership between player
        public IEnumerator SendPhysicalStateRPC(bool tryToTakeOrRelease, Hand concernedHand = null)
        {
            // The position is captured before waiting so that an attach refused by the network can
            // be undone. Waiting until the end of the frame lets the attach or detach finish
            // first.
            Vector3 positionBeforeTryingToAttach = transform.position;
            yield return new WaitForEndOfFrame();
            if (PhotonNetwork.InRoom && m_rigidbody)
            {
                if (!m_photonView)
                {
                    m_photonView = PhotonView.Get(this);
                }
                // On attach, control is requested. If it is granted, the other clients are told
                // the object is kinematic while keeping the current gravity.
                if (tryToTakeOrRelease)
                {
                    // If can take control then we can modify locally its physics state
                    if (PhotonNetworkManager.Instance.PhotonNetworkHelper.TryToTakeControl(this))
                        m_photonView?.RPC("PhysicalState", RpcTarget.Others, m_rigidbody.useGravity, true);
                    // If can take control then the method will set component to current owner, so we check that is not our own case to reset our memorized position
                    else if (m_photonAttached && m_photonView && !m_photonView.IsMine && concernedHand)
                    {
                        // When another client owns the networked attach, the local hand drops the
                        // object and it goes back to where it was before the grab.
                        concernedHand.DetachObject(gameObject);
                        transform.position = positionBeforeTryingToAttach;
                    }
                }
                // We destroy, so we release owned object
                else
                {
                    // On detach, control is released. If that succeeds, the other clients receive
                    // the rigidbody's actual gravity and kinematic flags.
                    if (PhotonNetworkManager.Instance.PhotonNetworkHelper.ReleaseControl(this))
                        m_photonView?.RPC("PhysicalState", RpcTarget.Others, m_rigidbody.useGravity, m_rigidbody.isKinematic);
                }
            }
        }

        /// <summary>
        /// Received from the owner; it applies the physics flags only on clients that do not own
        /// the view, so the owner's own rigidbody is never overwritten.
        /// </summary>
        [PunRPC]
        public void PhysicalState(bool gravity, bool kinematic)
        {
            if (!m_photonView)
            {
                m_photonView = PhotonView.Get(this);
            }
            if (!m_photonView.IsMine && m_rigidbody)
            {
                m_rigidbody.useGravity = gravity;
                m_rigidbody.isKinematic = kinematic;
            }
        }

        public bool IsNetworkedAttached()
        {
            return m_photonAttached;
        }

        /// <summary>
        /// Virtual so subclasses can react to a networked attach; the base only stores the flag.
        /// </summary>
        public virtual void NetworkAttach(bool state)
        {
            m_photonAttached = state;
     
        }

        /// <summary>
        /// Fetches the PhotonView once and reuses it for later calls and RPCs.
        /// </summary>
        public PhotonView GetPhotonView()
        {
            if (!m_photonView)
            {
                m_photonView = PhotonView.Get(this);
            }
            return m_photonView;
        }

        /// <summary>
        /// override function when gameObject is disabled
        /// </summary>
        protected override void OnDisable()
        {
            // The list is copied because ending a hover can change hoveringHands during
            // enumeration, and destroyed hands are skipped. Every remaining hand gets a hover end,
            // so UserManager sees Idling before the base class disables the object.
            foreach (var hand in new List<Hand>(hoveringHands).Where(hand => hand))
            {
                OnHandHoverEnd(hand);
            }
            base.OnDisable();

        }
    }
}
