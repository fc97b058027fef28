/*
 * Keeps the editable state of a displayed model as VsItemState values and records the current one
 * on the owning VsImportItem as an operation. The first state it receives becomes the open state.
 * Each later change moves the current state into m_previousState before replacing it, and the
 * revert methods restore from that previous state. Transform updates read this object's world pose
 * and its pose relative to the original parent, then pass through ChangeCurrentState or its
 * non-applying variant. Subclasses supply the material, visibility, collision, gravity and
 * info-panel behaviour, and the LOD updater is refreshed when scale changes.
 */
using System.Collections.Generic;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using Script.Tools.InfobulleNova;
using UnityEngine;
using UnityEngine.Events;
using static Script._3DModelDisplay.VsImportItem.VsImportItem;

namespace Script.Interaction.UI {

    public abstract class ModelInfo : MonoBehaviour, IModelDisplayable {

        public enum InitialState {
            Build,
            Open
        };

        protected VsItemState m_currentState;
        /// <summary>
        /// Stays default until the first ChangeCurrentStateWithoutApplying call fills it; that
        /// default is how the first call is detected.
        /// </summary>
        protected VsItemState m_openState;
        /// <summary>
        /// Holds the state that the most recent change replaced; RevertSavedStates and
        /// RevertPreviousColorAndVisibility restore from it.
        /// </summary>
        protected VsItemState m_previousState;
        protected VsItemState m_buildState;
        /// <summary>
        /// When null, no operation is recorded, GetOriginalParent falls back to m_originalParent,
        /// and CanBeEdited is true.
        /// </summary>
        public VsImportItem ImportItem;
        protected IVSBrowsingElement m_item;
        /// <summary>
        /// Read only by GetOriginalParent, and only when ImportItem is null.
        /// </summary>
        protected Transform m_originalParent;
        [SerializeField] protected bool m_isBeingEdited;

        protected const float TRANSPARENT_ALPHA = 0.5f;
        protected const float OPAQUE_ALPHA = 1.0f;
        /// <summary>
        /// Optional; when unset, CheckForLodUpdate returns at once. It can also be assigned at
        /// runtime through SetLodUpdater.
        /// </summary>
        [SerializeField] LodGroupUpdater m_lodGroupUpdater;

        /// <summary>
        /// Both ids fall back to -1 when Representation tests false, for example when it has not
        /// been assigned.
        /// </summary>
        public long GreaterId => Representation ? Representation.GreaterId : -1;
        public long LowerId => Representation ? Representation.LowerId : -1;

        public UnityAction OnDestroyAction;
        public virtual bool IsBeingEdited { get => m_isBeingEdited; set => m_isBeingEdited = value; }
        public virtual IVSBrowsingElement Item { get => m_item; set => m_item = value; }

        public VSDisplayContext Representation { get; set; }

        /// <summary>
        /// Editing is allowed with no import item, or when the import item's data type is User or
        /// Formation; any other data type blocks it.
        /// </summary>
        protected virtual bool CanBeEdited => ImportItem == null || ImportItem.ItemDataType == VSItemDataType.User || ImportItem.ItemDataType == VSItemDataType.Formation;

        protected virtual void Awake() {
        }

        protected virtual void Start() {
            // Turns off Unity's OnGUI layout pass for this behaviour.
            useGUILayout = false;
        }

        public VsItemState GetBuildState() {
            return m_buildState;
        }

        public VsItemState GetInitialState() {
            return m_openState;
        }

        public VsItemState GetCurrentState() {
            return m_currentState;
        }

        /// <summary>
        /// Refreshes the current state's world transform and its transform relative to the original
        /// parent before returning it, so GetOriginalParent must find a parent here.
        /// </summary>
        public VsItemState GetCurrentStateWithTransformUpdate() {
            m_currentState.SetGlobalTransform(transform);
            m_currentState.SetLocalTransform(transform, GetOriginalParent().transform);
            return m_currentState;
        }

        public VsItemState GetPreviousState() {
            return m_previousState;
        }


        /// <summary>
        /// Passes false so the non-applying variant does not apply the state itself, then applies
        /// exactly once with the caller's saveChanges flag.
        /// </summary>
        public virtual void ChangeCurrentState(VsItemState newState, bool saveChanges = true) {
            ChangeCurrentStateWithoutApplying(newState, false);

            ApplyOperationToImportItem(saveChanges);
        }

        public virtual void ChangeCurrentStateWithoutApplying(VsItemState newState, bool applyOperationToImportItem = true) {
            // True only before any state has been recorded. Here newState becomes the open
            // baseline as well as the current state.
            if (m_openState.IsDefault()) {
                // If any position, rotation or scale component of the incoming state, in either
                // form checked, still has its default value, all of them are overwritten from this
                // object's real transform.
                if (newState.IsPosDefaultValue() || newState.IsPosDefaultValue(false) || newState.IsRotDefaultValue() ||
                    newState.IsRotDefaultValue(false) || newState.IsScaleDefaultValue() || newState.IsScaleDefaultValue(false)) {
                    newState.SetGlobalTransform(transform);
                    newState.SetLocalTransform(transform, GetOriginalParent().transform);
                }

                newState.Reference = GetReferenceFromElement(Item);
                // After these two assignments and the shift below, m_previousState, m_currentState
                // and m_openState all hold newState on the first call.
                m_openState = newState;
                m_currentState = newState;
            }


            // Runs before the previous/current shift below, so it compares the pair recorded by
            // the preceding change.
            CheckForLodUpdate();

            m_previousState = m_currentState;
            m_currentState = newState;

            // Skips applying when there is no import item, when it holds no operation for Item
            // yet, or when the caller opted out; a first operation is therefore only created
            // through ChangeCurrentState.
            if (ImportItem == null || ImportItem.GetOperationFor(Item).IsDefault() || !applyOperationToImportItem) {
                return;
            }

            ApplyOperationToImportItem(false);
        }

        /// <summary>
        /// Asks the LOD group to refresh when either the lossy scale or the delta scale differs
        /// between the previous and current states.
        /// </summary>
        private void CheckForLodUpdate() {
            if (!m_lodGroupUpdater) {
                return;
            }

            // A 1e-3 distance tolerance ignores float noise; a scale going from (1,1,1) to
            // (1,1,1.0005) does not trigger a refresh.
            if (Vector3.Distance(m_previousState.LossyScale, m_currentState.LossyScale) > 1e-3f) {
                m_lodGroupUpdater.RefreshLOD(GlobalManager.Instance.Manager3D.LODConfig);
            } else {
                if (Vector3.Distance(m_previousState.DeltaScale, m_currentState.DeltaScale) > 1e-3f) {
                    m_lodGroupUpdater.RefreshLOD(GlobalManager.Instance.Manager3D.LODConfig);
                }
            }
        }

        /// <summary>
        /// With an import item, the parent is searched for through it using Item and
        /// Representation; otherwise the stored m_originalParent is used. The result can be null,
        /// and callers in this class use its transform.
        /// </summary>
        public virtual GameObject GetOriginalParent() {
            return ImportItem != null
                ? ImportItem.SearchForFirstParent(Item as RvDEItem, Representation, false, true)
                : m_originalParent.gameObject;
        }

        public virtual void ReturnToOriginalParentAndExitEdition() {
            GameObject originalParent = GetOriginalParent();

            // Leaves the object where it is and still in edit mode when no parent is found.
            if (!originalParent) {
                Debug.LogError("[Model3dInfo] Couldn't find a correct target Parent");
                return;
            }

            // Passing true keeps the world position, rotation and scale, so only the local values
            // change.
            transform.SetParent(originalParent.transform, true);

            EnableEdition(false);
        }

        public virtual void ParentToObjectAndEnterEdition(GameObject newParent) {
            transform.SetParent(newParent.transform, true);

            EnableEdition(true);
        }

        /// <summary>
        /// Samples the given transform into the current state's global and local values, then
        /// commits it and records the operation.
        /// </summary>
        public virtual void UpdateStateTransform(Transform transformOfInterest, bool saveChanges) {
            VsItemState tempState = m_currentState;
            tempState.SetGlobalTransform(transformOfInterest);
            tempState.SetLocalTransform(transformOfInterest, GetOriginalParent().transform);

            ChangeCurrentState(tempState, saveChanges);
        }

        /// <summary>
        /// Same sampling as UpdateStateTransform, but the state is applied to the import item only
        /// when an operation for Item already exists.
        /// </summary>
        public virtual void UpdateStateTransformWithoutApplying(Transform transformOfInterest) {
            VsItemState tempState = m_currentState;
            tempState.SetGlobalTransform(transformOfInterest);
            tempState.SetLocalTransform(transformOfInterest, GetOriginalParent().transform);

            ChangeCurrentStateWithoutApplying(tempState);
        }
        
        /// <summary>
        /// Re-expresses the open state's DeltaPosition in newParent's space through world space.
        /// Example: previous parent at (1,0,0) with no rotation or scale and delta (0,0,2) gives
        /// world (1,0,2); a new parent at (0,0,2) turns it into (1,0,0). Rotation and scale are
        /// left unchanged.
        /// </summary>
        public virtual void RecalculateInitialState(Transform newParent, Transform previousParent) {
            Vector3 pointInGlobalSpace = previousParent.TransformPoint(m_openState.DeltaPosition);
            m_openState.DeltaPosition = newParent.InverseTransformPoint(pointInGlobalSpace);
        }

        /// <summary>
        /// Restores color, visibility, pose and scale from m_previousState, with the stored deltas
        /// read in the space of transformOfInterest.
        /// </summary>
        public virtual void RevertSavedStates(Transform transformOfInterest) {
            RevertPreviousColorAndVisibility();

            Transform ownTransform = transform;
            // The pose is only moved when the position or rotation actually differs, so a
            // color-only revert leaves the transform as it is.
            if (m_previousState.DeltaPosition != m_currentState.DeltaPosition || m_previousState.DeltaRotation != m_currentState.DeltaRotation) {
                Vector3 previousPosition = transformOfInterest.TransformPoint(m_previousState.DeltaPosition);
                Quaternion previousRotation = transformOfInterest.rotation * m_previousState.DeltaRotation;
                ownTransform.SetPositionAndRotation(previousPosition, previousRotation);
            }

            // Requires this object to have a parent.
            Vector3 parentScale = transform.parent.lossyScale;
            Vector3 referenceScale = transformOfInterest.lossyScale;
            // Only the x components are used, which gives a uniform scale. Example: previous
            // DeltaScale.x 2, reference scale x 1.5 and parent scale x 3 give localScale (1,1,1).
            ownTransform.localScale = Vector3.one * (m_previousState.DeltaScale.x * referenceScale.x) / parentScale.x;
        }

        /// <summary>
        /// Treats the previous state's deltas directly as local values under the current parent. It
        /// can then make the previous state current again, which swaps previous and current.
        /// </summary>
        public virtual void RevertSavedStatesWithoutApplying(Transform transformOfInterest, bool changeCurrentState = true) {
            RevertPreviousColorAndVisibility();

            Transform ownTransform = transform;
            // Unlike RevertSavedStates, position and rotation are written even when unchanged.
            ownTransform.SetLocalPositionAndRotation(m_previousState.DeltaPosition, m_previousState.DeltaRotation);
            ownTransform.localScale = m_previousState.DeltaScale;

            if (changeCurrentState) {
                ChangeCurrentStateWithoutApplying(m_previousState);
            }
        }

        /// <summary>
        /// Restores the look only where the previous state differs from the current one, so
        /// repeated reverts do not reapply materials.
        /// </summary>
        private void RevertPreviousColorAndVisibility() {
            if (m_previousState.Color != m_currentState.Color) {
                // A non-default color is reapplied in full, with its alpha used only when
                // transparency was also non-default. A default color with non-default transparency
                // restores the alpha alone.
                if (!m_previousState.IsColorDefaultValue()) {
                    TryChangeMaterialColor(m_previousState.Color, !m_previousState.IsTransparencyDefaultValue());
                } else if (!m_previousState.IsTransparencyDefaultValue()) {
                    TryChangeMaterialTransparencyOnly(m_previousState.Color.a);
                }
            }

            if (m_previousState.Visibility != m_currentState.Visibility) {
                // Needs ImportItem to be set.
                ImportItem.SetItemVisible(Item, m_previousState.IsVisible(), false);
            }
        }

        /// <summary>
        /// Subclasses implement these; ModelItemInfo below provides empty versions.
        /// </summary>
        public abstract void SetBuildState();
        public abstract void SetInitialState();
        public abstract VsItemState GetSnapshotState();

        public abstract List<(int, VsItemState)> GetSnapshotsStatesAsListWithIds();

        public abstract void UndoCurrentState(Tooltip3D.SpecificOperation specificOperation, Transform transformOfInterest, bool saveChanges = true, bool isInChargeOfVisibility = true);
        public abstract void ResetToInitialState(Transform parentTrForScale, InitialState initialStateType, bool saveChanges = true);
        public abstract void ResetToInitialStateWithoutApplying(Transform parentTrForScale, InitialState initialStateType, bool forceUpdateColor = false);

        public abstract void RevertColorChange();
        public abstract void RevertColorChangeWithoutApplying();

        public abstract void RevertVisibility(bool hierarchyChangeNow, bool propagate, bool isInChargeOfVisibilityChange);
        public abstract void RevertVisibilityWithoutApplying(bool hierarchyChangeNow, bool propagate, bool isInChargeOfVisibilityChange);

        public abstract void TryChangeMaterialToOriginal();

        public abstract void TryChangeMaterialColor(Color color, bool applyAlpha = true);
        public abstract void TryChangeMaterialTransparencyOnly(float alpha);

        public abstract void TryChangeMaterialColorAndSaveState(
            Color color, bool applyAlpha = true, bool saveChanges = true);

        public abstract void TryChangeMaterialColorFromPropagationAndUpdateState(
            Color color, bool applyAlpha = true);

        public abstract void TryChangeMaterialToTransparentAndSaveState(bool saveChanges);
        public abstract void TryChangeMaterialToTransparentFromPropagationAndUpdateState();

        public abstract void TryChangeMaterialToOpaqueAndSaveState(bool saveChanges);
        public abstract void TryChangeMaterialToOpaqueFromPropagationAndUpdateState();

        public abstract void TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight type);
        public abstract void TryDisplayHighlight(Model3DInfo.TypeAffichageHighlight type);

        public abstract bool IsTransparent();

        /// <summary>
        /// The three variants of each mode differ in whether changes are saved, whether they come
        /// from propagation, and whether the current state is updated.
        /// </summary>
        public abstract void ChangeVisibilityMode(bool setVisible, bool changeDisplayContext, bool hierarchyChangeNow, bool saveChanges = true, bool propagate = true, bool changeCurrentState = true);

        public abstract void ChangeVisibilityModeFromPropagation(bool setVisible, bool changeDisplayContext, bool hierarchyChangeNow, bool propagate = true, bool changeCurrentState = true);

        public abstract void ChangeVisibilityModeWithoutChangingState(bool setVisible, bool changeDisplayContext, bool hierarchyChangeNow, bool propagate = true);

        public Color GetCurrentColor() {
            return m_currentState.Color;
        }


        public abstract void ChangeCollisionMode(bool setCollision, bool changeDisplayContext, bool saveChanges = true, bool propagate = true, bool changeCurrentState = true);

        public abstract void ChangeCollisionModeFromPropagation(bool setCollision, bool changeDisplayContext, bool propagate = true, bool changeCurrentState = true);

        public abstract void ChangeCollisionModeWithoutChangingState(bool setCollision, bool changeDisplayContext, bool propagate = true);

        public abstract void ChangeGravityMode(bool setGravity, bool changeDisplayContext, bool saveChanges = true, bool propagate = true, bool changeCurrentState = true);

        public abstract void ChangeGravityModeFromPropagation(bool setGravity, bool changeDisplayContext, bool propagate = true, bool changeCurrentState = true);

        public abstract void ChangeGravityModeWithoutChangingState(bool setGravity, bool changeDisplayContext, bool propagate = true);

        public abstract void EnableEdition(bool isEdit);


        public abstract Bounds GetCurrentBounds();
        public abstract string GetName();
        public abstract List<(string, string)> GetStandardInfo();
        public abstract List<(string, string)> GetStandardAttributes();
        public abstract string GetAdvancedInfo();
        public abstract List<(string, string)> GetAdvancedAttributes();
        public abstract string GetComments();
        public abstract string GetGroupName();

        public abstract string GetHeader();
        public abstract string GetDescription();

        /// <summary>
        /// Without an item, nothing is recorded. With an item but no import item, the
        /// null-conditional call below does nothing.
        /// </summary>
        protected virtual void ApplyOperationToImportItem(bool saveChanges = true) {
            if (m_item == null) {
                return;
            }

            VsImportItem ii = ImportItem;

            // Adds or replaces the operation for m_item, so repeated changes to one item keep a
            // single entry holding the latest state.
            ii?.AddOrReplaceOperation(m_item, m_currentState, saveChanges);
        }

        /// <summary>
        /// Exposes CanBeEdited so subclasses can override either one.
        /// </summary>
        public virtual bool IsEditable => CanBeEdited;

        public void SetLodUpdater(LodGroupUpdater lodGroupUpdater) {
            m_lodGroupUpdater = lodGroupUpdater;
        }
        /// <summary>
        /// Gives the interface the Unity gameObject of this component.
        /// </summary>
        GameObject IDisplayable.gameObject => gameObject;
    }

}
