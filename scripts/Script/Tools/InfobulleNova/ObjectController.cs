/*
 * Lets a user move, rotate and scale a model with a hand or the mouse, using a gizmo or a free
 * grab. UI events bound in InitializeActions switch between translation, rotation, rescale, free
 * and cross-section modes. The gizmo modes create or reuse a gizmo, and free mode adds grab
 * components to m_chapeau. InitializeObjects must run before any gizmo exists, because it records
 * the reference objects, renderers and rigidbody states that gizmo creation and drag release rely
 * on. While a gizmo part is held, AttachToHand configures the follow flags and Update calls
 * FollowHand each frame. FollowHand turns pointer motion since m_lastHandPosition into stepped
 * translation, rotation or scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using UnityEngine.Serialization;
using Script.AbstractClasses;
using Script.General.Managers;
using Script.Interaction;
using Script.Interaction.SelectionSystem;
using Script.Interaction.Tools;
using Script.Interaction.UI;
using static Script.Interaction.UI.Tooltip3D;
using System;
using Valve.VR;

namespace Script.Tools.InfobulleNova
{
    /// <summary>
    /// Component placed on the controlled object; its follow flags, saved physics states and gizmo
    /// references are the shared state that every mode switch and drag frame reads or rewrites.
    /// </summary>
    public class ObjectController : MonoBehaviour
    {
        // Utilisé pour changer le mode d'un script actif sur la cinverstion bouton ==> objet 3D dans Tooltip
        [SerializeField] 
        protected bool m_followXAxis               = true;
        [SerializeField] 
        protected bool m_followYAxis               = true;
        [SerializeField] 
        protected bool m_followZAxis               = true;
        [SerializeField] 
        protected bool m_followXTorus              = true;
        [SerializeField] 
        protected bool m_followYTorus              = true;
        [SerializeField] 
        protected bool m_followZTorus              = true;
        [SerializeField] 
        protected bool m_followXAxisRescale        = true;
        [SerializeField] 
        protected bool m_followYAxisRescale        = true;
        [SerializeField] 
        protected bool m_followZAxisRescale        = true;
        [SerializeField] 
        protected bool m_uniformScale              = true;
        
        [SerializeField]
        private bool m_isFollowingHand;
        public bool IsFollowingHand => m_isFollowingHand;
        
        /// <summary>
        /// Written by AttachToHand according to the grabbed gizmo part and by FreeModeAttach, so it
        /// reports the kind of the latest drag even after release.
        /// </summary>
        public Tooltip3D.SpecificOperation LastOperationViaGizmo { get; protected set; }
        
        /// <summary>
        /// Decides how a single-axis scale drag is applied: Uniform scales all axes together, Free
        /// scales only the dragged axis, and Radius ties X and Y together while Z scales alone.
        /// </summary>
        public enum ScaleType {
            Uniform = 0,
            Free = 1,
            Radius = 2,
        }
        
        /// <summary>
        /// Read only in FollowHand's scale branch and exposed only through a setter; the zero
        /// value, Uniform, makes even an axis handle scale all three axes.
        /// </summary>
        [SerializeField] 
        private ScaleType m_forceUniformScale;

        public ScaleType ForceUniformScale {
            set => m_forceUniformScale = value;
        }

        // tous les objets ayant besoin d'être transformés
        [SerializeField] 
        private List<Rigidbody> m_rigidbodys = new List<Rigidbody>();
        /// <summary>
        /// Filled by InitializeObjects with one entry per reference object that has a Renderer.
        /// Renderers, rigidbodies (possibly null) and the two initial-state lists therefore share
        /// indices.
        /// </summary>
        [SerializeField]
        private List<Renderer> m_renderers = new List<Renderer>();
        /// <summary>
        /// Holds every object passed to InitializeObjects, with or without a renderer; while a
        /// gizmo exists, m_layerInts stores their previous layers at the same indices.
        /// </summary>
        [SerializeField]
        private List<GameObject> m_referenceObjects = new List<GameObject>();
        
        /// <summary>
        /// Set to true by InitializeActions; nothing else in this class reads it.
        /// </summary>
        [SerializeField]
        public bool m_isDisplayActivated = true;
        //les états intiaux des objets de référence
        private List<bool> m_initialUseGravityStates = new List<bool>();
        /// <summary>
        /// Together with the gravity list, these values are written back to the rigidbodies by
        /// DetachFromHand after a gizmo drag made them kinematic.
        /// </summary>
        private List<bool> m_initialIsKinematicStates = new List<bool>();
        /// <summary>
        /// Filled by InitializeGizmo with each reference object's layer before it is moved to
        /// World, then read back and cleared by DestroyGizmo.
        /// </summary>
        private List<int> m_layerInts = new List<int>();
        
        //Le chapeau pour que les moitiés de modèle de référence ne soient pas autonomes
        [SerializeField] 
        private GameObject m_chapeau;
        
        /// <summary>
        /// Mode flags give the Switch methods their toggle behaviour: calling a mode's switch while
        /// its flag is set turns that mode off instead of restarting it.
        /// </summary>
        [SerializeField]
        protected bool m_isTranslationActivate = false;
        [SerializeField]
        protected bool m_isRotationActivate = false;
        [SerializeField]
        protected bool m_isRescaleActivate = false;
        [SerializeField]
        protected bool m_isFreeActivate = false;
        [SerializeField]
        private bool m_isColorActivated = false;
        /// <summary>
        /// Toggled only by SwitchToCrossSectionMode; the reset paths in the advanced-mode switches
        /// and QuitGizmoMode leave it as it is.
        /// </summary>
        [SerializeField]
        private bool m_isCrossSectionActivated = false;
        /// <summary>
        /// Frame shown by the local reference frame methods; its scale is kept relative to its
        /// parent by DisplayLocalReferenceFrame.
        /// </summary>
        [SerializeField] 
        private GameObject m_localReferenceFrame;

        /// <summary>
        /// Scale cap. Uniform scaling applies it to the per-frame factor, for example 300 becomes
        /// 250. Free and Radius scaling apply it to the resulting component, for example 200 × 1.5
        /// = 300 becomes 250.
        /// </summary>
        protected const float MAX_SCALE_VALUE = 250.0f;
        
        //La boundingBox qui est activer ou non selon si le mode free est activer, elle est positionner a la taille du modele pour
        //Pas de probleme d'overlap
        private BoxCollider m_boundingBoxCollider;

        /// <summary>
        /// Non-null only between AttachToHand and DetachFromHand; FollowHand stops the drag if it
        /// becomes null.
        /// </summary>
        private Hand m_attachedHand; //handler actuelle si l'objet est suivis par la main

        /// <summary>
        /// Main gizmo shared by translation, rotation and rescale modes; its existence gates
        /// SetGizmoTransform and DestroyGizmo, and its axes define the translation directions in
        /// FollowHand.
        /// </summary>
        protected GalmeNoGizmoController m_gizmoInstance; //gizmo instantier si le bouton est cliquer
        /// <summary>
        /// Miniature copy created alongside the main gizmo when its prefab is assigned; FollowHand
        /// uses its centre and axes when IsGizmoMiniature is true.
        /// </summary>
        private GizmoController m_gizmoMiniatureVariantInstance; //gizmo instantier si le bouton est cliquer
        
        /// <summary>
        /// Miniature shown during free mode; at most one exists, because
        /// InitializeFreeModeGizmoMiniature destroys the previous one first.
        /// </summary>
        protected GizmoFreeModeMiniatureController m_freeModeMiniatureInstance; //gizmo instantier si le bouton est cliquer

        [FormerlySerializedAs("GizmoPrefab")]
        [SerializeField]
        private GameObject m_gizmoPrefab; //Le prefab du gizmo utiliser pour l'instantier
         
        [FormerlySerializedAs("GizmoMiniatureVariantPrefab")]
        [SerializeField]
        private GameObject m_gizmoMiniatureVariantPrefab; //Le prefab du gizmo (en miniature) utiliser pour l'instantier
          
        [SerializeField]
        private GameObject m_freeModeMiniaturePrefab; //Le prefab du gizmo utiliser pour l'instantier

        /// <summary>
        /// Assigned only in InitializeActions; most mode switches dereference it, so they need
        /// InitializeActions to have received a valid controller.
        /// </summary>
        protected InterfaceController m_interfaceController;
        
        /// <summary>
        /// Added to m_chapeau when free mode starts and destroyed when it ends; after destruction
        /// the field still holds the reference, which Unity's boolean check treats as false.
        /// </summary>
        public VSThrowable m_throwable;
        
        /// <summary>
        /// Added with the throwable in free mode so m_chapeau can be selected; hover highlight is
        /// turned off right after it is added.
        /// </summary>
        private DefaultSelectionnable m_defaultSelectionnable;
        
        // Dernière position de la main
        protected Vector3 m_lastHandPosition;

        // ThalesTranslationFactor
        private float m_thalesTranslationFactor = 1;

        //La position des scalePoints
        private Vector3 m_size;
        
        // Utile pour le calcul du déplacement en Desktop mode
        private float m_initialDesktopZ;

        /// <summary>
        /// Third free-mode component on m_chapeau, removed by ClearComponentsForFreeMode with the
        /// other two.
        /// </summary>
        private RescalableWithUI m_resizable;

        // Transform sur lequel apporter les modifications de scale ( ce sera l'objet controllé si null)
        public Transform ObjectToScale;

        private List<ModelInfo> m_modelInfos = new();

        /// <summary>
        /// Begin fires at the end of AttachToHand, Update at the end of each FollowHand frame that
        /// reaches the bottom, and End at the start of DetachFromHand.
        /// </summary>
        public UnityAction OnGizmoInteractionBegin;  
        public UnityAction OnGizmoInteractionEnd;
        public UnityAction OnGizmoInteractionUpdate;
        
        
        // Seulement pour le gizmo miniature
        private bool m_isGizmoMiniature = false;

        /// <summary>
        /// Returns the main gizmo through an explicit cast to GizmoController; it is null when no
        /// gizmo exists.
        /// </summary>
        public GizmoController Gizmo => (GizmoController)m_gizmoInstance;

        /// <summary>
        /// True in Local mode, where IsGlobalOrLocal is false. FollowHand then rotates both object
        /// and gizmo in world space. In Global mode only the object turns, about its own axes, and
        /// the gizmo keeps its orientation.
        /// </summary>
        public virtual bool ApplyRotationToGizmo => !m_interfaceController.IsGlobalOrLocal;

        public bool FollowXAxis => m_followXAxis;
        public bool FollowYAxis => m_followYAxis;
        public bool FollowZAxis => m_followZAxis;
        public bool FollowXTorus => m_followXTorus;
        public bool FollowYTorus => m_followYTorus;
        public bool FollowZTorus => m_followZTorus;
        /// <summary>
        /// Pointer position last consumed by FollowHand; writing it from outside shifts the
        /// reference point for the next frame's delta.
        /// </summary>
        public Vector3 LastHandPosition {
            get => m_lastHandPosition;
            set => m_lastHandPosition = value;
        }
        /// <summary>
        /// Camera depth used to turn the mouse position into a world point in desktop mode;
        /// AttachToHand computes it from the object's distance along the camera's forward axis.
        /// </summary>
        public float InitialDesktopZ {
            get => m_initialDesktopZ;
            set => m_initialDesktopZ = value;
        }

        /// <summary>
        /// Begin fires from FreeModeAttach, Update once per frame from UpdateFreeModeGizmo while
        /// the coroutine runs, and End from OnDetachedFromHand.
        /// </summary>
        public UnityAction OnFreeHandInteractionEnd;
        public UnityAction OnFreeHandInteractionBegin;
        public UnityAction OnFreeHandInteractionUpdate;

        /// <summary>
        /// Multiplies the translation delta before the step test and the move: with factor 2, a
        /// 0.05 hand move counts as 0.1.
        /// </summary>
        public float ThalesTranslationFactor {
            get => m_thalesTranslationFactor;
            set => m_thalesTranslationFactor = value;
        }

        /// <summary>
        /// Selects which gizmo supplies the rotation centre and axes in FollowHand, and whether the
        /// stepped translation resets or advances m_lastHandPosition.
        /// </summary>
        public bool IsGizmoMiniature {
            get => m_isGizmoMiniature;
            set => m_isGizmoMiniature = value;
        }
        
        /// <summary>
        /// Handle of the running free-mode coroutine; UpdateFreeModeGizmo also uses it as its loop
        /// condition, so setting it to null ends the loop.
        /// </summary>
        private IEnumerator m_coroutine;

        #region Initialiser du Controller (de sont parent)
        //Initialise les module primaire du controller
        public void InitializeObjects(List<GameObject> objectToInitialize)
        {
            // Entries are appended to whatever the lists already hold. Every object goes to
            // m_referenceObjects, but only objects with a Renderer feed the renderer, rigidbody
            // and initial-state lists, which keeps those four lists index-aligned.
            foreach (GameObject obj in objectToInitialize)
            {
                Renderer rend = obj.GetComponent<Renderer>();
                m_referenceObjects.Add(obj);

                if (rend)
                {
                    m_renderers.Add(rend);

                    Rigidbody rb = obj.GetComponent<Rigidbody>();
                    // A null rigidbody is still added so that indices stay aligned; its initial
                    // gravity and kinematic states are recorded as false, and DetachFromHand skips
                    // it.
                    m_rigidbodys.Add(rb);
                    
                    
                    if(rb == null)
                    {
                        m_initialUseGravityStates.Add(false);
                        m_initialIsKinematicStates.Add(false);
                    }else
                    {
                        m_initialUseGravityStates.Add(rb.useGravity);
                        m_initialIsKinematicStates.Add(rb.isKinematic);
                    }

                    

                    if (!rend)
                    {
                        Debug.LogError("[CubeController] No renderer found on Cube!");
                    }
                }
            }
        }
        
        // Les actions événementielle possible ( transform, rescale, free )
        public virtual void InitializeActions(InterfaceController interfaceController)
        {
            
            // Without a controller nothing is bound and ObjectToScale stays unassigned, so scale
            // drags would have no target.
            if (!interfaceController) {
                return;
            }

            m_interfaceController = interfaceController;

            // Each button toggles one mode; AdvancedOptions and BackToMenu both route to the same
            // reset, which turns off every gizmo and free-mode state.
            m_interfaceController.OnTranslationClicked.AddListener(SwitchToTranslationMode);
            m_interfaceController.OnRotationClicked.AddListener(SwitchToRotationMode);
            m_interfaceController.OnRescaleClicked.AddListener(SwitchToRescaleMode);
            
            m_interfaceController.OnAdvancedOptionsClicked.AddListener(SwitchToAdvancedOptionsMode);
            m_interfaceController.OnBackToMenuClicked.AddListener(SwitchToAdvancedOptionsMode);
            
            m_interfaceController.OnFreeClicked.AddListener(SwitchToFreeMode);
            
            m_interfaceController.OnCrossSectionClicked.AddListener(SwitchToCrossSectionMode);

            m_interfaceController.OnAdvancedTransformClicked.AddListener(SwitchToAdvancedTransformMode);

            // Both global/local controls end in SwitchToGlobalOrLocalMode; the bool overload
            // exists only to match the toggle's onValueChanged signature.
            m_interfaceController.GetAdvancedOptionsController.GlobalLocalButton?.onClick.AddListener(SwitchToGlobalOrLocalMode);
            m_interfaceController.GetAdvancedTransformController.ToggleGlobalLocalButton?.onValueChanged.AddListener(SwitchToGlobalOrLocalMode);
            
            m_isDisplayActivated = true;

            // Defaults to this transform, so scaling acts on the controlled object unless another
            // transform was assigned before this call.
            if (!ObjectToScale) {
                ObjectToScale = transform;
            }
        }
        #endregion
        
        #region Changement de Mode
        private void SwitchToAdvancedTransformMode()
        {
            // Returns untouched when no translation, rotation, rescale, free or colour mode is
            // active; the cross-section flag is not part of this test.
            if (!m_isTranslationActivate && !m_isRotationActivate && !m_isRescaleActivate && !m_isFreeActivate && !m_isColorActivated) {
                return;
            }
            
            m_isTranslationActivate = false;
            m_isRotationActivate = false;
            m_isRescaleActivate = false;
            m_isFreeActivate = false;
            m_isColorActivated = false;
            
            // Re-enables the global/local button, which free mode disables.
            m_interfaceController.GlobalLocalButton.enabled = true;

            // Free-mode components go first, then DestroyGizmo restores layers and highlights and
            // removes both miniatures.
            ClearComponentsForFreeMode();
            DestroyGizmo();
        }
        
        public void SwitchToAdvancedOptionsMode()
        {
            if (!m_isTranslationActivate && !m_isRotationActivate && !m_isRescaleActivate && !m_isFreeActivate && !m_isColorActivated) {
                return;
            }

            m_isTranslationActivate = false;
            m_isRotationActivate = false;
            m_isRescaleActivate = false;
            m_isFreeActivate = false;
            m_isColorActivated = false;
            
            m_interfaceController.GlobalLocalButton.enabled = true;

            ClearComponentsForFreeMode();
            DestroyGizmo();
        }

        /// <summary>
        /// First call clears the other modes and the free-mode components, then reuses or creates
        /// the gizmo and forces it into translation. A second call destroys the gizmo. The
        /// transparency button stays disabled while the gizmo mode is on.
        /// </summary>
        public void SwitchToTranslationMode()
        {
            if (!m_isTranslationActivate)
            {
                m_isTranslationActivate = true;
                m_isRotationActivate = false;
                m_isRescaleActivate = false;
                m_isFreeActivate = false;
                m_isColorActivated = false;
                ClearComponentsForFreeMode();

                // Switching between translation, rotation and rescale keeps the existing gizmo and
                // only changes its mode, so saved layers are not recorded twice.
                if (!m_gizmoInstance) {
                    InitializeGizmo();
                }

                m_gizmoInstance.ForceModeTo(GalmeNoGizmoController.Mode.Translation);

                m_interfaceController.TransparencyButton.enabled = false;
                m_interfaceController.GlobalLocalButton.enabled = true;
                
            }else
            {
                m_isTranslationActivate = false;
                DestroyGizmo();
                m_interfaceController.TransparencyButton.enabled = true;
            }
        }

        /// <summary>
        /// Same toggle pattern as translation, forcing the shared gizmo into rotation mode.
        /// </summary>
        public void SwitchToRotationMode()
        {
            if (!m_isRotationActivate)
            {
                m_isTranslationActivate = false;
                m_isRotationActivate = true;
                m_isRescaleActivate = false;
                m_isFreeActivate = false;
                m_isColorActivated = false;
                ClearComponentsForFreeMode();

                if (!m_gizmoInstance) {
                    InitializeGizmo();
                }

                m_gizmoInstance.ForceModeTo(GalmeNoGizmoController.Mode.Rotation);

                m_interfaceController.TransparencyButton.enabled = false;
                m_interfaceController.GlobalLocalButton.enabled = true;
            }else
            {
                m_isRotationActivate = false;
                DestroyGizmo();
                m_interfaceController.TransparencyButton.enabled = true;
            }
        }

        /// <summary>
        /// Same toggle pattern, forcing the gizmo into rescale mode; here the interface buttons are
        /// touched only when an interface controller is set.
        /// </summary>
        public void SwitchToRescaleMode()
        {
            if (!m_isRescaleActivate)
            {
                m_isTranslationActivate = false;
                m_isRotationActivate = false;
                m_isRescaleActivate = true;
                m_isFreeActivate = false;
                m_isColorActivated = false;
                ClearComponentsForFreeMode();

                if (!m_gizmoInstance) {
                    InitializeGizmo();
                }

                m_gizmoInstance.ForceModeTo(GalmeNoGizmoController.Mode.Rescale);

                if (m_interfaceController)
                {
                    m_interfaceController.TransparencyButton.enabled = false;
                    m_interfaceController.GlobalLocalButton.enabled = true;
                }
            }else
            {
                m_isRescaleActivate = false;
                DestroyGizmo();
                
                if (m_interfaceController)
                {
                    m_interfaceController.TransparencyButton.enabled = true;
                }
            }
        }

        /// <summary>
        /// Clears the three gizmo flags and the free flag with their components; unlike the
        /// switches, it leaves the colour flag and the interface buttons unchanged.
        /// </summary>
        public void QuitGizmoMode()
        {
            m_isTranslationActivate = false;
            m_isRotationActivate = false;
            m_isRescaleActivate = false;
            m_isFreeActivate = false;
            
            ClearComponentsForFreeMode();
            DestroyGizmo();
        }
        
        public void SwitchToFreeMode()
        {
            if (!m_isFreeActivate)
            {
                // An existing gizmo is destroyed first so that layers, highlights and miniatures
                // are restored before the grab components are added.
                if (m_gizmoInstance)
                {
                    DestroyGizmo();
                    m_isTranslationActivate = false;
                    m_isRotationActivate = false;
                    m_isRescaleActivate = false;
                    m_isColorActivated = false;
                    m_interfaceController.GlobalLocalButton.enabled = false;
                }
                m_isFreeActivate = true;
                m_isTranslationActivate = false;
                m_isRotationActivate = false;
                m_isRescaleActivate = false;
                m_isColorActivated = false;
                m_interfaceController.GlobalLocalButton.enabled = false;
                
                
                // Grab components go on m_chapeau. A Grip grab with ParentToHand and
                // TurnOnKinematic parents the model to the hand and makes it kinematic while held.
                m_defaultSelectionnable = m_chapeau.AddComponent<DefaultSelectionnable>();
                m_throwable = m_chapeau.AddComponent<VSThrowable>();
                m_throwable.SetGrabType(GrabTypes.Grip);
                m_throwable.attachmentFlags = Hand.AttachmentFlags.ParentToHand | Hand.AttachmentFlags.TurnOnKinematic;
                // Fresh HandEvent instances replace whatever pick-up and detach events the new
                // throwable carried.
                m_throwable.onPickUp = new HandEvent();
                m_throwable.onDetachFromHand = new HandEvent();

                m_resizable = m_chapeau.AddComponent<RescalableWithUI>();

                
                // The bounding box collider is enabled only during free mode;
                // ClearComponentsForFreeMode disables it again.
                if (m_boundingBoxCollider)
                {
                    m_boundingBoxCollider.enabled = true;
                }

                m_defaultSelectionnable.SetHighlightOnHover(false);
                
                if (m_interfaceController) {
                    m_interfaceController.TransparencyButton.enabled = true;
                }

                // Created after the grab components; it is initialised with this controller.
                InitializeFreeModeGizmoMiniature();
                
            } else
            {
                // Turning free mode off removes the added components with Destroy, which Unity
                // applies at the end of the frame.
                ClearComponentsForFreeMode();
                m_isFreeActivate = false;
                m_interfaceController.GlobalLocalButton.enabled = true;
            }
        }

        /// <summary>
        /// Each step checks that its target exists first, so any mode switch can call this whether
        /// free mode was on or not.
        /// </summary>
        private void ClearComponentsForFreeMode() {
            if (m_throwable) {
                Destroy(m_throwable);
            }

            if (m_resizable) {
                Destroy(m_resizable);
            }

            if (m_defaultSelectionnable) {
                Destroy(m_defaultSelectionnable);
            }

            if (m_boundingBoxCollider) {
                m_boundingBoxCollider.enabled = false;
            }
            
            DestroyFreeModeGizmoMiniature();
        }

        /// <summary>
        /// Turning cross-section on clears the other flags, sets the rescale flag and removes the
        /// free-mode components, but leaves any gizmo in place; turning it off only clears its own
        /// flag.
        /// </summary>
        public void SwitchToCrossSectionMode()
        {
            if (!m_isCrossSectionActivated)
            {
                m_isTranslationActivate = false;
                m_isRotationActivate = false;
                m_isRescaleActivate = true;
                m_isFreeActivate = false;
                m_isColorActivated = false;
                m_isCrossSectionActivated = true;
                
                ClearComponentsForFreeMode();
                
            }else
            {
                m_isCrossSectionActivated = false;
            }
        }
        
        /// <summary>
        /// Maps the interface's boolean to the gizmo enum: true gives Global, false gives Local;
        /// with no gizmo nothing happens.
        /// </summary>
        public void SwitchToGlobalOrLocalMode() {
            m_gizmoInstance?.ChangeGlobalOrLocalTo(m_interfaceController.IsGlobalOrLocal ? GalmeNoGizmoController.GlobalOrLocal.Global : GalmeNoGizmoController.GlobalOrLocal.Local);
        }
        
        private void SwitchToGlobalOrLocalMode(bool toggleOn) {
            SwitchToGlobalOrLocalMode();
        }
        
        
        
        // Called when Hand grab the object
        protected virtual void OnAttachedToHand(Hand hand)
        {
            // Delegates to FreeModeAttach, which other code can also call directly to start
            // free-hand tracking.
            FreeModeAttach();
        }
        
        public void FreeModeAttach()
        {
            // Stopping any previous coroutine first means a repeated grab never leaves two update
            // loops running.
            if (m_coroutine != null) {
                StopCoroutine(m_coroutine);
                m_coroutine = null;
            }
            m_coroutine = UpdateFreeModeGizmo();
            StartCoroutine(m_coroutine);
            // Marks the current interaction as free mode so listeners reading
            // LastOperationViaGizmo see it while the begin event fires.
            LastOperationViaGizmo = Tooltip3D.SpecificOperation.FreeMode;
            
            OnFreeHandInteractionBegin?.Invoke();
            Debug.Log( "[DEBUG] OnAttachedToHand" );
        }
        
    
        // Called when Hand release the object
        protected virtual void OnDetachedFromHand(Hand hand)
        {
            // Setting m_coroutine to null also ends the loop in UpdateFreeModeGizmo at its next
            // check.
            StopCoroutine(m_coroutine);
            m_coroutine = null;
            OnFreeHandInteractionEnd?.Invoke();
            Debug.Log( "[DEBUG] OnDetachedFromHand" );
        }

        //Until the release of the object. Here from the recovery of object (FreeMode).
        IEnumerator UpdateFreeModeGizmo()
        {   
            // Runs while m_coroutine is non-null; yield return null resumes it on the next frame,
            // so OnFreeHandInteractionUpdate fires once per frame during the grab.
            while (m_coroutine != null)
            {
                OnFreeHandInteractionUpdate?.Invoke();
                yield return null;
            }
        }
        
        // Called every Update() while a Hand is holding the object
        protected virtual void HandAttachedUpdate(Hand hand)
        {
            // If we are using Accessibility Select And Point or Raycast Mode
            if( GlobalManager.Instance.UserManager.IsUsingAttachOnClick )
            {
                return;
            }

            // We check if the Hand already release the Grab button during one frame.
            // It's the only thing available to check since the Hand face the object (Raycast)
            if ( hand.IsGrabEnding( this.gameObject ) ) // isGrabbed
            {
                // Passing true asks the hand to restore the object's original parent when
                // detaching.
                hand.DetachObject( gameObject, true );
            }
        }

        #endregion
        
        #region GizmoMethode
        public virtual void InitializeGizmo()
        {
            // Creates the main gizmo, replaces any old miniature with a fresh one when a prefab is
            // set, links the two, snaps the gizmo to the object, then moves the reference objects
            // to the World layer while saving their old layers.
            m_gizmoInstance = Instantiate(m_gizmoPrefab).GetComponent<GalmeNoGizmoController>();    
            m_gizmoInstance.name = $"{m_gizmoPrefab.name} ({m_chapeau.name})";

            DestroyGizmoMiniature();

            //Instanciation de la miniMe
            if (m_gizmoMiniatureVariantPrefab) {
                m_gizmoMiniatureVariantInstance = Instantiate(m_gizmoMiniatureVariantPrefab).GetComponent<GizmoController>();
                m_gizmoMiniatureVariantInstance.name = $"{m_gizmoMiniatureVariantPrefab.name} ({m_chapeau.name})";
                // The miniature gets no partner, while the main gizmo below receives the
                // miniature, which may be null when no prefab is assigned.
                m_gizmoMiniatureVariantInstance.InitializeGizmoController(this, null);

            }

            m_gizmoInstance.InitializeGizmoController(this, m_gizmoMiniatureVariantInstance);
            SetGizmoTransform();

            // Layers are appended, so m_layerInts lines up with m_referenceObjects only if it was
            // empty beforehand; DestroyGizmo empties it each time.
            for (int i = 0; i < m_referenceObjects.Count; i++) 
            {
                m_layerInts.Add(m_referenceObjects[i].layer);
                m_referenceObjects[i].layer = LayerMask.NameToLayer("World");
            }
            
            foreach (Renderer rend in m_renderers)
            {
                // Each renderer is expected to carry Model3DInfo; its gizmo highlight stays on
                // until DestroyGizmo turns it off.
                rend.GetComponent<Model3DInfo>().DisplayHighlightGizmo();
            }
        }

        public virtual void DestroyGizmo()
        {
            // Undoes InitializeGizmo: destroys the gizmo, restores saved layers and highlights,
            // clears the saved layers, then destroys both miniatures.
            if (!m_gizmoInstance) {
                return;
            }

            Destroy(m_gizmoInstance.gameObject);
            m_gizmoInstance = null;

            for (int i = 0; i < m_referenceObjects.Count; i++) 
            {
                // Entries destroyed since the gizmo was created are skipped; the others get back
                // the layer saved at the same index.
                if (m_referenceObjects[i] != null)
                {
                    m_referenceObjects[i].layer = m_layerInts[i];
                }
            }
            
            for (int i = 0; i < m_renderers.Count; i++)
            {
                if (m_renderers[i] != null)
                {
                    m_renderers[i].GetComponent<Model3DInfo>().UndisplayHighlightGizmo();
                }
            }

            m_layerInts.Clear();
            
            DestroyGizmoMiniature();
            DestroyFreeModeGizmoMiniature();
        }

        public void InitializeFreeModeGizmoMiniature()
        {
            // Any existing free-mode miniature is removed first, so repeated calls never leave
            // more than one.
            DestroyFreeModeGizmoMiniature();

            m_freeModeMiniatureInstance = Instantiate(m_freeModeMiniaturePrefab).GetComponent<GizmoFreeModeMiniatureController>();
            m_freeModeMiniatureInstance.name = $"{m_freeModeMiniaturePrefab.name} ({m_chapeau.name})";
            m_freeModeMiniatureInstance.InitializeGizmoFreeModeMiniatureController(this);

        }
        
        public void DestroyFreeModeGizmoMiniature()
        {
            if (!m_freeModeMiniatureInstance)
            {
                return;
            }

            // The field is nulled right after Destroy so later existence checks fail immediately
            // instead of waiting for the end-of-frame destruction.
            Destroy(m_freeModeMiniatureInstance.gameObject);
            m_freeModeMiniatureInstance = null;
        }

        public void DestroyGizmoMiniature()
        {
            if (!m_gizmoMiniatureVariantInstance)
            {
                return;
            }

            // Same pattern as the free-mode miniature: destroy the GameObject, then drop the
            // reference.
            Destroy(m_gizmoMiniatureVariantInstance.gameObject);
            m_gizmoMiniatureVariantInstance = null;
        }

        public void SetGizmoTransform()
        {
            // Puts the gizmo on the object with identity rotation and applies the global/local
            // setting; with no interface controller the nested ternary falls back to Global.
            if (!m_gizmoInstance) {
                return;
            }

            Transform gizmoTransform = m_gizmoInstance.transform;
            
            gizmoTransform.rotation = Quaternion.identity;
            gizmoTransform.position = transform.position;
            GalmeNoGizmoController.GlobalOrLocal globalLocal = m_interfaceController ? m_interfaceController.IsGlobalOrLocal ? GalmeNoGizmoController.GlobalOrLocal.Global : GalmeNoGizmoController.GlobalOrLocal.Local : GalmeNoGizmoController.GlobalOrLocal.Global;
            m_gizmoInstance.ChangeGlobalOrLocalTo(globalLocal);
        }

        public void SetGizmoTransform(Vector3 pos)
        {
            if (!m_gizmoInstance) {
                return;
            }
            
            // The chained assignment moves the gizmo and the object to the same point; nothing
            // happens without a gizmo.
            transform.position = m_gizmoInstance.transform.position = pos;
        }

        public void SetGizmoTransform(Quaternion rot)
        {
            if (!m_gizmoInstance) {
                return;
            }
            
            // Rotates the gizmo and the object together to the given rotation.
            transform.rotation = m_gizmoInstance.transform.rotation = rot;
        }

        public void SetGizmoTransform(Vector3 pos, Quaternion rot, bool changeObjectController = true)
        {
            if (!m_gizmoInstance) {
                return;
            }
            
            Transform gizmoTransform = m_gizmoInstance.transform;

            gizmoTransform.rotation = rot;
            gizmoTransform.position = pos;

            // With changeObjectController false only the gizmo moves, which lets the gizmo be
            // placed independently of the object.
            if (changeObjectController)
            {
                transform.rotation = rot;
                transform.position = pos;
            }
        }

        public virtual void AttachToHand(Hand hand, GizmoPart gizmoPart)
        {
            // Starts a gizmo drag: remembers the hand, freezes the rigidbodies, records the
            // starting pointer position, then sets the follow flags for the grabbed part so
            // FollowHand applies only that kind of motion.
            GizmoPart.AxisType axisType = gizmoPart.GetAxisType();
            m_attachedHand = hand;
            m_isFollowingHand = true;
            
            
            for (int i = 0; i < m_rigidbodys.Count; i++)
            {
                // Kinematic without gravity, the rigidbodies do not fight the drag; DetachFromHand
                // writes back the states saved by InitializeObjects.
                if (m_rigidbodys[i])
                {
                    m_rigidbodys[i].useGravity = false;
                    m_rigidbodys[i].isKinematic = true;
                }
            }

            if (VSPlayer.Instance.IsVRMode()) {
                m_lastHandPosition = hand.transform.position;
            } else {

                // Desktop depth is the length of the object's offset projected on the camera's
                // forward axis: for an object 3 m ahead and 1 m to the side it is 3. The mouse is
                // then unprojected at that depth.
                Camera cam = VSPlayer.Instance.GetCurrentDesktopCamera();
                Transform camTransform = cam.transform;

                Vector3 projection = Vector3.Project(transform.position - camTransform.position, camTransform.forward);
                m_initialDesktopZ = projection.magnitude;
                
                Vector3 mousePos = InputManager.Instance.MousePosition;
                mousePos.z = m_initialDesktopZ;

                m_lastHandPosition = cam.ScreenToWorldPoint(mousePos);
            }

            // Each case sets all ten flags, so nothing from a previous grab survives. Plane cases
            // enable two translation axes, Sphere enables all three tori, and UniformeScaling sets
            // only the uniform flag. An unlisted axis type leaves the flags and
            // LastOperationViaGizmo unchanged.
            switch (axisType)
            {
                case GizmoPart.AxisType.XTranslation:
                    m_followXAxis      = true;
                    m_followYAxis      = false;
                    m_followZAxis      = false;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Translation;
                    break;
                case GizmoPart.AxisType.YTranslation:
                    m_followXAxis      = false;
                    m_followYAxis      = true;
                    m_followZAxis      = false;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Translation;
                    break;
                case GizmoPart.AxisType.ZTranslation:
                    m_followXAxis      = false;
                    m_followYAxis      = false;
                    m_followZAxis      = true;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Translation;
                    break;
                case GizmoPart.AxisType.XRotation:
                    m_followXAxis      = false;
                    m_followYAxis      = false;
                    m_followZAxis      = false;
                    m_followXTorus     = true;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Rotation;
                    break;
                case GizmoPart.AxisType.YRotation:
                    m_followXAxis      = false;
                    m_followYAxis      = false;
                    m_followZAxis      = false;
                    m_followXTorus     = false;
                    m_followYTorus     = true;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Rotation;
                    break;
                case GizmoPart.AxisType.ZRotation:
                    m_followXAxis      = false;
                    m_followYAxis      = false;
                    m_followZAxis      = false;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = true;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Rotation;
                    break;
                case GizmoPart.AxisType.XZTranslation:
                    m_followXAxis      = true;
                    m_followYAxis      = false;
                    m_followZAxis      = true;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Translation;
                    break;
                case GizmoPart.AxisType.XYTranslation:
                    m_followXAxis      = true;
                    m_followYAxis      = true;
                    m_followZAxis      = false;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Translation;

                    break;
                case GizmoPart.AxisType.YZTranslation:
                    m_followXAxis      = false;
                    m_followYAxis      = true;
                    m_followZAxis      = true;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Translation;

                    break; 
                case GizmoPart.AxisType.Sphere:
                    m_followXAxis      = false;
                    m_followYAxis      = false;
                    m_followZAxis      = false;
                    m_followXTorus     = true;
                    m_followYTorus     = true;
                    m_followZTorus     = true;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Rotation;

                    break;
                case GizmoPart.AxisType.RescaleX:
                    m_followXAxis      = false;
                    m_followYAxis      = false;
                    m_followZAxis      = false;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = true;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Scaling;

                    break;
                case GizmoPart.AxisType.RescaleY:
                    m_followXAxis      = false;
                    m_followYAxis      = false;
                    m_followZAxis      = false;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = true;
                    m_followZAxisRescale = false;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Scaling;

                    break;
                case GizmoPart.AxisType.RescaleZ:
                    m_followXAxis      = false;
                    m_followYAxis      = false;
                    m_followZAxis      = false;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = true;
                    m_uniformScale     = false;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Scaling;

                    break;
                case GizmoPart.AxisType.UniformeScaling:
                    m_followXAxis      = false;
                    m_followYAxis      = false;
                    m_followZAxis      = false;
                    m_followXTorus     = false;
                    m_followYTorus     = false;
                    m_followZTorus     = false;
                    m_followXAxisRescale = false;
                    m_followYAxisRescale = false;
                    m_followZAxisRescale = false;
                    m_uniformScale     = true;
                    LastOperationViaGizmo = Tooltip3D.SpecificOperation.Scaling;

                    break;
            }
            
            // Fired after the flags are set, so listeners see the new operation type.
            OnGizmoInteractionBegin?.Invoke();
        }

        public virtual void DetachFromHand()
        {
            // Fired before the state is reset, so listeners still see IsFollowingHand as true.
            OnGizmoInteractionEnd?.Invoke();
            
            m_isFollowingHand = false;
            m_attachedHand = null;

            for (int i = 0; i < m_rigidbodys.Count; i++)
            {
                if (!m_rigidbodys[i])
                {
                    continue;
                }

                // Index i of m_rigidbodys matches the saved state lists because InitializeObjects
                // filled them in the same step.
                m_rigidbodys[i].isKinematic = m_initialIsKinematicStates[i];
                m_rigidbodys[i].useGravity = m_initialUseGravityStates[i];
            }
        }

        public void Update() 
        {
            if(!m_isFollowingHand) 
            {
                return;
            }
            // Runs every frame while a gizmo part is held, choosing main or miniature gizmo
            // geometry from IsGizmoMiniature.
            FollowHand( m_isGizmoMiniature );
        }

        private void FollowHand(bool isGizmoMiniature)
        {
            // A lost hand stops following on the next frame; DetachFromHand is not called, so the
            // rigidbody states stay as AttachToHand set them.
            if (!m_attachedHand) {
                m_isFollowingHand = false;
                return;
            }

            Transform targetTransform = transform;

            float thalesTranslationFactor = m_thalesTranslationFactor;
            
            Vector3 mousePosition = InputManager.Instance.MousePosition;
            Vector3 handPosition;

            // Uses the same pointer computation as AttachToHand, with the depth fixed at grab
            // time, so successive positions lie on one plane in desktop mode.
            if (VSPlayer.Instance.IsVRMode()) {
                handPosition = m_attachedHand.transform.position;
            } else {
                mousePosition.z = m_initialDesktopZ;
                handPosition = VSPlayer.Instance.GetCurrentDesktopCamera().ScreenToWorldPoint(mousePosition);
            }

            Vector3 lastHandPosition = m_lastHandPosition;
            // m_lastHandPosition advances only when a change is applied, so small motions add up
            // frame after frame until they cross the step threshold.
            Vector3 deltaHandPosition = handPosition - lastHandPosition;

            Vector3 deltaGizmoHandPosition = Vector3.zero;

            //La position du gizmo
            Vector3 gizmoPosition;
            // The drag frame is skipped silently when the selected gizmo does not exist.
            if (isGizmoMiniature) {
                if (m_gizmoMiniatureVariantInstance == null) {
                    return;
                }

                gizmoPosition = m_gizmoMiniatureVariantInstance.transform.position;
            } else {
                if (m_gizmoInstance == null) {
                    return;
                }

                gizmoPosition = m_gizmoInstance.transform.position;    
            }
            
            //Le precedent point qui est sur le model (utiliser pour les calcules des angles)
            Vector3 lastHandToGizmo = lastHandPosition - gizmoPosition;
            //Le point actuelle sur le model (utiliser pour les calcules des angles)
            Vector3 handToGizmo = handPosition - gizmoPosition;
            
            // On calcule les angles a appliquees
            Vector3 deltaRotation = Vector3.zero;
            

            // On donne une valeur de rescale bidon (1) mais ce sera le premier if qui nous donnera la 
            // Bonne valeur car le scale part à 1 et nous avons une backup de sa valeur avant l'affichage du mécanisme
            Vector3 scale = Vector3.one;


            // Each enabled axis adds the delta's projection on the main gizmo's axis. With an
            // axis-aligned gizmo and delta (0.3, 0.4, 0), X alone gives (0.3, 0, 0), and the XY
            // plane gives (0.3, 0.4, 0).
            if (m_followYAxis)
            {
                Vector3 moveOnHandY = Vector3.Project(deltaHandPosition, m_gizmoInstance.transform.up);

                deltaGizmoHandPosition += moveOnHandY;
            }

            if (m_followXAxis)
            {
                Vector3 moveOnHandX = Vector3.Project(deltaHandPosition, m_gizmoInstance.transform.right);

                deltaGizmoHandPosition += moveOnHandX;
                
            }

            if (m_followZAxis)
            {
                Vector3 moveOnHandZ = Vector3.Project(deltaHandPosition, m_gizmoInstance.transform.forward);

                deltaGizmoHandPosition += moveOnHandZ;
            }

            // Rotations Y
            if (m_followYTorus)
            {
                Vector3 yAxisRotationGizmoAxis;
                if (isGizmoMiniature) {
                    yAxisRotationGizmoAxis = m_gizmoMiniatureVariantInstance.transform.up;
                } else {
                    yAxisRotationGizmoAxis = m_gizmoInstance.transform.up;
                }
                // The signed angle uses the right-hand rule about the gizmo axis. A pointer going
                // from +X to +Z of the centre with an up-aligned gizmo gives -90, stored as (0,
                // -90, 0).
                float yAngle = Vector3.SignedAngle(lastHandToGizmo, handToGizmo, yAxisRotationGizmoAxis);
                deltaRotation += yAngle * Vector3.up;
            }

            // Rotations X
            if (m_followXTorus)
            {
                Vector3 xAxisRotationGizmoAxis;
                if (isGizmoMiniature) {
                    xAxisRotationGizmoAxis = m_gizmoMiniatureVariantInstance.transform.right; 
                } else {
                    xAxisRotationGizmoAxis = m_gizmoInstance.transform.right; 
                }
                float xAngle = Vector3.SignedAngle(lastHandToGizmo, handToGizmo, xAxisRotationGizmoAxis);
                deltaRotation += xAngle * Vector3.right;
            }

            // Rotations Z
            if (m_followZTorus)
            {
                Vector3 zAxisRotationGizmoAxis;
                if (isGizmoMiniature) {
                    zAxisRotationGizmoAxis = m_gizmoMiniatureVariantInstance.transform.forward; 
                } else {
                    zAxisRotationGizmoAxis = m_gizmoInstance.transform.forward; 
                }
                float zAngle = Vector3.SignedAngle(lastHandToGizmo, handToGizmo, zAxisRotationGizmoAxis);
                deltaRotation += zAngle * Vector3.forward;
            }
            

            if (isRescale())
            {

                // Ratio of the current to the previous pointer distance from the gizmo centre:
                // moving from 0.2 m to 0.3 m away gives 1.5.
                float rescale = handToGizmo.magnitude / lastHandToGizmo.magnitude;

                scale *= rescale;
            }

            UserManager userManager = GlobalManager.Instance.UserManager;

            #region Position
            float translationStep = userManager.m_translationStep;
            
            // Utilisation de la valeur absolue du delta gestionnaire pour vérifier le pas
            if (deltaGizmoHandPosition.magnitude*thalesTranslationFactor > translationStep / 2f + translationStep*0.05f)
            {
                if (translationStep == 0)
                {
                    // With no step, the object moves by the full scaled delta and the pointer
                    // reference catches up completely.
                    targetTransform.position += deltaGizmoHandPosition*thalesTranslationFactor;
                    
                    m_lastHandPosition = handPosition;
                }
                else 
                {
                    deltaGizmoHandPosition *= thalesTranslationFactor;

                    // Calcule le pas et l'additionne à la position
                    targetTransform.position += deltaGizmoHandPosition.normalized * translationStep;
                    
                    // The miniature resets the reference to the current pointer. The main gizmo
                    // advances it by one step toward the pointer: from 0 to 0.25 with a 0.1 step,
                    // it becomes 0.1, leaving 0.15 for later frames.
                    if (isGizmoMiniature) {
                        m_lastHandPosition = handPosition;
                    } else {
                        m_lastHandPosition += (handPosition - m_lastHandPosition).normalized * translationStep;
                    }
                }
                
                // The gizmo is placed on the object's new position so that both stay together.
                m_gizmoInstance.transform.position = targetTransform.position;
            }
            
            #endregion
            
            #region Rotation
            float rotationStep = userManager.m_rotationStep;
            
            // The angle of the combined Euler delta is compared with 55% of the rotation step: a
            // step of 15 needs more than 8.25 degrees.
            if (Quaternion.Angle(Quaternion.identity, Quaternion.Euler(deltaRotation)) > rotationStep / 2f + rotationStep * 0.05f)
            {
                if (rotationStep == 0)
                {
                    if (ApplyRotationToGizmo) {
                        targetTransform.Rotate(deltaRotation, Space.World);
                        m_gizmoInstance.transform.Rotate(deltaRotation, Space.World);
                    } 
                    else {
                        targetTransform.Rotate(deltaRotation);
                    }
                    m_lastHandPosition = handPosition;
                    
                }
                else 
                {
                    // Rotates by exactly one step in the delta's direction: (0, -20, 0) with a
                    // step of 15 becomes (0, -15, 0).
                    Vector3 deltaRotationWithStep = deltaRotation.normalized * rotationStep;
                    
                    if (ApplyRotationToGizmo) {
                        targetTransform.Rotate(deltaRotationWithStep, Space.World);
                        m_gizmoInstance.transform.Rotate(deltaRotationWithStep, Space.World);
                    } else {
                        targetTransform.Rotate(deltaRotationWithStep);
                    }
                    
                    Vector3 centerOfReference;
                    if (isGizmoMiniature) {
                        centerOfReference = m_gizmoMiniatureVariantInstance.transform.position; 
                    } else {
                        centerOfReference = m_gizmoInstance.transform.position;
                    }

                    // The reference point turns by one step about the axis normal to the old and
                    // new pointer vectors, so with 20 degrees swept and a 15 step, 5 degrees carry
                    // over to later frames.
                    Vector3 axisOfRotation = Vector3.Cross(m_lastHandPosition - centerOfReference, handPosition - centerOfReference);
                    m_lastHandPosition = centerOfReference + (Quaternion.AngleAxis(rotationStep, axisOfRotation)*(m_lastHandPosition - centerOfReference));
                    
                }
            }
            
            #endregion
            
            #region Scale
            // Unlike translation and rotation, scaling has no step threshold and applies its
            // factor every frame.
            if (isRescale())
            {
                // The three components of scale are equal, so x alone carries the factor.
                float scaleDelta = scale.x;

                // Multiplies the whole scale by the capped factor.
                if (m_forceUniformScale == ScaleType.Uniform || m_uniformScale) {
                    ObjectToScale.transform.localScale *= Math.Min(scaleDelta, MAX_SCALE_VALUE);
                }
                else if (m_forceUniformScale == ScaleType.Free) {
                    UpdateFreeScale(scaleDelta);
                } 
                else if (m_forceUniformScale == ScaleType.Radius) {
                    UpdateRadiusScale(scaleDelta);
                }

                // The reference resets each frame, so factors compound: 1.1 then 1.1 gives 1.21
                // overall.
                m_lastHandPosition = handPosition;
            }

            #endregion
            
            OnGizmoInteractionUpdate?.Invoke();
        }

        protected virtual bool isRescale() {
            // True for any single-axis or uniform scale handle; subclasses can override it to
            // change when FollowHand scales.
            return m_uniformScale || m_followXAxisRescale || m_followYAxisRescale || m_followZAxisRescale;
        }

        protected virtual void UpdateRadiusScale(float scaleDelta) {
            Vector3 objectScale = ObjectToScale.transform.localScale;
            
            // An X or Y drag sets both X and Y from the scaled X, so (2, 3, 1) scaled by 1.5 on X
            // becomes (3, 3, 1); a Z drag changes only Z.
            if (m_followXAxisRescale || m_followYAxisRescale) {
                float scaleX = Math.Min(objectScale.x*scaleDelta, MAX_SCALE_VALUE);
                ObjectToScale.transform.localScale = new Vector3(scaleX, scaleX, objectScale.z);
            }
            else if (m_followZAxisRescale) {
                float scaleZ = Math.Min(objectScale.z*scaleDelta, MAX_SCALE_VALUE);
                ObjectToScale.transform.localScale = new Vector3(objectScale.x, objectScale.y, scaleZ);
            }
        }

        protected virtual void UpdateFreeScale(float scaleDelta) {
            Vector3 objectScale = ObjectToScale.transform.localScale;
            
            // Only the first set axis flag is used: (2, 3, 1) scaled by 0.5 on Y becomes (2, 1.5,
            // 1).
            if (m_followXAxisRescale) {
                float scaleX = Math.Min(objectScale.x*scaleDelta, MAX_SCALE_VALUE);
                ObjectToScale.transform.localScale = new Vector3(scaleX, objectScale.y, objectScale.z);
            }
            else if (m_followYAxisRescale) {
                float scaleY = Math.Min(objectScale.y*scaleDelta, MAX_SCALE_VALUE);
                ObjectToScale.transform.localScale = new Vector3(objectScale.x, scaleY, objectScale.z);
            }
            else if (m_followZAxisRescale) {
                float scaleZ = Math.Min(objectScale.z*scaleDelta, MAX_SCALE_VALUE);
                ObjectToScale.transform.localScale = new Vector3(objectScale.x, objectScale.y, scaleZ);
            }
        }

        #endregion
        
        // Destruction de l'instance du Gizmo quand l'objet est détruit
        private void OnDestroy()
        {
            // DestroyGizmo already removes the free-mode miniature, so the second check then finds
            // nothing to destroy.
            if (m_gizmoInstance)
            {
                DestroyGizmo();
            }

            if (m_freeModeMiniatureInstance)
            {
                DestroyFreeModeGizmoMiniature();
            }
        }

        public List<GameObject> GetReferenceObjects()
        {
            // Returns the internal list itself rather than a copy, so changes made by callers also
            // change the objects whose layers DestroyGizmo restores.
            return m_referenceObjects;
        }

        public void ToggleDisplayLocalReferenceFrame()
        {
            // Flips the frame's own active state based on its current activeInHierarchy.
            m_localReferenceFrame.SetActive(!m_localReferenceFrame.activeInHierarchy);
        }

        public void DisplayLocalReferenceFrame(bool global) {
            // Global aligns the frame with world axes, local aligns it with its parent's axes.
            if (global) {
                m_localReferenceFrame.transform.rotation = Quaternion.identity;
            } else {
                m_localReferenceFrame.transform.localRotation = Quaternion.identity;
            }
            // The inverse of the parent's X scale keeps the frame's world size constant: a parent
            // scale of 4 gives 0.25.
            m_localReferenceFrame.transform.localScale = (1 / m_localReferenceFrame.transform.parent.localScale.x) * Vector3.one;
        }

        public void SetBoundingBoxCollider(BoxCollider boxCollider)
        {
            // Only stored here; free mode enables the collider and ClearComponentsForFreeMode
            // disables it, so it should be set before free mode is entered.
            m_boundingBoxCollider = boxCollider;
        }

        public ToolTipModel3D ReferencedTooltip3d => m_referencedTooltip3d;
        private ToolTipModel3D m_referencedTooltip3d;

        /// <summary>
        /// Stores the tooltip for callers through ReferencedTooltip3d; nothing else in this class
        /// reads it.
        /// </summary>
        public void SetTooltipReference(ToolTipModel3D tooltip3D) {
            m_referencedTooltip3d = tooltip3D;
        }
        
    }
}
