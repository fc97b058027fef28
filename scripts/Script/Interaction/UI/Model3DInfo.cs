/*
 * Controls how one imported 3D model looks and collides in the scene. It records its open, build,
 * previous and current states and restores them, and it shows highlights, color and transparency
 * by swapping the renderer's material array and a MaterialPropertyBlock. Each highlight method
 * copies the renderer's materials, replaces slot 0 or appends a highlight material, and writes the
 * array back; the undisplay methods reverse this using the saved slot-0 material and per-kind
 * counters. The choice between a box-type collider and a mesh collider comes from vertex density
 * and bounds volume, and for objects tagged "DynamicMeshType" a manager queue turns the mesh
 * collider on only while the renderer is visible. Gravity and collision locks hold the mesh
 * collider and the tag through those switches, and a hover lock freezes material changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Project;
using Script.General.Managers;
using Script.IHM.Premises;
using Script.Pov.IO;
using Script.Util;
using Sirenix.Utilities;

using UnityEngine;
using VS;

namespace Script.Interaction.UI
{
    public class Model3DInfo : ModelItemInfo
    {
        #region SetMethods


        /// <summary>
        /// Returns m_mainCollider when it is set, else m_defaultCollider. Unity's overloaded bool
        /// test also treats a destroyed main collider as missing, so a collider destroyed by an
        /// unlock falls back to the default one.
        /// </summary>
        public Collider Collider => !m_mainCollider ? m_defaultCollider : m_mainCollider;
        /// <summary>
        /// Selects which highlight TryDisplayHighlight and TryUnDisplayHighlight apply. Hovering is
        /// counted per hovering laser, Selection is counted through m_countRedHighlight, and
        /// SearchWheel and Formation have no counter, so one undisplay call removes them.
        /// </summary>
        public enum TypeAffichageHighlight
        {
            Hovering,
            Selection,
            SearchWheel,
            Formation
        }

        /// <summary>
        /// Shader property ids are resolved once per instance. Color and the two intensity
        /// overrides are then written through property blocks, so the shared material asset is left
        /// untouched.
        /// </summary>
        protected readonly int m_colorPropertyId = Shader.PropertyToID("_Color");
        protected readonly int m_overrideCollidablePropertyId = Shader.PropertyToID("_OverrideCollidableColorIntensity");
        protected readonly int m_overrideGravitablePropertyId = Shader.PropertyToID("_OverrideGravitableColorIntensity");
        /// <summary>
        /// Holds the renderer's last property block while a highlight has cleared it, so
        /// SetPropertyBlockActive(true) can put the color and overrides back. Collision and gravity
        /// changes write into it directly, so they expect it to be non-null.
        /// </summary>
        protected MaterialPropertyBlock m_currentMaterialPropertyBlock;
        /// <summary>
        /// The collider that the Collider property and the collider-switch code treat as active; it
        /// points at either m_meshCollider or m_defaultCollider.
        /// </summary>
        protected Collider m_mainCollider;
        protected MeshCollider m_meshCollider;
        protected Collider m_defaultCollider;

        protected Material m_hoveredModelsMaterial;
        protected Material m_hoveredSearchWheelModelsMaterial;
        /// <summary>
        /// Set by LockingHovered and cleared by UnlockingHovered. While it is set, hover,
        /// search-wheel, selection, formation and gizmo highlighting return early, as do the color,
        /// opaque, transparent and original-material changes.
        /// </summary>
        protected bool m_hoveredLocked = false;
        protected Material m_hoveredGizmoMaterial;
        /// <summary>
        /// Counts overlapping selection highlights. The selection material is appended once and
        /// removed only when this counter falls back to zero.
        /// </summary>
        protected int m_countRedHighlight = 0;

        protected Material m_hoveredModelsHighlightMaterial;
        /// <summary>
        /// Slot-0 material saved before a hover, search-wheel, gizmo or collision swap replaces it.
        /// Null means there is nothing to restore, and each restore sets it back to null.
        /// </summary>
        protected Material m_originalModelMaterial;

        protected float m_savedMode;

        /// <summary>
        /// Number of hover sources currently on this model. Only the change from 0 to 1 swaps
        /// materials, and only the change from 1 to 0 restores them.
        /// </summary>
        protected int m_numberOfHoveringLaser = 0;
        protected Texture m_savedTexture;

        [SerializeField] protected int m_numberOfVertices;
        [SerializeField] protected float m_volume;
        [SerializeField] protected float m_currentNumberOfVerticesByVolumeForMesh;
        [SerializeField] private MeshFilter m_meshFilter;
        /// <summary>
        /// Vertices-per-volume threshold for using a mesh collider, with defaults of 1e8 vertices
        /// per cubic unit, a minimum volume of 0.000002 and a volume of 6 below which the collider
        /// is chosen by visibility. These are serialized, so inspector values replace them.
        /// </summary>
        [SerializeField] protected float m_limitOfVerticesByVolumeForMesh = 100000000;
        [SerializeField] protected float m_minimumVolumeToMesh = 0.000002f;
        [SerializeField] protected float m_maxVolumeToDynamicallyChangeColliderType = 6.0f;
        private bool m_isTrianglesNumHigh;
        /// <summary>
        /// Mesh handed over by InitializeRealMesh and applied to the MeshFilter on first
        /// visibility. Once it is set, later InitializeRealMesh calls are ignored.
        /// </summary>
        private Mesh m_realMesh;

        /// <summary>
        /// True by default. InitializeRealMesh sets it false, which makes Start skip the collider
        /// scan and makes OnBecameVisible queue the real-mesh setup instead of the collider swap.
        /// </summary>
        private bool m_isInitialized = true;

        private Mesh m_lowMesh;
        [SerializeField] protected Renderer m_renderer;
        protected Material m_selectedModelsHighlightMaterial;
        protected Material m_formationModelsHighlightMaterial;

        public MeshFilter MeshFilter => m_meshFilter;

        #endregion

        /// <summary>
        /// Fills the renderer and mesh filter from this GameObject when they were not assigned in
        /// the inspector, before any other code reads them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (!(bool)m_renderer)
            {
                m_renderer = GetComponent<Renderer>();
            }

            if (!(bool)m_meshFilter)
            {
                m_meshFilter = GetComponent<MeshFilter>();
            }
        }

        /// <summary>
        /// Fires the destroy callback, then removes any selection highlight so the appended
        /// material copy does not stay in the renderer's array.
        /// </summary>
        protected virtual void OnDestroy()
        {
            OnDestroyAction?.Invoke();
            if (m_selectedModelsHighlightMaterial)
            {
                TryUnDisplayHighlight(TypeAffichageHighlight.Selection);
                StopCoroutine(DelayedUnHighlight());
            }
        }

        /// <summary>
        /// Loads every highlight material from the global resources and logs each one that is
        /// missing; the display methods then return early when they meet a null material. Start
        /// then builds the initial state when needed and either defers mesh setup or scans the
        /// colliders.
        /// </summary>
        protected override void Start()
        {
            base.Start();


            GlobalResources globalResources = GlobalManager.Instance.GetResources();

            m_selectedModelsHighlightMaterial = globalResources.SelectedModelsHighlightMaterial;
            if (m_selectedModelsHighlightMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] Start : GlobalManager.Instance.GetResources().m_selectedModelsHighlightMaterial is NULL");
            }

            m_formationModelsHighlightMaterial = globalResources.FormationHighlightMaterial;
            if (m_formationModelsHighlightMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] Start : GlobalManager.Instance.GetResources().m_formationModelsHighlightMaterial is NULL");
            }

            m_hoveredModelsHighlightMaterial = globalResources.HoveredModelsHighlightMaterial;
            if (m_hoveredModelsHighlightMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] Start : GlobalManager.Instance.GetResources().m_hoveredModelsHighlightMaterial is NULL");
            }

            m_hoveredModelsMaterial = globalResources.HoveredModelsMaterial;
            if (m_hoveredModelsMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] Start : GlobalManager.Instance.GetResources().m_hoveredModelsHoveredMaterial is NULL");
            }

            m_hoveredSearchWheelModelsMaterial = globalResources.HoveredSearchWheelModelsMaterial;
            if (m_hoveredSearchWheelModelsMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] Start : GlobalManager.Instance.GetResources().m_hoveredSearchWheelModelsMaterial is NULL");
            }

            m_hoveredGizmoMaterial = globalResources.gizmoMaterial;
            if (m_hoveredGizmoMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] Start : GlobalManager.Instance.GetResources().gizmoMaterial is NULL");
            }

            if (m_item == null)
            {
                // If it has no item associated then it is the Cursor Item
                m_originalParent = transform.parent;
                SetInitialState();
            }

            // #WARNING this shouldn't be here
            bool isLevelDesign = ImportItem != null &&
                                 ImportItem.ItemDataType == VsImportItem.VSItemDataType.LevelDesign;
            // Level-design items get their open, previous and current state captured here as well,
            // in the same way as items without an item reference.
            if (isLevelDesign)
            {
                SetInitialState();
            }

            // After InitializeRealMesh, the collider scan is skipped. Items without an import
            // item, and level-design items, get the real mesh now, because OnBecameVisible ignores
            // them; every other item waits for its first visibility.
            if (!m_isInitialized)
            {
                // #WARNING this shouldn't be here
                if (ImportItem == null || isLevelDesign)
                {
                    // If the item has no Rvt data or is LevelDesign Bar, we initialize the mesh and boxAndMeshCollider with the graphical mesh
                    UpdateRealMeshOnBecomeVisible();
                }

                return;
            }

            // Splits the attached colliders into the mesh collider and the other one. If several
            // non-mesh colliders are attached, the last one returned becomes m_defaultCollider.
            var colliders = GetComponents<Collider>();
            if (colliders.IsNullOrEmpty())
            {
                DebugUtil.Log(LogType.Error,
                    "[Model3dInfo] There should always be one collider, but there is none for this GO : " + name);
                return;
            }


            foreach (var collider in colliders)
            {
                if (collider is MeshCollider meshCollider)
                {
                    m_meshCollider = meshCollider;
                }
                else
                {
                    m_defaultCollider = collider;
                }
            }

            // The mesh collider is preferred as the main collider. UpdateBoxOrMesh then decides
            // which of the two colliders stays enabled.
            m_mainCollider = m_meshCollider != null ? m_meshCollider : m_defaultCollider;

            UpdateBoxOrMesh();
        }


        #region States

        /// <summary>
        /// The getter uses an "as" cast, so it yields null when the item is not an RvDEItem. The
        /// setter writes m_item directly.
        /// </summary>
        public RvDEItem ItemAsRvDeItem
        {
            get { return Item as RvDEItem; }
            set { m_item = value; }
        }


        /// <summary>
        /// Only the build state is captured. SetInitialState also resets the previous and current
        /// states.
        /// </summary>
        public override void SetBuildState()
        {
            m_buildState = CreateInitialState();
        }

        /// <summary>
        /// The previous and current states start equal to the open state, so the first revert
        /// returns to the state the model had when it was opened.
        /// </summary>
        public override void SetInitialState()
        {
            m_openState = CreateInitialState();
            m_previousState = m_openState;
            m_currentState = m_openState;
        }

        /// <summary>
        /// Builds a state from the item when there is one, otherwise from this component. It
        /// captures the global and local transforms, a color, a visibility flag and a collision
        /// flag.
        /// </summary>
        private VsImportItem.VsItemState CreateInitialState()
        {
            if (!(bool)m_renderer)
            {
                m_renderer = GetComponent<Renderer>();
            }

            var state = m_item != null ? new VsImportItem.VsItemState(m_item) : new VsImportItem.VsItemState(this);

            state.SetGlobalTransform(transform);
            state.SetLocalTransform(transform);

            // Color comes from the saved property block when there is one, because the block
            // overrides the shared material's color at render time.
            if (m_currentMaterialPropertyBlock == null)
            {
                state.Color = m_renderer.sharedMaterial.color;
            }
            else
            {
                state.Color = m_currentMaterialPropertyBlock.GetColor(m_colorPropertyId);
            }
            
            // With a Representation, visibility and collision come from it. Otherwise visibility
            // follows renderer.enabled and collision is stored as 0.
            if (Representation)
            {
                state.Visibility = (byte)(Representation.IsVisible ? 1 : 0);
                state.Collision = (byte)(Representation.IsCollidable ? 1 : 0);
            }
            else
            {
                state.Visibility = (byte)(m_renderer.enabled ? 1 : 0);
                state.Collision = 0;
            }

            return state;
        }

        /// <summary>
        /// Returns a single entry keyed by the item's InnerFileId, so the item must be an RvDEItem
        /// here.
        /// </summary>
        public override List<(int, VsImportItem.VsItemState)> GetSnapshotsStatesAsListWithIds()
        {
            return new List<(int, VsImportItem.VsItemState)>
            {
                (ItemAsRvDeItem.InnerFileId, GetSnapshotState())
            };
        }


        public override void UndoCurrentState(Tooltip3D.SpecificOperation specificOperation,
            Transform transformOfInterest, bool saveChanges = true,
            bool isInChargeOfVisibility = true)
        {
            // Color, visibility and saved-state undos first revert their own part, then jump with
            // goto case to the shared step. That step makes the previous state current and flags
            // hierarchy changes on the import item.
            switch (specificOperation)
            {
                case Tooltip3D.SpecificOperation.Color:
                    RevertColorChange();
                    goto case Tooltip3D.SpecificOperation.None;
                case Tooltip3D.SpecificOperation.AfficherMasker:
                    RevertVisibility(false, false, true);
                    goto case Tooltip3D.SpecificOperation.None;
                case Tooltip3D.SpecificOperation.SavedStates:
                case Tooltip3D.SpecificOperation.ResetToOpenState:
                case Tooltip3D.SpecificOperation.ResetToBuildState:
                    RevertSavedStates(transformOfInterest);
                    goto case Tooltip3D.SpecificOperation.None;
                case Tooltip3D.SpecificOperation.None:
                case Tooltip3D.SpecificOperation.Translation:
                case Tooltip3D.SpecificOperation.Rotation:
                case Tooltip3D.SpecificOperation.Scaling:
                case Tooltip3D.SpecificOperation.Teleport:
                case Tooltip3D.SpecificOperation.FreeMode:
                    ChangeCurrentState(m_previousState);
                    ImportItem.ChangeObjectsHierarchyChangesNotProcessedYet();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(specificOperation), specificOperation, null);
            }
        }


        public Renderer Renderer => m_renderer;

        /// <summary>
        /// Applies the build or open state. Visibility and color are applied only where the stored
        /// value is not the default, and the transform is applied from the stored local deltas
        /// before the state becomes current.
        /// </summary>
        public override void ResetToInitialState(Transform parentTrForScale,
            ModelInfo.InitialState initialStateType, bool saveChanges = true)
        {
            VsImportItem.VsItemState stateToApply;
            switch (initialStateType)
            {
                case ModelInfo.InitialState.Build:
                    stateToApply = m_buildState;
                    break;
                case ModelInfo.InitialState.Open:
                    stateToApply = m_openState;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(initialStateType), initialStateType, null);
            }

            if (!stateToApply.IsVisibleDefaultValue())
            {
                ChangeVisibilityMode(stateToApply.IsVisible(), true, false, saveChanges);
            }

            // A non-default color is applied, with alpha also applied only when the transparency
            // is not the default. When only the transparency differs, just the opaque or
            // transparent material is chosen from its alpha.
            if (!stateToApply.IsColorDefaultValue())
            {
                TryChangeMaterialColor(stateToApply.Color, !stateToApply.IsTransparencyDefaultValue());
            }
            else if (!stateToApply.IsTransparencyDefaultValue())
            {
                TryChangeMaterialTransparencyOnly(stateToApply.Color.a);
            }

            var myTransform = transform;

            // Stored deltas are local to the original parent. The object is moved there with world
            // position kept, the deltas are applied, and then it is moved back. For example, a
            // model moved under a group keeps its new parent while getting its original local
            // pose.
            var originalParent = GetOriginalParent().transform;
            var currentParent = myTransform.parent;
            var originalSiblingIndex = myTransform.GetSiblingIndex();
            bool doesDiffer = originalParent != currentParent;
            if (doesDiffer)
            {
                myTransform.SetParent(originalParent, true);
            }

            myTransform.SetLocalPositionAndRotation(stateToApply.DeltaPosition, stateToApply.DeltaRotation);
            myTransform.localScale = stateToApply.DeltaScale;

            // Reparenting back places the object at the end of the child list, so the sibling
            // index read before the move is set again.
            if (doesDiffer)
            {
                myTransform.SetParent(currentParent, true);
                myTransform.SetSiblingIndex(originalSiblingIndex);
            }

            ChangeCurrentState(stateToApply, saveChanges);
        }

        public override VsImportItem.VsItemState GetSnapshotState()
        {
            return new VsImportItem.VsItemState(this);
        }

        /// <summary>
        /// Same selection and application as ResetToInitialState, but there is no reparenting step,
        /// and the state is recorded without being applied unless a color was applied and
        /// forceUpdateColor is set.
        /// </summary>
        public override void ResetToInitialStateWithoutApplying(Transform parentTrForScale, ModelInfo.InitialState initialStateType, bool forceUpdateColor = false)
        {
            VsImportItem.VsItemState stateToApply;
            switch (initialStateType)
            {
                case ModelInfo.InitialState.Build:
                    stateToApply = m_buildState;
                    break;
                case ModelInfo.InitialState.Open:
                    stateToApply = m_openState;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(initialStateType), initialStateType, null);
            }
            bool applyColor = false;

            if (!stateToApply.IsVisibleDefaultValue())
            {
                // This should not happen as behaviors that change the visibility only operate on the CurrentState, and the ResetToInitials refer to Build and Open
                // But anyway this could change
                ChangeVisibilityModeWithoutChangingState(stateToApply.IsVisible(), true, false, false);
            }

            if (!m_openState.IsColorDefaultValue())
            {
                applyColor = true;
                TryChangeMaterialColor(stateToApply.Color, !stateToApply.IsTransparencyDefaultValue());
            }
            else if (!m_openState.IsTransparencyDefaultValue())
            {
                applyColor = true;
                TryChangeMaterialTransparencyOnly(stateToApply.Color.a);
            }

            var myTransform = transform;
            myTransform.SetLocalPositionAndRotation(stateToApply.DeltaPosition, stateToApply.DeltaRotation);
            myTransform.localScale = stateToApply.DeltaScale;

            // Both flags are bools, so the non-short-circuit & gives the same result as &&. When
            // both are set, the state is applied with saveChanges false.
            if (forceUpdateColor & applyColor)
            {
                ChangeCurrentState(stateToApply, false);
                return;
            }

            ChangeCurrentStateWithoutApplying(stateToApply);
        }

        /// <summary>
        /// Restores the previous state's color, or only its transparency, without recording a new
        /// state.
        /// </summary>
        public override void RevertColorChange()
        {
            if (!m_previousState.IsColorDefaultValue())
            {
                TryChangeMaterialColor(m_previousState.Color, !m_previousState.IsTransparencyDefaultValue());
            }
            else if (!m_previousState.IsTransparencyDefaultValue())
            {
                TryChangeMaterialTransparencyOnly(m_previousState.Color.a);
            }
        }

        /// <summary>
        /// When manipulating with gizmo we want to update the state but cannot count on the item to update it's transforms because
        /// it has a delay of 3 frame meaning numerous update of the manipulating object will not be updated in the item
        /// </summary>
        /// <param name="saveChanges"></param>
        public void CreateCurrentTransformStateAndChangeIt(bool saveChanges)
        {
            // Starts from the current state, overwrites only the global and local transforms read
            // now, and records the result. The local transform is taken relative to the original
            // parent when there is one.
            VsImportItem.VsItemState newCurrentState = m_currentState;
            Transform myTransform = transform;
            newCurrentState.SetGlobalTransform(myTransform);
            newCurrentState.SetLocalTransform(myTransform, GetOriginalParent()?.transform);
            ChangeCurrentState(newCurrentState, saveChanges);
        }

        /// <summary>
        /// Reest colors but do not register new state
        /// </summary>
        public override void RevertColorChangeWithoutApplying()
        {
            // Applies the previous color the same way RevertColorChange does, then records the
            // previous state as current without applying it again.
            if (!m_previousState.IsColorDefaultValue())
            {
                TryChangeMaterialColor(m_previousState.Color, !m_previousState.IsTransparencyDefaultValue());
            }
            else if (!m_previousState.IsTransparencyDefaultValue())
            {
                TryChangeMaterialTransparencyOnly(m_previousState.Color.a);
            }

            ChangeCurrentStateWithoutApplying(m_previousState);
        }


        public override void RevertVisibility(bool hierarchyChangeNow, bool propagate,
            bool isInChargeOfVisibilityChange)
        {
            // Acts only when the previous and current visibility bytes differ. The current state
            // itself is left unchanged.
            if (m_previousState.Visibility != m_currentState.Visibility)
            {
                ChangeVisibilityModeWithoutChangingState(m_previousState.IsVisible(), true, hierarchyChangeNow,
                    propagate);
            }
        }

        public override void RevertVisibilityWithoutApplying(bool hierarchyChangeNow, bool propagate,
            bool isInChargeOfVisibilityChange)
        {
            // Unlike RevertVisibility, this call always pushes the previous visibility, then
            // records the previous state as current.
            ChangeVisibilityModeWithoutChangingState(m_previousState.IsVisible(), true, hierarchyChangeNow,
                propagate);
            ChangeCurrentStateWithoutApplying(m_previousState);
        }

        #endregion

        #region Changing and revert changes

        public override void TryChangeMaterialColorAndSaveState(Color newColor, bool applyAlpha = true,
            bool saveChanges = true)
        {
            TryChangeMaterialColor(newColor, applyAlpha);
            // default(Color) is treated as "no color". Only RGB is copied into the state, because
            // alpha is stored through the opaque and transparent paths.
            if (newColor != default)
            {
                var newState = GetCurrentStateWithTransformUpdate();
                newState.Color.r = newColor.r;
                newState.Color.g = newColor.g;
                newState.Color.b = newColor.b;
                ChangeCurrentState(newState, saveChanges);
            }
        }

        /// <summary>
        /// Hover from the search wheel. Hovered does nothing while the hover lock is held, so a
        /// locked highlight is not removed by a Released call.
        /// </summary>
        public void Hovered()
        {
            if (m_hoveredLocked)
            {
                return;
            }

            TryDisplayHighlight(TypeAffichageHighlight.SearchWheel);
        }

        public void Released()
        {
            if (m_hoveredLocked)
            {
                return;
            }

            TryUnDisplayHighlight(TypeAffichageHighlight.SearchWheel);
        }

        /// <summary>
        /// The highlight is shown before the flag is set, because DisplayHighlightSearchWheel
        /// returns early once m_hoveredLocked is true.
        /// </summary>
        public void LockingHovered()
        {
            if (m_hoveredLocked)
            {
                return;
            }

            TryDisplayHighlight(TypeAffichageHighlight.SearchWheel);
            m_hoveredLocked = true;
        }

        /// <summary>
        /// Same as TryChangeMaterialColorAndSaveState, but the state is recorded without being
        /// applied, for changes that came by propagation.
        /// </summary>
        public override void TryChangeMaterialColorFromPropagationAndUpdateState(Color newColor, bool applyAlpha = true)
        {
            TryChangeMaterialColor(newColor, applyAlpha);
            if (newColor != default)
            {
                var newState = GetCurrentStateWithTransformUpdate();
                newState.Color.r = newColor.r;
                newState.Color.g = newColor.g;
                newState.Color.b = newColor.b;
                ChangeCurrentStateWithoutApplying(newState);
            }
        }

        /// <summary>
        /// The lock is cleared first, because UndisplayHighlightSearchWheel returns early while it
        /// is held.
        /// </summary>
        public void UnlockingHovered()
        {
            m_hoveredLocked = false;
            TryUnDisplayHighlight(TypeAffichageHighlight.SearchWheel);
        }

        /// <summary>
        /// Picks the transparent or opaque material from alpha only when applyAlpha is set, then
        /// writes the color through the property block.
        /// </summary>
        public override void TryChangeMaterialColor(Color newColor, bool applyAlpha = true)
        {
            if (m_hoveredLocked)
            {
                return;
            }

            if (!(bool)m_renderer)
            {
                Debug.LogError("[Model3DInfo] TryChangeMaterialColor : No renderer found on the gameObject");
                return;
            }
           
            // The threshold here is 0.9999. For example, alpha 0.5 selects the transparent
            // material and alpha 1 selects the opaque one. TryChangeMaterialTransparencyOnly and
            // IsTransparent use 0.99 instead.
            if (applyAlpha)
            {
                if (newColor.a < 0.9999f)
                {
                    TryChangeMaterialToTransparent();
                }
                else
                {
                    TryChangeMaterialToOpaque();
                }
            }

            ChangeMaterialColorByUPB(newColor);

           
        }

        /// <summary>
        /// Hides or restores the property block around highlight swaps, so a highlight material
        /// renders without the model's color override.
        /// </summary>
        public void SetPropertyBlockActive(bool isActive)
        {
            if (isActive)
            {
                // Re-applies the stored block with its alpha taken from the current slot-0
                // material, so the restored color matches whichever opaque or transparent material
                // is in place now.
                if (m_currentMaterialPropertyBlock != null)
                {
                    Color alphaCorrected = m_currentMaterialPropertyBlock.GetColor(m_colorPropertyId);
                    alphaCorrected.a = m_renderer.sharedMaterial.color.a;
                    m_currentMaterialPropertyBlock.SetColor(m_colorPropertyId, alphaCorrected);

                    m_renderer.SetPropertyBlock(m_currentMaterialPropertyBlock);
                }
            }
            else
            {
                // Saves the renderer's block before clearing it. If the renderer has no block, the
                // previously stored block is kept.
                if (m_renderer.HasPropertyBlock())
                {
                    m_currentMaterialPropertyBlock = new MaterialPropertyBlock();
                    m_renderer.GetPropertyBlock(m_currentMaterialPropertyBlock);
                    
                    //We clear the propertyBlock and we need to apply it before changing the material
                    var materialPropertyBlockClear = new MaterialPropertyBlock();
                    materialPropertyBlockClear.Clear();
                    m_renderer.SetPropertyBlock(materialPropertyBlockClear);
                }
            }
        }

        public void InitializeMaterialPropertyBlock(MaterialPropertyBlock  materialPropertyBlock)
        {
            m_currentMaterialPropertyBlock = materialPropertyBlock;
        }

        /// <summary>
        /// Reads the renderer's current block, takes RGB from newColor unless it is default, and
        /// takes alpha from the target material. For example, a block color of (1,0,0,1), no new
        /// color and a target alpha of 0.3 give (1,0,0,0.3).
        /// </summary>
        protected void UpdatePropertyBlock(Material targetedMaterial, Color newColor = default)
        {
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            m_renderer.GetPropertyBlock(materialPropertyBlock);
            
            
            Color color = materialPropertyBlock.GetColor(m_colorPropertyId);
            if(newColor != default)
            {
                color.r = newColor.r;
                color.g = newColor.g;
                color.b = newColor.b;
            }
            color.a = targetedMaterial.color.a;

            materialPropertyBlock.SetColor(m_colorPropertyId, color);
            m_renderer.SetPropertyBlock(materialPropertyBlock);

            m_currentMaterialPropertyBlock = materialPropertyBlock;
        }


        /// <summary>
        /// Highlights are not shown while the mesh is locked for collision, but
        /// TryUnDisplayHighlight still removes them.
        /// </summary>
        public override void TryDisplayHighlight(TypeAffichageHighlight typeAffichageHighlight)
        {
            if (m_isMeshLockedForCollision)
            {
                return;
            }

            switch (typeAffichageHighlight)
            {
                case TypeAffichageHighlight.Hovering:
                    DisplayHighlightHovering();
                    break;
                case TypeAffichageHighlight.Selection:
                    DisplayHighlightSelection();
                    break;
                case TypeAffichageHighlight.SearchWheel:
                    DisplayHighlightSearchWheel();
                    break;
                case TypeAffichageHighlight.Formation:
                {
                    DisplayHighlightFormation();
                    break;
                }
                default:
                    Debug.LogError("[Model3DInfo] TryDisplayHighlight : TypeAffichageHighlight not implemented");
                    break;
            }
        }

        /// <summary>
        /// Set to Time.realtimeSinceStartup each time the queued visibility action enables the mesh
        /// collider.
        /// </summary>
        private float m_lastTimeRenderedVisibleWasCalled;

        public float LastTimeRenderedVisibleWasCalled
        {
            get => m_lastTimeRenderedVisibleWasCalled;
            private set => m_lastTimeRenderedVisibleWasCalled = value;
        }
        
        /// <summary>
        /// Shows a selection highlight that the coroutine removes after five seconds. Unity cannot
        /// start a coroutine on an inactive object, hence the early return.
        /// </summary>
        public void TemporaryHighlight()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            TryDisplayHighlight(TypeAffichageHighlight.Selection);
            StartCoroutine(DelayedUnHighlight());
        }


        public void FormationHighlight()
        {
            TryDisplayHighlight(TypeAffichageHighlight.Formation);
        }

        public void FormationUnHighlight()
        {
            TryUnDisplayHighlight(TypeAffichageHighlight.Formation);
        }


        /// <summary>
        /// Passes the slot-0 shared material so that the property block's alpha follows the
        /// material currently in use.
        /// </summary>
        protected void ChangeMaterialColorByUPB(Color newColor)
        {
            Material currentMaterial = m_renderer.sharedMaterial;

            UpdatePropertyBlock(currentMaterial, newColor);
        }

        /// <summary>
        /// Counts hover sources. Only the first hover stores the original material, appends the
        /// hover highlight and puts the hovered material in slot 0.
        /// </summary>
        protected void DisplayHighlightHovering()
        {
            if (m_hoveredLocked)
            {
                return;
            }


            Renderer renderObjectHovered = m_renderer;
            if (!(bool)renderObjectHovered)
            {
                Debug.LogError(
                    "[Model3DInfo] DisplayHighlightHovering : No renderer found on the gameObject attached to the hovered collider");
                return;
            }

            if (m_hoveredModelsHighlightMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] DisplayHighlightHovering : GlobalManager.Instance.GetResources().m_hoveredModelsHighlightMaterial is NULL");
                return;
            }

            if (m_selectedModelsHighlightMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] DisplayHighlightHovering : GlobalManager.Instance.GetResources().m_selectedModelsHighlightMaterial is NULL");
                return;
            }



            // Items tagged BehaviorHoveredOnly are rendered only while hovered;
            // UndisplayHighlightHovering disables the renderer again.
            RvDEItem myItem = ItemAsRvDeItem;
            if (myItem != null && myItem.GetTags().Contains(ProjectReader.ProjectFileTags.BehaviorHoveredOnly))
            {
                renderObjectHovered.enabled = true;
            }

            if (m_numberOfHoveringLaser == 0)
            {
                if (m_originalModelMaterial == null)
                {
                    m_originalModelMaterial = m_renderer.sharedMaterial;
                }

                List<Material> sharedMaterialList = new List<Material>();


                // Materials are matched by name containment rather than by reference, so a copy
                // made with new Material still counts. When a selection highlight is present, the
                // hover highlight is not appended.
                var foundItemIsAlreadySelected = false;
                foreach (Material material in renderObjectHovered.sharedMaterials)
                {
                    if (material.name.Contains(m_selectedModelsHighlightMaterial.name))
                    {
                        foundItemIsAlreadySelected = true;
                    }
                    sharedMaterialList.Add(material);

                }

                if (!foundItemIsAlreadySelected)
                {
                    sharedMaterialList.Add(m_hoveredModelsHighlightMaterial);
                }
                SetPropertyBlockActive(false);

                // Slot 0 is replaced after the list is built, so a model that starts with one
                // material ends up with two: the hovered material and the highlight. The original
                // stays in m_originalModelMaterial.
                sharedMaterialList[0] = m_hoveredModelsMaterial;

                Material[] newMaterials = new Material[sharedMaterialList.Count];
                for (int i = 0; i < sharedMaterialList.Count; i++)
                {
                    newMaterials[i] = sharedMaterialList[i];
                }


                renderObjectHovered.sharedMaterials = newMaterials;
            }

            // Incremented even when the materials were already swapped. For example, two lasers on
            // the same model give a count of 2 with a single swap.
            ++m_numberOfHoveringLaser;
        }

        /// <summary>
        /// The counter is incremented before the duplicate check, so a second selection raises the
        /// count to 2 without appending again, and the material is removed only after two undisplay
        /// calls.
        /// </summary>
        protected void DisplayHighlightSelection()
        {
            if (m_hoveredLocked)
            {
                return;
            }

            if (!(bool)m_renderer)
            {
                Debug.LogError(
                    "[Model3DInfo] DisplayHighlightSelection : No renderer found on the gameObject attached to the hovered collider");
                return;
            }

            if (m_selectedModelsHighlightMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] DisplayHighlightSelection : GlobalManager.Instance.GetResources().m_selectedModelsHighlightMaterial is NULL");
                return;
            }

            m_countRedHighlight++;


            List<Material> sharedMaterialList = new List<Material>();

            foreach (Material material in m_renderer.sharedMaterials)
            {
                if (material.name.Contains(m_selectedModelsHighlightMaterial.name))
                {
                    return;
                }

                sharedMaterialList.Add(material);
            }

            // Appends a fresh copy of the selection material, so each renderer has its own
            // instance.
            sharedMaterialList.Add(new Material(m_selectedModelsHighlightMaterial));

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            m_renderer.sharedMaterials = newMaterials;
        }

        /// <summary>
        /// Appends a copy of the formation material unless one with a matching name is already
        /// there. It has no counter, so repeated calls add nothing.
        /// </summary>
        protected void DisplayHighlightFormation()
        {
            if (m_hoveredLocked)
            {
                return;
            }

            if (!(bool)m_renderer)
            {
                Debug.LogError(
                    "[Model3DInfo] DisplayHighlightSelection : No renderer found on the gameObject attached to the hovered collider");
                return;
            }

            // Fetches the material again when Start could not load it.
            if (m_formationModelsHighlightMaterial == null)
            {
                m_formationModelsHighlightMaterial = GlobalManager.Instance.GetResources().FormationHighlightMaterial;
            }

            List<Material> sharedMaterialList = new List<Material>();

            foreach (Material material in m_renderer.sharedMaterials)
            {
                if (material.name.Contains(m_formationModelsHighlightMaterial.name))
                {
                    return;
                }

                sharedMaterialList.Add(material);
            }

            sharedMaterialList.Add(new Material(m_formationModelsHighlightMaterial));

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            m_renderer.sharedMaterials = newMaterials;
        }

        /// <summary>
        /// Swaps slot 0 for the search-wheel material and keeps the first original seen. It reads
        /// index 0, so the renderer must have at least one material.
        /// </summary>
        protected void DisplayHighlightSearchWheel()
        {
            if (m_hoveredLocked)
            {
                return;
            }

            Renderer rendererHighlighted = m_renderer;
            if (!(bool)rendererHighlighted)
            {
                Debug.LogError(
                    "[Model3DInfo] DisplayHighlightSearchWheel : No renderer found on the gameObject attached to the hovered collider");
                return;
            }


            List<Material> sharedMaterialList = new List<Material>();

            foreach (Material material in rendererHighlighted.sharedMaterials)
            {
                sharedMaterialList.Add(material);
            }

            // An original saved earlier by another swap is kept, so the final restore returns the
            // model's own material rather than an intermediate highlight.
            if (m_originalModelMaterial == null)
            {
                m_originalModelMaterial = sharedMaterialList[0];
            }

            SetPropertyBlockActive(false);

            sharedMaterialList[0] = m_hoveredSearchWheelModelsMaterial;

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            rendererHighlighted.sharedMaterials = newMaterials;
        }

        /// <summary>
        /// Same slot-0 swap as the search-wheel highlight, using the gizmo material.
        /// UndisplayHighlightGizmo restores the saved original.
        /// </summary>
        public void DisplayHighlightGizmo()
        {
            if (m_hoveredLocked)
            {
                return;
            }


            Renderer rendererHighlighted = m_renderer;
            if (!(bool)rendererHighlighted)
            {
                Debug.LogError(
                    "[Model3DInfo] DisplayHighlightGizmo : No renderer found on the gameObject attached to the hovered collider");
                return;
            }


            List<Material> sharedMaterialList = new List<Material>();

            foreach (Material material in rendererHighlighted.sharedMaterials)
            {
                sharedMaterialList.Add(material);
            }

            if (m_originalModelMaterial == null)
            {
                m_originalModelMaterial = sharedMaterialList[0];
            }

            SetPropertyBlockActive(false);

            sharedMaterialList[0] = m_hoveredGizmoMaterial;

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            rendererHighlighted.sharedMaterials = newMaterials;
        }

        /// <summary>
        /// Dispatches the removal for each highlight kind. Unlike TryDisplayHighlight, it is not
        /// blocked by the collision lock.
        /// </summary>
        public override void TryUnDisplayHighlight(TypeAffichageHighlight typeAffichageHighlight)
        {
            switch (typeAffichageHighlight)
            {
                case TypeAffichageHighlight.Hovering:
                    UndisplayHighlightHovering();
                    break;
                case TypeAffichageHighlight.Selection:
                    UndisplayHighlightSelection();
                    break;
                case TypeAffichageHighlight.SearchWheel:
                    UndisplayHighlightSearchWheel();
                    break;
                case TypeAffichageHighlight.Formation:
                    UndisplayHighlightFormation();
                    break;
                default:
                    Debug.LogError("[Model3DInfo] TryUnDisplayHighlight : TypeAffichageHighlight not implemented");
                    break;
            }
        }

        /// <summary>
        /// Disables hover-only renderers, restores the materials only when the last hover leaves,
        /// and re-applies the property block on every call before decrementing the counter.
        /// </summary>
        protected void UndisplayHighlightHovering()
        {
            if (m_hoveredModelsHighlightMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] UndisplayHighlightHovering : GlobalManager.Instance.GetResources().m_hoveredModelsHighlightMaterial is NULL");
                return;
            }


            Renderer renderObjectHovered = m_renderer;
            if (!(bool)renderObjectHovered)
            {
                Debug.LogError(
                    "[Model3DInfo] UndisplayHighlightHovering : No renderer found on the gameObject attached to the hovered collider");
                return;
            }

            if (Item != null && ItemAsRvDeItem.GetTags().Contains(ProjectReader.ProjectFileTags.BehaviorHoveredOnly))
            {
                renderObjectHovered.enabled = false;
            }

            if (renderObjectHovered.sharedMaterials.Length <= 0)
            {
                Debug.LogError("[Model3DInfo] The objects does not contains any material");
                return;
            }

            // For example, with two lasers the first release finds a count of 2, skips the restore
            // and decrements to 1; the second release finds 1, removes the highlight, restores
            // slot 0 and decrements to 0.
            if (m_numberOfHoveringLaser == 1)
            {
                List<Material> sharedMaterialList = new List<Material>();

                foreach (Material material in renderObjectHovered.sharedMaterials)
                {
                    if (!material.name.Contains(m_hoveredModelsHighlightMaterial.name))
                    {
                        sharedMaterialList.Add(material);
                    }
                }

                // Slot 0 still holds the hovered material, so it is replaced by the saved
                // original, and the saved reference is cleared so no later restore reuses it.
                if (m_originalModelMaterial != null)
                {
                    sharedMaterialList[0] = m_originalModelMaterial;
                    m_originalModelMaterial = null;
                }

                Material[] newMaterials = new Material[sharedMaterialList.Count];
                for (int i = 0; i < sharedMaterialList.Count; i++)
                {
                    newMaterials[i] = sharedMaterialList[i];
                }


                renderObjectHovered.sharedMaterials = newMaterials;
            }

            SetPropertyBlockActive(true);

            // A count of 0 means there was no matching hover, so the counter is left at 0 instead
            // of going negative.
            if (m_numberOfHoveringLaser == 0)
            {
                Debug.LogError(
                    "[Model3DInfo] The number of hovering laser for this model3DInfo shouldn't be negative");
                return;
            }

            --m_numberOfHoveringLaser;
        }

        protected void UndisplayHighlightSelection()
        {
            if (!(bool)m_renderer)
            {
                Debug.LogError(
                    "[Model3DInfo] UndisplayHighlightSelection : No renderer found on the gameObject attached to the hovered collider");
                return;
            }

            if (m_selectedModelsHighlightMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] UndisplayHighlightSelection : GlobalManager.Instance.GetResources().m_selectedModelsHighlightMaterial is NULL");
                return;
            }

            // Removal happens only when the count drops to zero or below; the reset below brings a
            // negative count back to 0.
            m_countRedHighlight--;
            if (m_countRedHighlight > 0)
            {
                return;
            }

            m_countRedHighlight = 0;

            List<Material> sharedMaterialList = new List<Material>();

            // Removes every material whose name contains the selection material's name, including
            // copies that were appended more than once.
            foreach (Material material in m_renderer.sharedMaterials)
            {
                if (!material.name.Contains(m_selectedModelsHighlightMaterial.name))
                {
                    sharedMaterialList.Add(material);
                }
            }

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            m_renderer.sharedMaterials = newMaterials;
            SetPropertyBlockActive(true);
        }

        /// <summary>
        /// Removes every formation-named material and re-applies the property block. There is no
        /// counter, so one call clears it.
        /// </summary>
        protected void UndisplayHighlightFormation()
        {
            if (!(bool)m_renderer)
            {
                Debug.LogError(
                    "[Model3DInfo] UndisplayHighlightFormation : No renderer found on the gameObject attached to the hovered collider");
                return;
            }

            if (m_formationModelsHighlightMaterial == null)
            {
                Debug.LogError(
                    "[Model3DInfo] UndisplayHighlightFormation : GlobalManager.Instance.GetResources().m_formationModelsHighlightMaterial is NULL");
                return;
            }

            List<Material> sharedMaterialList = new List<Material>();

            foreach (Material material in m_renderer.sharedMaterials)
            {
                if (!material.name.Contains(m_formationModelsHighlightMaterial.name))
                {
                    sharedMaterialList.Add(material);
                }
            }

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            m_renderer.sharedMaterials = newMaterials;
            SetPropertyBlockActive(true);
        }

        /// <summary>
        /// Puts the saved original back into slot 0 and re-applies the property block. It is
        /// skipped while the hover lock is held, so a locked highlight stays.
        /// </summary>
        protected void UndisplayHighlightSearchWheel()
        {
            if (m_hoveredLocked)
            {
                return;
            }

            Renderer rendererHighlighted = m_renderer;
            if (!(bool)rendererHighlighted)
            {
                Debug.LogError(
                    "[Model3DInfo] UndisplayHighlightSearchWheel : No renderer found on the gameObject attached to the hovered collider");
                return;
            }

            if (rendererHighlighted.sharedMaterials.Length <= 0)
            {
                Debug.LogError("[Model3DInfo] UndisplayHighlightSearchWheel : The objects does not contains any material");
                return;
            }

            List<Material> sharedMaterialList = new List<Material>();

            foreach (Material material in rendererHighlighted.sharedMaterials)
            {
                sharedMaterialList.Add(material);
            }

            // Without a saved original, slot 0 is left as it is and only the property block is
            // restored.
            if (m_originalModelMaterial != null)
            {
                sharedMaterialList[0] = m_originalModelMaterial;
                m_originalModelMaterial = null;
            }

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            rendererHighlighted.sharedMaterials = newMaterials;
            SetPropertyBlockActive(true);
        }

        /// <summary>
        /// Reverses DisplayHighlightGizmo the same way the search-wheel removal does.
        /// </summary>
        public void UndisplayHighlightGizmo()
        {
            if (m_hoveredLocked)
            {
                return;
            }


            Renderer rendererHighlighted = m_renderer;
            if (!(bool)rendererHighlighted)
            {
                Debug.LogError(
                    "[Model3DInfo] UndisplayHighlightGizmo : No renderer found on the gameObject attached to the hovered collider");
                return;
            }

            if (rendererHighlighted.sharedMaterials.Length <= 0)
            {
                Debug.LogError("[Model3DInfo] UndisplayHighlightGizmo : The objects does not contains any material");
                return;
            }

            List<Material> sharedMaterialList = new List<Material>();

            foreach (Material material in rendererHighlighted.sharedMaterials)
            {
                sharedMaterialList.Add(material);
            }

            if (m_originalModelMaterial != null)
            {
                sharedMaterialList[0] = m_originalModelMaterial;
                m_originalModelMaterial = null;
            }

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            rendererHighlighted.sharedMaterials = newMaterials;
            SetPropertyBlockActive(true);
        }

        /// <summary>
        /// Threshold 0.99. For example, alpha 0.5 selects the transparent material and 0.995
        /// selects the opaque one.
        /// </summary>
        public override void TryChangeMaterialTransparencyOnly(float alpha)
        {
            if (alpha < 0.99f)
            {
                TryChangeMaterialToTransparent();
            }
            else
            {
                TryChangeMaterialToOpaque();
            }
        }

        /// <summary>
        /// A default return means the swap was skipped because of the hover lock or a missing
        /// renderer, so no state is recorded.
        /// </summary>
        public override void TryChangeMaterialToTransparentAndSaveState(bool saveChanges)
        {
            var itemRealTransparentColor = TryChangeMaterialToTransparent();
            if (itemRealTransparentColor == default)
            {
                return;
            }

            var newState = GetCurrentStateWithTransformUpdate(); // Note: here we copy current state, that does not have any changes applied to it, only a the transform is updated)
            newState.Color.a = itemRealTransparentColor.a; // So we could have just modified the alpha here
            ChangeCurrentState(newState, saveChanges);
        }


        /// <summary>
        /// Same as the saving variant, but the new alpha is recorded without being applied, for
        /// changes that came by propagation.
        /// </summary>
        public override void TryChangeMaterialToTransparentFromPropagationAndUpdateState()
        {
            var itemRealTransparentColor = TryChangeMaterialToTransparent();
            if (itemRealTransparentColor == default)
            {
                return;
            }
            var newState = GetCurrentStateWithTransformUpdate();
            newState.Color.a = itemRealTransparentColor.a;
            ChangeCurrentStateWithoutApplying(newState);
        }

        /// <summary>
        /// Replaces only slot 0, so appended highlight materials stay in place. Returns that
        /// material's color, or default when skipped.
        /// </summary>
        public Color TryChangeMaterialToOpaque()
        {
            if (m_hoveredLocked)
            {
                return default;
            }

            if (!(bool)m_renderer)
            {
                Debug.LogError("[Model3DInfo] TryChangeMaterialToOpaque : No renderer found on the gameObject");
                return default;
            }


            List<Material> newSharedMaterialList = new List<Material>();

            foreach (Material material in m_renderer.sharedMaterials)
            {
                newSharedMaterialList.Add(material);
            }

            newSharedMaterialList[0] = GetOpaqueMaterialBasedOnItemVisibility();

            Material[] newMaterials = new Material[newSharedMaterialList.Count];
            for (int i = 0; i < newSharedMaterialList.Count; i++)
            {
                newMaterials[i] = newSharedMaterialList[i];
            }


            m_renderer.sharedMaterials = newMaterials;
            return newSharedMaterialList[0].color;
        }

        /// <summary>
        /// The material's alpha is forced to OPAQUE_ALPHA. With an item, the property block's alpha
        /// is also aligned to it.
        /// </summary>
        protected Material GetOpaqueMaterialBasedOnItemVisibility()
        {
            // Without an item, Renderer.material gives this renderer its own material instance, so
            // changing its alpha does not touch other renderers.
            if (m_item == null)
            {
                var opaqueMaterial = Renderer.material;
                var opaqueColor = opaqueMaterial.color;
                opaqueColor.a = OPAQUE_ALPHA;
                opaqueMaterial.color = opaqueColor;
                return opaqueMaterial;
            }

            // The item picks its material from the representation's visibility and whether the
            // import item is segmented.
            var itemMaterial = ItemAsRvDeItem.GetOpaqueMaterialBasedOnItemVisibility(Representation.IsVisible, ImportItem.IsSegmented);
            var realOpaqueColor = itemMaterial.color;
            realOpaqueColor.a = OPAQUE_ALPHA;
            itemMaterial.color = realOpaqueColor;
            UpdatePropertyBlock(itemMaterial);
            return itemMaterial;
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so the five seconds stretch or shrink with
        /// Time.timeScale.
        /// </summary>
        protected IEnumerator DelayedUnHighlight()
        {
            yield return new WaitForSeconds(5.0f);
            TryUnDisplayHighlight(TypeAffichageHighlight.Selection);
        }

        /// <summary>
        /// Mirror of GetOpaqueMaterialBasedOnItemVisibility that uses TRANSPARENT_ALPHA.
        /// </summary>
        protected Material GetTransparentMaterialBasedOnItemVisibility()
        {
            if (m_item == null)
            {
                var transparentMaterial = Renderer.material;
                var materialColor = transparentMaterial.color;
                materialColor.a = TRANSPARENT_ALPHA;
                transparentMaterial.color = materialColor;
                return transparentMaterial;
            }

            var itemMaterial = ItemAsRvDeItem.GetTransparentMaterialBasedOnItemVisibility(Representation.IsVisible, ImportItem.IsSegmented);
            var transparentColor = itemMaterial.color;
            transparentColor.a = TRANSPARENT_ALPHA;
            itemMaterial.color = transparentColor;
            UpdatePropertyBlock(itemMaterial);
            return itemMaterial;
        }

        /// <summary>
        /// Replaces only slot 0 with the transparent material and returns its color. The caller
        /// uses a default return to mean nothing changed.
        /// </summary>
        public Color TryChangeMaterialToTransparent()
        {
            if (m_hoveredLocked)
            {
                return default;
            }

            if (!(bool)m_renderer)
            {
                Debug.LogError("[Model3DInfo] TryChangeMaterialToTransparent : No renderer found on the gameObject");
                return default;
            }


            List<Material> sharedMaterialList = new List<Material>();

            foreach (Material material in m_renderer.sharedMaterials)
            {
                sharedMaterialList.Add(material);
            }

            sharedMaterialList[0] = GetTransparentMaterialBasedOnItemVisibility();

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            m_renderer.sharedMaterials = newMaterials;

            return sharedMaterialList[0].color;
        }

        /// <summary>
        /// Records only the alpha of the applied opaque material, after the transform has been
        /// refreshed.
        /// </summary>
        public override void TryChangeMaterialToOpaqueAndSaveState(bool saveChanges)
        {
            var itemRealOpaqueColor = TryChangeMaterialToOpaque();
            if (itemRealOpaqueColor == default)
            {
                return;
            }

            var newState = GetCurrentStateWithTransformUpdate(); // Note: here we copy current state, that does not have any changes applied to it, only a the transform is updated)
            newState.Color.a = itemRealOpaqueColor.a; // So we could have just modified the alpha here
            ChangeCurrentState(newState, saveChanges);
        }

        /// <summary>
        /// Same as the saving variant, but the result is recorded without being applied, for
        /// propagated changes.
        /// </summary>
        public override void TryChangeMaterialToOpaqueFromPropagationAndUpdateState()
        {
            var itemRealOpaqueColor = TryChangeMaterialToOpaque();
            if (itemRealOpaqueColor == default)
            {
                return;
            }

            var newState = GetCurrentStateWithTransformUpdate();
            newState.Color.a = itemRealOpaqueColor.a;
            ChangeCurrentStateWithoutApplying(newState);
        }

        /// <summary>
        /// Restores the saved slot-0 material and clears it. It also resets the hover counter to 0,
        /// so later hovers start a fresh count.
        /// </summary>
        public override void TryChangeMaterialToOriginal()
        {
            if (m_hoveredLocked)
            {
                return;
            }

            if (!(bool)m_renderer)
            {
                Debug.LogError("[Model3DInfo] TryChangeMaterialToOriginal : No renderer found on the gameObject");
                return;
            }

            if (m_originalModelMaterial == null)
            {
                return;
            }

            List<Material> sharedMaterialList = new List<Material>();

            foreach (Material material in m_renderer.sharedMaterials)
            {
                sharedMaterialList.Add(material);
            }

            sharedMaterialList[0] = m_originalModelMaterial;
            m_originalModelMaterial = null;

            Material[] newMaterials = new Material[sharedMaterialList.Count];
            for (int i = 0; i < sharedMaterialList.Count; i++)
            {
                newMaterials[i] = sharedMaterialList[i];
            }


            m_renderer.sharedMaterials = newMaterials;

            m_numberOfHoveringLaser = 0;
        }
        /// <summary>
        /// Reads the recorded current state rather than the renderer, with the same 0.99 threshold
        /// used by TryChangeMaterialTransparencyOnly.
        /// </summary>
        public override bool IsTransparent()
        {
            return GetCurrentState().Color.a < 0.99f;
        }

        /// <summary>
        /// Replaces every slot with the segmented material and saves it as the original, so later
        /// unhighlights restore it instead of the previous material.
        /// </summary>
        public void ChangeMaterialToSegmentedMaterial(Material newSegmentedMaterial)
        {
            m_originalModelMaterial = newSegmentedMaterial;
            m_renderer.sharedMaterials = new[] { newSegmentedMaterial };
        }

        /// <summary>
        /// Keeps an original saved earlier, clears the property block and shows only the collision
        /// material, tinted with the current color at half alpha.
        /// </summary>
        public void ChangeMaterialToCollisionMaterial()
        {
            if (m_originalModelMaterial == null)
            {
                m_originalModelMaterial = m_renderer.sharedMaterials[0];
            }

            SetPropertyBlockActive(false);

            Material collisionMaterial = GlobalManager.Instance.GetResources().HoverCollisionMaterial;
            Color color = GetCurrentColor();
            color.a = 0.5f;
            collisionMaterial.color = color;
            m_renderer.sharedMaterials = new[] { collisionMaterial };
        }

        /// <summary>
        /// Applies visibility through the import item, then, if requested, records a state whose
        /// visibility byte is 1 or 0, forwarding saveChanges.
        /// </summary>
        public override void ChangeVisibilityMode(bool setVisible, bool changeDisplayContext,
            bool hierarchyChangeNow, bool saveChanges = true, bool propagate = true, bool changeCurrentState = true)
        {

                ChangeVisibilityModeWithoutChangingState(setVisible, changeDisplayContext, hierarchyChangeNow,
                propagate);
            if (changeCurrentState)
            {
            var newState = GetCurrentStateWithTransformUpdate();
            newState.Visibility = (byte)(setVisible ? 1 : 0);
            ChangeCurrentState(newState, saveChanges);
                
            }
        }

        /// <summary>
        /// Same as ChangeVisibilityMode, but the state is recorded without being applied, for
        /// propagated changes.
        /// </summary>
        public override void ChangeVisibilityModeFromPropagation(bool setVisible, bool changeDisplayContext,
            bool hierarchyChangeNow, bool propagate = true, bool changeCurrentState = true)
        {
            ChangeVisibilityModeWithoutChangingState(setVisible, changeDisplayContext, hierarchyChangeNow,
                propagate);
            if (changeCurrentState)
            {
                var newState = GetCurrentStateWithTransformUpdate();
                newState.Visibility = (byte)(setVisible ? 1 : 0);
                ChangeCurrentStateWithoutApplying(newState);
            }
        }


        /// <summary>
        /// Does nothing unless changeDisplayContext is set; the visibility change itself is done by
        /// the import item.
        /// </summary>
        public override void ChangeVisibilityModeWithoutChangingState(bool setVisible, bool changeDisplayContext,
            bool hierarchyChangeNow, bool propagate = true)
        {
            if (changeDisplayContext)
            {
                ImportItem.SetItemVisible(Item, setVisible, hierarchyChangeNow);
            }
        }


        /// <summary>
        /// Applies the collision override, then, if requested, records a state whose collision byte
        /// is 1 or 0.
        /// </summary>
        public override void ChangeCollisionMode(bool setCollision, bool changeDisplayContext, bool saveChanges = true,
            bool propagate = true, bool changeCurrentState = true)
        {
            ChangeCollisionModeWithoutChangingState(setCollision, changeDisplayContext, propagate);
            if (changeCurrentState)
            {
                var newState = GetCurrentStateWithTransformUpdate();
                newState.Collision = (byte)(setCollision ? 1 : 0);
                ChangeCurrentState(newState, saveChanges);
            }
        }

        public override void ChangeCollisionModeFromPropagation(bool setCollision, bool changeDisplayContext,
            bool propagate = true, bool changeCurrentState = true)
        {
            ChangeCollisionModeWithoutChangingState(setCollision, changeDisplayContext, propagate);
            if (changeCurrentState)
            {
                var newState = GetCurrentStateWithTransformUpdate();
                newState.Collision = (byte)(setCollision ? 1 : 0);
                ChangeCurrentStateWithoutApplying(newState);
            }
        }

        /// <summary>
        /// Writes 1 or 0 into the collidable intensity property of the stored block and re-applies
        /// it, so m_currentMaterialPropertyBlock must already be set.
        /// </summary>
        public override void ChangeCollisionModeWithoutChangingState(bool setCollision, bool changeDisplayContext,
            bool propagate = true)
        {
            m_currentMaterialPropertyBlock.SetFloat(m_overrideCollidablePropertyId, setCollision ? 1 : 0);

            if (changeDisplayContext)
            {
                ImportItem.SetItemCollision(Item, setCollision);
            }
            
            m_renderer.SetPropertyBlock(m_currentMaterialPropertyBlock);

        }


        /// <summary>
        /// Unlike visibility and collision, no new current state is recorded for gravity here.
        /// </summary>
        public override void ChangeGravityMode(bool setGravity, bool changeDisplayContext, bool saveChanges = true,
            bool propagate = true, bool changeCurrentState = true)
        {
            ChangeGravityModeWithoutChangingState(setGravity, changeDisplayContext, propagate);
        }

        public override void ChangeGravityModeFromPropagation(bool setGravity, bool changeDisplayContext, bool propagate = true
            , bool changeCurrentState = true)
        {
            ChangeGravityModeWithoutChangingState(setGravity, changeDisplayContext, propagate);
        }

        /// <summary>
        /// Gravity holds the mesh collider through LockAsMeshColliderForGravity and shows the state
        /// through the gravitable intensity property.
        /// </summary>
        public override void ChangeGravityModeWithoutChangingState(bool setGravity, bool changeDisplayContext,  bool propagate = true)
        {
            if (setGravity)
            {
                LockAsMeshColliderForGravity();
            }
            else
            {
                UnlockAsMeshColliderForGravity();
            }

            m_currentMaterialPropertyBlock.SetFloat(m_overrideGravitablePropertyId, setGravity ? 1 : 0);
            m_renderer.SetPropertyBlock(m_currentMaterialPropertyBlock);
        }

        #endregion


        #region Phytagore Wheel MetaData

        /// <summary>
        /// Falls back to the GameObject name when there is no item, as with the cursor item.
        /// </summary>
        public override string GetName()
        {
            if (Item == null)
            {
                return name;
            }

            return Item.Name;
        }

        /// <summary>
        /// Returns a room label and a floor label, each holding " , "-joined names and skipping
        /// destroyed entries. For example, rooms A and B give "A , B". Without an item, both hold a
        /// fixed placeholder.
        /// </summary>
        public override List<(string, string)> GetStandardInfo()
        {
            List<(string, string)> list = new List<(string, string)>();

            string levelStrings = "";
            string floorStrings = "";

            if (Item == null)
            {
                levelStrings = "Pas d'informations";
                floorStrings = "Pas d'informations";
            }
            else
            {
                List<PremiseBehaviour> levels = ItemAsRvDeItem.RoomList;
                List<FloorBehaviour> floors = ItemAsRvDeItem.FloorList;

                bool first = true;
                foreach (PremiseBehaviour premiseBehaviour in levels)
                {
                    if (premiseBehaviour)
                    {
                        levelStrings += (first ? "" : " , ") + premiseBehaviour.name;
                        first = false;
                    }
                }

                first = true;
                foreach (FloorBehaviour floorBehaviour in floors)
                {
                    if (floorBehaviour && floorBehaviour.ProjectFloor)
                    {
                        floorStrings += (first ? "" : " , ") + floorBehaviour.ProjectFloor.Name;
                        first = false;
                    }
                }

                // When the item lists rooms but no floors, the floor names are taken from each
                // room's best project floor.
                if(floors.IsNullOrEmpty() && !levels.IsNullOrEmpty())
                {
                    
                    Debug.LogError("[TOOLTIP] No floor but room which is odd. Is it an old project format ?");
                    first = true;
                    foreach (PremiseBehaviour premiseBehaviour in levels)
                    {
                        ProjectFloor projectFloor = premiseBehaviour.GetBestProjectFloor();
                        if (projectFloor)
                        {
                            floorStrings += (first ? "" : " , ") + projectFloor.Name;
                            first = false;
                        }
                    }

                }
            }

            list.Add(("Locaux", levelStrings));
            list.Add(("Planchers", floorStrings));
            return list;
        }


        /// <summary>
        /// Copies the item's metadata pairs. Without an item, a single ("Empty", "") pair is
        /// returned.
        /// </summary>
        public override List<(string, string)> GetStandardAttributes()
        {
            List<(string, string)> attributes = new List<(string, string)>();

            if (Item == null)
            {
                attributes.Add(("Empty", ""));
            }
            else
            {
                foreach (var attribute in ItemAsRvDeItem.StandardMetadata())
                {
                    attributes.Add((attribute.Item1, attribute.Item2));
                }
            }

            return attributes;
        }

        public override string GetAdvancedInfo() => "";

        public override List<(string, string)> GetAdvancedAttributes() => new List<(string, string)>();

        /// <summary>
        /// Returns the item's comments, or an empty string when there is no item.
        /// </summary>
        public override string GetComments()
        {
            if (Item == null)
            {
                return "";
            }

            return ItemAsRvDeItem.Comments;
        }

        /// <summary>
        /// Returns the name of the item's parent group, or an empty string when there is no item.
        /// </summary>
        public override string GetGroupName()
        {
            if (Item == null)
            {
                return "";
            }

            return ItemAsRvDeItem.ParentGroup.Name;
        }

        #endregion

        #region Box or Bounds

        /// <summary>
        /// Used in Start only
        /// Create a BoxCollider AND Store reference to the MeshFilter
        /// </summary>
        protected void RefreshNumberOfVertices()
        {
            if (!(bool)m_meshFilter)
            {
                m_meshFilter = GetComponent<MeshFilter>();
            }

            // Vertex count comes from the shared mesh, and volume from the renderer's world-space
            // bounding box. For example, a 2×1×0.5 box gives a volume of 1.
            m_numberOfVertices = m_meshFilter.sharedMesh.vertexCount;
            Vector3 extends = m_renderer.bounds.size;
            m_volume = extends.x * extends.y * extends.z;
        }


        /// <summary>
        /// Used outside the script to create the MeshCollider and store reference to the MeshFilter
        /// </summary>
        public void InitializeRealMesh(Mesh mesh, BoxCollider defaultCollider)
        {
            // Only the first mesh is kept. The mesh is applied on first visibility or in Start,
            // and the given box becomes the default collider.
            if (m_realMesh)
            {
                return;
            }
            m_realMesh = mesh;

            m_isInitialized = false;

            m_defaultCollider = defaultCollider;
        }

        /// <summary>
        /// Chooses the collider from vertex density. It needs a mesh collider, so models that have
        /// only a default collider are left unchanged.
        /// </summary>
        protected void UpdateBoxOrMesh()
        {
            if (!m_meshCollider)
            {
                return;
            }

            RefreshNumberOfVertices();

            // A flat or tiny model, with volume below 0.000002, always uses the default collider.
            if (m_volume == 0 || m_volume < m_minimumVolumeToMesh)
            {
                SwitchCollider(false);
                return;
            }

            // For example, 5000 vertices in a 1×1×1 box give a density of 5000, far below the 1e8
            // limit.
            m_currentNumberOfVerticesByVolumeForMesh = m_numberOfVertices / m_volume;

            var wanShouldBeAMeshCollider = m_currentNumberOfVerticesByVolumeForMesh < m_limitOfVerticesByVolumeForMesh;
            
            // A model that qualifies for a mesh collider and is smaller than 6 cubic units keeps
            // the box for now and is tagged "DynamicMeshType", so the visibility actions swap in
            // the mesh collider only while it is seen. For example, 5000 vertices in a 1×1×1 box
            // land here.
            if (wanShouldBeAMeshCollider && m_volume < m_maxVolumeToDynamicallyChangeColliderType)
            {
                gameObject.tag = "DynamicMeshType";
                SwitchCollider(false);
                return;
            }
            
            // Larger models get a fixed choice and are untagged. For example, 5000 vertices in a
            // 2×2×2 box (volume 8, density 625) keep the mesh collider, while a denser model keeps
            // the box.
            gameObject.tag = "Untagged";
            SwitchCollider(wanShouldBeAMeshCollider);
        }

        /// <summary>
        /// Enables exactly one of the two colliders and points m_mainCollider at it. The gravity
        /// lock freezes the choice, and m_defaultCollider must be set.
        /// </summary>
        public void SwitchCollider(bool switchToMesh)
        {
            if (m_isMeshLockedForGravity)
            {
                return;
            }

            if (!(bool)m_meshCollider)
            {
                return;
            }

            m_meshCollider.enabled = switchToMesh;
            m_defaultCollider.enabled = !switchToMesh;

            m_mainCollider = switchToMesh ? m_meshCollider : m_defaultCollider;
        }

        public void LockAsMeshColliderForGravity()
        {
            if (m_isMeshLockedForGravity)
            {
                return;
            }
            // A mesh collider added here is remembered through m_hadNoMeshCollider, so the unlock
            // destroys it rather than just disabling it.
            if (!(bool)m_meshCollider)
            {
                m_hadNoMeshCollider = true;
                m_meshCollider = gameObject.AddComponent<MeshCollider>();
                m_mainCollider = m_meshCollider;
                if (ImportItem is VsImportItemDuplicated)
                {
                    m_meshCollider.convex = true;
                    m_meshCollider.isTrigger = true;
                }
            }
            // Unity requires convex mesh colliders on non-kinematic rigidbodies, so convex is set
            // even on colliders that already existed.
            m_meshCollider.convex = true;
            // If the collision lock already saved the tag, the current tag is its
            // "DynamicMeshType" value, so saving again would lose the real original tag.
            if (!m_isMeshLockedForCollision)
            {
                m_previousTag = gameObject.tag;
            }
            // Untagging removes the model from the visibility swaps. The flag is set after
            // SwitchCollider, because SwitchCollider returns early while it is set.
            gameObject.tag = "Untagged";
            SwitchCollider(true);
            m_isMeshLockedForGravity = true;
        }

        /// <summary>
        /// State shared by the gravity and collision locks: whether a lock added the mesh collider,
        /// the tag to restore, and which locks are held. Each unlock undoes the collider and tag
        /// only when the other lock is not held.
        /// </summary>
        private bool m_hadNoMeshCollider;
        private string m_previousTag;
        private bool m_isMeshLockedForGravity;
        private bool m_isMeshLockedForCollision;

        public void UnlockAsMeshColliderForGravity()
        {
            if (!m_isMeshLockedForGravity)
            {
                return;
            }

            // The last lock released restores everything: it destroys or disables the mesh
            // collider, restores the tag, enables the default collider, and recomputes the
            // collider choice.
            if (!m_isMeshLockedForCollision)
            {
                if (m_hadNoMeshCollider)
                {
                    Destroy(m_meshCollider);
                    m_mainCollider = null;
                    m_hadNoMeshCollider = false;
                }
                else
                {
                    m_meshCollider.convex = false;
                    m_meshCollider.enabled = false;
                }

                gameObject.tag = m_previousTag;
                m_defaultCollider.enabled = true;
                UpdateBoxOrMesh();
            }
            else
            {
                // The collision lock is still held, so its "DynamicMeshType" tag is put back.
                gameObject.tag = "DynamicMeshType";
            }

            m_isMeshLockedForGravity = false;
        }

        /// <summary>
        /// Ensures a mesh collider exists with a low-friction physics material and, unless gravity
        /// already holds it, marks the model dynamic with the box enabled. It also suppresses new
        /// highlights.
        /// </summary>
        public void LockAsMeshColliderForCollision()
        {
            if (m_isMeshLockedForCollision)
            {
                return;
            }

            if (!m_meshCollider)
            {
                m_hadNoMeshCollider = true;
                m_meshCollider = gameObject.AddComponent<MeshCollider>();
                m_mainCollider = m_meshCollider;
                if (ImportItem is VsImportItemDuplicated)
                {
                    m_meshCollider.convex = true;
                    m_meshCollider.isTrigger = true;
                }
            }

            m_meshCollider.material = GlobalManager.Instance.GetResources().LowFrictionMaterial;
            
            // When gravity already holds the lock, the tag and the enabled collider are left as
            // gravity set them.
            if (!m_isMeshLockedForGravity)
            {
                m_previousTag = gameObject.tag;
                gameObject.tag = "DynamicMeshType";
                SwitchCollider(false);
            }

            m_isMeshLockedForCollision = true;
        }

        public void UnlockAsMeshColliderForCollision()
        {
            if (!m_isMeshLockedForCollision)
            {
                return;
            }

            // When gravity is still held, the collider stays as gravity set it and only the
            // collision flag is cleared.
            if (!m_isMeshLockedForGravity)
            {
                if (m_hadNoMeshCollider)
                {
                    Destroy(m_meshCollider);
                    m_mainCollider = null;
                    m_hadNoMeshCollider = false;
                }
                else
                {
                    m_meshCollider.enabled = false;
                    m_meshCollider.material = null;
                }

                gameObject.tag = m_previousTag;
                m_defaultCollider.enabled = true;
                UpdateBoxOrMesh();
            }

            m_isMeshLockedForCollision = false;
        }

        #endregion

        #region Description

        /// <summary>
        /// Fixed header text for the description panel.
        /// </summary>
        public override string GetHeader()
        {
            return " Informations Modèle 3D";
        }

        /// <summary>
        /// Builds a multi-line text with the item name, then floor and room lists derived from the
        /// room list. A line is added only if something was appended after its prefix.
        /// </summary>
        public override string GetDescription()
        {
            if (Item == null)
            {
                return "";
            }

            StringBuilder description = new StringBuilder();

            description.Append("- Nom: " + Item.Name + "\n");

            List<PremiseBehaviour> levels = ItemAsRvDeItem.RoomList;

            string floorString = "- Planchers : ";
            string levelString = "- Locaux : ";
            // The separator is chosen from the room's position in the list, and the index advances
            // for every entry, whether skipped or not. For example, rooms [destroyed, A] give the
            // room line "- Locaux :  , A".
            int indexLevel = 0;
            if (levels != null)
            {
                foreach (PremiseBehaviour premiseBehaviour in levels)
                {
                    if (premiseBehaviour)
                    {
                        ProjectFloor projectFloor = premiseBehaviour.GetBestProjectFloor();
                        if (projectFloor)
                        {
                            floorString += (indexLevel == 0 ? "" : " , ") + projectFloor.Name;
                        }

                        levelString += (indexLevel == 0 ? "" : " , ") + premiseBehaviour.name;
                    }

                    ++indexLevel;
                }
            }


            if (!floorString.Equals("- Planchers : "))
            {
                description.Append(floorString + "\n");
            }

            if (!levelString.Equals("- Locaux : "))
            {
                description.Append(levelString + "\n");
            }

            return description.ToString();
        }

        #endregion

        #region Mesh Activation

        /// <summary>
        /// Puts the mesh on the MeshFilter and returns whether a mesh collider is usable. The
        /// result is false for a zero volume, fewer than 3 vertices, a volume below the minimum, a
        /// density at or above the limit, or an exception.
        /// </summary>
        public bool InitializeMeshAndMeshCollider(Mesh mesh, int numberOfVertices)
        {

            if (!(bool)m_meshFilter)
            {
                m_meshFilter = GetComponent<MeshFilter>();
            }

            m_meshFilter.sharedMesh = mesh;


            var extends = mesh.bounds.size;
            var numberOfVerticesByMesh = numberOfVertices;
            var status = true;

            // Uses the mesh's local bounds, unlike RefreshNumberOfVertices, which uses the
            // renderer's world bounds. For example, a flat 1×1×0 mesh gives 0 and fails.
            float tempVol = Mathf.Abs(extends.x * extends.y * extends.z);
            if (tempVol == 0)
            {
                status = false;

            }
            else if (numberOfVerticesByMesh < 3)
            {
                status = false;
            }
            else
            {
                try
                {
                    if (tempVol < m_minimumVolumeToMesh)
                    {
                        status = false;
                    }
                    else
                    {
                        // Only a density below the limit reuses or adds the MeshCollider, so a
                        // failed check adds no collider.
                        m_currentNumberOfVerticesByVolumeForMesh = numberOfVerticesByMesh / tempVol;
                        if (m_currentNumberOfVerticesByVolumeForMesh < m_limitOfVerticesByVolumeForMesh)
                        {
                            m_meshCollider = gameObject.GetComponent<MeshCollider>();
                            if (!m_meshCollider)
                            {
                                m_meshCollider = gameObject.AddComponent<MeshCollider>();
                            }
                        }
                        else
                        {
                            status = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugUtil.Log(LogType.Error,
                        "Mesh " + gameObject.name + " is invalid : exception caught : " + e.Message);
                    status = false;
                }
            }

            // Both colliders are reset to the first Collider found on the GameObject, whatever the
            // status. Callers then decide which one stays enabled.
            m_defaultCollider = gameObject.GetComponent<Collider>();
            m_mainCollider = m_defaultCollider;
            return status;
        }

        /// <summary>
        /// Unity calls this when the renderer becomes visible to any camera. Items without an
        /// import item and level-design items are skipped, because Start already set them up.
        /// </summary>
        private void OnBecameVisible()
        {
            var visImportItem = ImportItem;
            if (visImportItem == null || visImportItem.ItemDataType == VsImportItem.VSItemDataType.LevelDesign)
            {
                return;
            }

            // A gravity-locked model keeps the collider the lock chose, so no visibility swap is
            // queued.
            if (m_isInitialized)
            {
                if (m_isMeshLockedForGravity)
                {
                    return;
                }
                GlobalManager.Instance.Manager3D.EnqueueActionOnVisibilitySwitch(EnableMeshColliderOnVisible);
            }
            else
            {
                // m_isInitialized takes the bool returned by the manager's enqueue call; while it
                // stays false, each later visibility event tries to enqueue again.
                m_isInitialized = GlobalManager.Instance.Manager3D.EnqueueActionOnFirstBecameVisible(UpdateRealMeshOnBecomeVisible);
            }
        }

        /// <summary>
        /// Queues the switch back to the default collider when the renderer leaves view, but only
        /// once setup is done, for import items that are not level design and not gravity-locked.
        /// </summary>
        private void OnBecameInvisible()
        {
            if (m_isMeshLockedForGravity)
            {
                return;
            }

            if (m_isInitialized)
            {
                var visImportItem = ImportItem;
                if (visImportItem == null || visImportItem.ItemDataType == VsImportItem.VSItemDataType.LevelDesign)
                {
                    return;
                }
            }
            else
            {
                return;
            }
            GlobalManager.Instance.Manager3D.EnqueueActionOnVisibilitySwitch(DisableMeshColliderOnInvisible);
        }


        private void EnableMeshColliderOnVisible()
        {
            // Only elements tagged "DynamicMeshType" swap colliders with visibility. Elements
            // with a fixed collider choice are left alone.
            if (gameObject.CompareTag("DynamicMeshType"))
            {
                // Records when the mesh collider was last enabled by visibility.
                LastTimeRenderedVisibleWasCalled = Time.realtimeSinceStartup;
                m_meshCollider.enabled = true;
                m_defaultCollider.enabled = false;
            }
        }

        /// <summary>
        /// Re-enables the default collider before the gravity check, so a gravity-locked model
        /// keeps its mesh collider alongside it.
        /// </summary>
        private void DisableMeshColliderOnInvisible()
        {
            if (gameObject.CompareTag("DynamicMeshType"))
            {
                if (m_defaultCollider)
                {
                    m_defaultCollider.enabled = true;
                }

                if (m_isMeshLockedForGravity)
                {
                    return;
                }

                if (m_meshCollider)
                {
                    m_meshCollider.enabled = false;
                }
            }
        }

        #endregion


        // This should be called only on the first time becoming visible. this is access through the Manager
        private void UpdateRealMeshOnBecomeVisible()
        {
            // Runs later through the manager queue, so the Unity null test on this catches a
            // component destroyed in the meantime.
            if (m_realMesh)
            {
                if (this == null)
                {
                    return;
                }
                

                if (!m_meshFilter)
                {
                    m_meshFilter = GetComponent<MeshFilter>();
                }

                if (InitializeMeshAndMeshCollider(m_realMesh, m_realMesh.vertexCount))
                {
                    // The gameObject constructor initialize the mesh and the collider and we disable the default collider
                    m_defaultCollider.enabled = false;
                    m_mainCollider = m_meshCollider;
                }
                else
                {
                    // We could not initialize the mesh so we use the default collider
                    m_defaultCollider.enabled = true;
                }

                // The density and volume rule still runs afterwards and may override the collider
                // enabled just above, for example by tagging a small model dynamic.
                UpdateBoxOrMesh();
            }
        }


        /// <summary>
        /// Returns the renderer's world-space bounds, or an empty default Bounds when there is no
        /// renderer.
        /// </summary>
        public override Bounds GetCurrentBounds()
        {
            if (!(bool)Renderer)
            {
                return default;
            }

            return Renderer.bounds;
        }



        /// <remarks>
        /// This method is slow so if it can it will not call the ColliderUpdate method again
        /// </remarks>
        public override void EnableEdition(bool isEdit)
        {
            if ((bool)Collider)
            {

                // When the import item uses gravity under realistic physics, the collider stays
                // enabled during editing; otherwise it is disabled while editing and enabled
                // afterwards.
                if (ImportItem.UseGravity && GlobalManager.Instance.MovementsManager.PhysicalMode == UserMovement.MoveManager.PhysicalType.Realistic)
                {
                    Collider.enabled = true;
                }
                else
                {
                    Collider.enabled = !isEdit;
                }

            }

            IsBeingEdited = isEdit;
        }



        /// <summary>
        /// Removes the selection highlight when the object is disabled, because the five-second
        /// removal coroutine stops with the object.
        /// </summary>
        private void OnDisable()
        {
            if (m_selectedModelsHighlightMaterial)
            {
                TryUnDisplayHighlight(TypeAffichageHighlight.Selection);
                StopCoroutine(DelayedUnHighlight());
            }
        }
    }
}
