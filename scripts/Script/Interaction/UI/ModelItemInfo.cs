/*
 * Gives ModelInfo a concrete form that does nothing of its own. Every abstract member is
 * overridden with an empty body or a fixed empty result, so only the state tracking, transform
 * updates and parenting inherited from ModelInfo have any effect. Calls that the base class makes
 * into these members change nothing here, for example TryChangeMaterialColor during a revert.
 */
using System.Collections.Generic;
using Script._3DModelDisplay.VsImportItem;
using UnityEngine;

namespace Script.Interaction.UI {
    public class ModelItemInfo : ModelInfo {
        public override void SetBuildState() { }

        public override void SetInitialState() { }

        /// <summary>
        /// Returns a new default state on each call, so a snapshot never reflects the current
        /// transform, color or visibility.
        /// </summary>
        public override VsImportItem.VsItemState GetSnapshotState() { return new VsImportItem.VsItemState(); }

        /// <summary>
        /// A new empty list is returned on each call, so callers can change it without affecting
        /// later results.
        /// </summary>
        public override List<(int, VsImportItem.VsItemState)> GetSnapshotsStatesAsListWithIds() { return new List<(int, VsImportItem.VsItemState)>(); }

        /// <summary>
        /// Undo does nothing: the transform, m_currentState and m_previousState are left untouched.
        /// </summary>
        public override void UndoCurrentState(Tooltip3D.SpecificOperation specificOperation, Transform transformOfInterest, bool saveChanges = true, bool isInChargeOfVisibility = true) { }

        /// <summary>
        /// Resets are no-ops, so the object keeps its current pose and state whichever InitialState
        /// is requested.
        /// </summary>
        public override void ResetToInitialState(Transform parentTrForScale, InitialState initialStateType, bool saveChanges = true) { }

        public override void ResetToInitialStateWithoutApplying(Transform parentTrForScale, InitialState initialStateType, bool forceUpdateColor = false) { }

        public override void RevertColorChange() { }

        public override void RevertColorChangeWithoutApplying() { }

        /// <summary>
        /// Visibility reverts do nothing; RevertPreviousColorAndVisibility in the base class still
        /// calls ImportItem.SetItemVisible when visibility differs.
        /// </summary>
        public override void RevertVisibility(bool hierarchyChangeNow, bool propagate, bool isInChargeOfVisibilityChange) { }

        public override void RevertVisibilityWithoutApplying(bool hierarchyChangeNow, bool propagate, bool isInChargeOfVisibilityChange) { }

        public override void TryChangeMaterialToOriginal() { }

        /// <summary>
        /// Material changes are ignored, so colors and transparency stored in states have no
        /// visible effect on this object.
        /// </summary>
        public override void TryChangeMaterialColor(Color color, bool applyAlpha = true) { }

        public override void TryChangeMaterialTransparencyOnly(float alpha) { }

        public override void TryChangeMaterialColorAndSaveState(Color color, bool applyAlpha = true, bool saveChanges = true) { }

        public override void TryChangeMaterialColorFromPropagationAndUpdateState(Color color, bool applyAlpha = true) { }

        public override void TryChangeMaterialToTransparentAndSaveState(bool saveChanges) { }

        public override void TryChangeMaterialToTransparentFromPropagationAndUpdateState() { }

        public override void TryChangeMaterialToOpaqueAndSaveState(bool saveChanges) { }

        public override void TryChangeMaterialToOpaqueFromPropagationAndUpdateState() { }

        public override void TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight type) { }

        public override void TryDisplayHighlight(Model3DInfo.TypeAffichageHighlight type) { }

        /// <summary>
        /// Always false, since no material is ever switched to transparent here.
        /// </summary>
        public override bool IsTransparent() { return false; }

        /// <summary>
        /// Even with changeCurrentState true, the visibility, collision and gravity calls below
        /// leave the state untouched.
        /// </summary>
        public override void ChangeVisibilityMode(bool setVisible, bool changeDisplayContext, bool hierarchyChangeNow, bool saveChanges = true, bool propagate = true, bool changeCurrentState = true) { }

        public override void ChangeVisibilityModeFromPropagation(bool setVisible, bool changeDisplayContext, bool hierarchyChangeNow, bool propagate = true, bool changeCurrentState = true) { }

        public override void ChangeVisibilityModeWithoutChangingState(bool setVisible, bool changeDisplayContext, bool hierarchyChangeNow, bool propagate = true) { }

        public override void ChangeCollisionMode(bool setCollision, bool changeDisplayContext, bool saveChanges = true, bool propagate = true, bool changeCurrentState = true) { }

        public override void ChangeCollisionModeFromPropagation(bool setCollision, bool changeDisplayContext, bool propagate = true, bool changeCurrentState = true) { }

        public override void ChangeCollisionModeWithoutChangingState(bool setCollision, bool changeDisplayContext, bool propagate = true) { }

        public override void ChangeGravityMode(bool setGravity, bool changeDisplayContext, bool saveChanges = true, bool propagate = true, bool changeCurrentState = true) { }

        public override void ChangeGravityModeFromPropagation(bool setGravity, bool changeDisplayContext, bool propagate = true, bool changeCurrentState = true) { }

        public override void ChangeGravityModeWithoutChangingState(bool setGravity, bool changeDisplayContext, bool propagate = true) { }

        /// <summary>
        /// The base parenting methods therefore only reparent the object, with no edit-mode switch.
        /// </summary>
        public override void EnableEdition(bool isEdit) { }

        /// <summary>
        /// An empty Bounds has zero size and is centred at the origin, whatever the object's real
        /// extent.
        /// </summary>
        public override Bounds GetCurrentBounds() { return new Bounds(); }

        /// <summary>
        /// The text getters below all return empty strings or empty lists, so info panels built
        /// from them show nothing.
        /// </summary>
        public override string GetName() { return ""; }

        public override List<(string, string)> GetStandardInfo() { return new List<(string, string)>(); }

        public override List<(string, string)> GetStandardAttributes() { return new List<(string, string)>(); }

        public override string GetAdvancedInfo() { return ""; }

        public override List<(string, string)> GetAdvancedAttributes() { return new List<(string, string)>(); }

        public override string GetComments() { return ""; }

        public override string GetGroupName() { return ""; }

        public override string GetHeader() { return ""; }

        public override string GetDescription() { return ""; }
    }

}
