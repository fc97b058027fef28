/*
 * Tracks and edits the state of a group of imported 3D items, held as an RvDEItemGroup on a
 * GameObject whose child transforms carry their own ModelInfo components. Most operations work the
 * same way. The group adjusts its own recorded VsItemState, then loops over its direct children
 * and calls their "FromPropagation" or "WithoutApplying" variants. Only the call that started the
 * operation commits through ChangeCurrentState with saveChanges; the children commit through
 * ChangeCurrentStateWithoutApplying. Initialize must run first, because it binds the group and the
 * import item that later calls use. The pivot and initial-state methods detach the children, move
 * or rotate the group transform, then reattach the children with their world pose kept.
 */
using System;
using System.Collections.Generic;
using Script._3DModelDisplay.VsImportItem;
using Script.General;
using Script.Interfaces;
using Script.ViSuAPI;
using Script.GalmeNoAPI;
using Sirenix.Utilities;
using UnityEngine;
using static Script.Interaction.UI.Model3DInfo;
using static Script._3DModelDisplay.VsImportItem.VsImportItem;
using Debug = UnityEngine.Debug;

namespace Script.Interaction.UI
{
    /// <summary>
    /// The group works as a composite and has no renderer of its own. Color, transparency,
    /// highlight, gravity and edition requests are only forwarded to the children. Visibility,
    /// collision and transform requests also write the group's own VsItemState, and its InnerFileId
    /// heads the snapshot list.
    /// </summary>
    public class GroupModel3dInfo : ModelInfo, IItemVignettable, IApiObject
    {
        /// <summary>
        /// Prefix for this class's error logs, so group problems can be filtered in the console.
        /// </summary>
        public const string GROUP_DEBUG_TAG = "[GroupOperation]";
        /// <summary>
        /// GetAPIType returns this same value as a literal rather than reading this constant.
        /// </summary>
        public const APIObjectType APIType = APIObjectType.Model3D;
        private RvDEItemGroup m_group;
        /// <summary>
        /// Set once by Initialize. When false, ApplyOperationToImportItem does nothing. It is also
        /// passed to the import item when looking up the original parent.
        /// </summary>
        private bool m_isGroupVisible;
        /// <summary>
        /// Set to true only by SetInitialState, not by SetInitialStateWithoutPropagation.
        /// ResetToInitialState reapplies visibility and color only when this is true.
        /// </summary>
        private bool m_existedOnStartOfTheApplication;

        private Color m_color = VsItemState.DefaultColor;

        public RvDEItemGroup Group
        {
            get => m_group;
            set => m_group = value;
        }

        public Bounds InitialBounds { get; private set; }

        /// <summary>
        /// Scratch value rebuilt from scratch on every CalculatePivot call. It holds the bounds
        /// gathered so far during the child loop.
        /// </summary>
        private Bounds m_bounds;

        /// <summary>
        /// Nothing in this class reassigns this field, so GetAppState keeps reporting its initial
        /// value.
        /// </summary>
        private AppState.PossibleStates m_apiState = AppState.PossibleStates.POINT_CLOUD_MODE;

        private void Update()
        {
        }

        /// <summary>
        /// Binds the group once. A second call logs an error and returns, keeping the first group
        /// and import item. m_item is set to the group so that the base Item, which is used in
        /// SetItemVisible and SetItemCollision, refers to the group. SetBuildState then takes the
        /// build snapshot, but only if none exists yet.
        /// </summary>
        public void Initialize(RvDEItemGroup group, VsImportItem importItem, bool isVisible)
        {
            if (m_group != null)
            {
                Debug.LogError($"{GROUP_DEBUG_TAG} Group already set for gameObject {gameObject.name}; Previous is {m_group.Name}; Was trying to initialize with {group.Name}");
                return;
            }

            m_group = group;
            ImportItem = importItem;
            m_item = group;
            m_isGroupVisible = isVisible;
            SetBuildState();
        }

        /// <summary>
        /// This method is used to calculate the pivot point of all given objects in order for the user to be able to
        /// do movement in mirror mode. The parent group is represented by a parent GameObject that has no mesh or select
        /// script. The pivot point is positioned at the center of all children meshes, combined.
        /// </summary>
        /// <returns>The combined local bounds of all given children 3D objects</returns>
        public Bounds CalculatePivot()
        {
            // default(Bounds) serves as "nothing collected yet". The first non-default bounds
            // seeds m_bounds, and later bounds are merged with Encapsulate. Starting from a zero
            // box at the origin instead would wrongly pull the world origin into the result.
            List<Transform> allInnerItems = new();
            m_bounds = default;
            int childCountGroup = transform.childCount;
            int i;
            for (i = 0; i < childCountGroup; i++)
            {
                Transform childTransform = transform.GetChild(i);
                allInnerItems.Add(childTransform);

                //the current object is a group
                if (childTransform.childCount > 0)
                {
                    GroupModel3dInfo groupModel3dInfo = childTransform.GetComponent<GroupModel3dInfo>();
                    if (groupModel3dInfo)
                    {
                        Bounds childGroupBounds = groupModel3dInfo.CalculatePivot();
                        if (childGroupBounds != default)
                        {
                            if (m_bounds == default)
                            {
                                m_bounds = childGroupBounds;
                            }
                            else
                            {
                                m_bounds.Encapsulate(childGroupBounds);
                            }
                        }
                    }
                }
                //the current object comprises a renderer
                else
                {
                    // A leaf child contributes its renderer's world-space axis-aligned bounds. The
                    // leaf is expected to carry a Renderer next to its Model3DInfo. A leaf without
                    // Model3DInfo is skipped.
                    Model3DInfo model3DInfo = childTransform.GetComponent<Model3DInfo>();
                    if (model3DInfo)
                    {
                        var childRenderer = model3DInfo.GetComponent<Renderer>();
                        if (m_bounds == default)
                        {
                            m_bounds = childRenderer.bounds;
                        }
                        else
                        {
                            m_bounds.Encapsulate(childRenderer.bounds);
                        }
                    }
                }
            }

            // Each child is detached with worldPositionStays true, so moving the group next does
            // not drag the children along. Example: two leaves of size 2 at world x=0 and x=4 give
            // a center at x=2. The group moves to x=2, and the leaves stay at x=0 and x=4.
            foreach (Transform tr in allInnerItems)
            {
                tr.SetParent(null, true);
            }

            // When no child produced bounds, the group keeps its current position.
            if (m_bounds != default)
            {
                transform.position = m_bounds.center;
            }



            // The children are reattached in their original index order. SetParent appends each
            // one at the end, so the sibling order comes back unchanged. Their world pose is kept,
            // so in the example above their local x becomes -2 and 2.
            foreach (Transform tr in allInnerItems)
            {
                tr.SetParent(transform, true);
            }

            // These world-space bounds include every nested subgroup. A parent group merges them
            // in its own recursive call.
            return m_bounds;
        }

        public ApiWorkspace ApiWorkspaceV2 { get; set; }
        public AppState.PossibleStates GetAppState()
        {
            return m_apiState;
        }

        public APIObjectType GetAPIType()
        {
            return APIObjectType.Model3D;
        }

        /// <summary>
        /// The id is LowerId from the base class. SetId below leaves it unchanged.
        /// </summary>
        public long GetId()
        {
            return LowerId;
        }

        public void SetId(long id)
        {
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public void OnWorldDestruction()
        {
        }

        /// <summary>
        /// The IsDefault guard means the build snapshot is taken from the item's state at the first
        /// call only. Later calls keep the first snapshot.
        /// </summary>
        public override void SetBuildState()
        {
            if (!m_buildState.IsDefault()) return;
            m_buildState = new VsItemState(this);
        }

        /// <summary>
        /// Captures the open snapshot only once. Current and previous both point to it, so an undo
        /// before any edit returns to the open state. It also marks the group as present at startup
        /// for ResetToInitialState.
        /// </summary>
        public override void SetInitialState()
        {
            if (!m_openState.IsDefault()) return;
            m_openState = new VsItemState(this);
            m_currentState = m_openState;
            m_previousState = m_currentState;
            m_existedOnStartOfTheApplication = true;
        }

        /// <summary>
        /// Avoids propagation and updating transform, this general method will propagate the updates 
        /// thanks to the use of the explicit update.
        /// </summary>
        public void SetInitialStateWithoutPropagation()
        {
            // Same snapshot logic as SetInitialState, but it does not mark the group as present at
            // startup.
            if (!m_openState.IsDefault()) return;
            m_openState = new VsItemState(this);
            m_currentState = m_openState;
            m_previousState = m_currentState;
            Transform tr = transform;
            // The original parent is resolved through the import item when one is set, otherwise
            // through m_originalParent.
            Transform trParent = GetOriginalParent().transform;
            int childCount = tr.childCount;
            for (int i = 0; i < childCount; i++)
            {
                ModelInfo childState = tr.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    // Each direct child first records its current transform. It then recalculates
                    // its initial state against this group and the original parent's transform.
                    childState.UpdateStateTransformWithoutApplying(childState.transform);
                    childState.RecalculateInitialState(tr, trParent);
                }
            }
        }

        /// <summary>
        /// This method recalculates the initial bounds and initial rotation of a group
        /// in case of a new selection or a new import
        /// </summary>
        /// <param name="globalBounds">The global bounds</param>
        /// <param name="rotation">The rotation</param>
        public void CalculateInitialState(Bounds globalBounds, Quaternion rotation)
        {
            // Children are detached so that the rotation and move below do not carry them along.
            List<Transform> tempChildHolder = new List<Transform>();
            Transform myTransform = transform;
            int myTransformChildCount = myTransform.childCount;
            for (int i = 0; i < myTransformChildCount; i++)
            {
                // GetChild(0) is used on every pass because detaching a child shifts the remaining
                // children down by one index. With three children, indexing by i would detach the
                // children at 0 and 2, try to read index 2 of a one-child list, and fail.
                Transform child = myTransform.GetChild(0);
                tempChildHolder.Add(child);
                child.parent = null;
            }

            // The group takes the given rotation and the center of the given bounds while it has
            // no children. Reattaching then keeps each child's world pose.
            myTransform.rotation = rotation;
            myTransform.position = globalBounds.center;

            foreach (Transform child in tempChildHolder)
            {
                child.parent = myTransform;
            }

            // The given bounds are stored as they are; they are not recomputed from the children.
            InitialBounds = globalBounds;
        }

        public override VsItemState GetSnapshotState()
        {
            return new VsItemState(this);
        }

        /// <summary>
        /// Builds a depth-first list. The group's InnerFileId and current state come first,
        /// followed by each child's entries in sibling order. Subgroups add their whole subtree
        /// through this same override. Group must be set by Initialize before this is called.
        /// </summary>
        public override List<(int, VsItemState)> GetSnapshotsStatesAsListWithIds()
        {
            List<(int, VsItemState)> result = new List<(int, VsItemState)> {(Group.InnerFileId, m_currentState)};
            int childCount = transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                ModelInfo childModelInfo = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childModelInfo)
                {
                    result.AddRange(childModelInfo.GetSnapshotsStatesAsListWithIds());
                }
            }

            return result;
        }

        /// <summary>
        /// The result always starts with this group. Example: group G holds leaf A and subgroup H,
        /// and H holds leaf B. By default the result is [G, A, H, B]. With stopFirstLevel it is [G,
        /// A, H], and H is not expanded. The recursive call uses the default, so deeper levels are
        /// always expanded.
        /// </summary>
        public List<ModelInfo> GetChildren(bool stopFirstLevel = false)
        {
            List<ModelInfo> children = new List<ModelInfo> {this};

            int childCount = transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                ModelInfo child = transform.GetChild(i).GetComponent<ModelInfo>();
                if (!child) continue;

                if (child is GroupModel3dInfo groupChild)
                {
                    if (stopFirstLevel)
                    {
                        children.Add(groupChild);
                        continue;
                    }

                    children.AddRange(groupChild.GetChildren());
                }
                else
                {
                    children.Add(child);
                }
            }

            return children;
        }

        public override GameObject GetOriginalParent()
        {
            // With an import item, the parent is searched for from the group and its visibility
            // flag. Otherwise the parent captured by the base class is used.
            if (ImportItem != null)
                return ImportItem.SearchForFirstParent(Group, m_isGroupVisible);
            return m_originalParent.gameObject;
        }

        public override void UpdateStateTransformWithoutApplying(Transform transformOfInterest)
        {
            // The group records its own transform first. Each child then re-reads its own
            // transform, and subgroups recurse through this override.
            base.UpdateStateTransformWithoutApplying(transformOfInterest);
            int childCount = transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.UpdateStateTransformWithoutApplying(childState.transform);
                }
            }
        }

        public override void UpdateStateTransform(Transform transformOfInterest, bool saveChanges)
        {
            // Children are refreshed without applying before base.UpdateStateTransform runs. So by
            // the time the group commits its own state, each child's recorded state already
            // matches its transform.
            int childCount = transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.UpdateStateTransformWithoutApplying(childState.transform);
                }
            }

            base.UpdateStateTransform(transformOfInterest, saveChanges);
        }

        protected override void ApplyOperationToImportItem(bool saveChanges = true)
        {
            // A hidden group never forwards its operation to the import item.
            if (!m_isGroupVisible) return;
            base.ApplyOperationToImportItem(saveChanges);
        }

        public override void ResetToInitialState(Transform parentTrForScale, InitialState initialStateType,
            bool saveChanges = true)
        {
            // Picks the build or the open snapshot. Any other enum value throws before anything is
            // changed.
            VsItemState vsItemState = initialStateType switch
            {
                InitialState.Build => m_buildState,
                InitialState.Open => m_openState,
                _ => throw new ArgumentOutOfRangeException(nameof(initialStateType), initialStateType, null)
            };

            // When the snapshot already equals the current state, the transform, visibility and
            // color are left as they are. Children are still reset, and the snapshot is still
            // committed at the end.
            bool applyChanges = !vsItemState.Equals(m_currentState);

            Transform tr = transform;
            // The last index is read before any reparenting. Reparenting later restores the
            // sibling index, so the child count does not change.
            int indexOfLastChild = tr.childCount - 1;

            //Changing Transform
            if (applyChanges)
            {
                // The deltas in the snapshot are local to the original parent. If the group now
                // sits under another parent, such as an enclosing group, it is moved temporarily
                // under the original parent, its local pose is set there, and it is then put back
                // under its current parent at the same sibling index with its new world pose kept.
                Transform globalParent = GetOriginalParent().transform;


                Transform trParent = tr.parent;
                int siblingIndex = tr.GetSiblingIndex();
                bool hasDifferentParent = globalParent != trParent;
                if (hasDifferentParent) tr.SetParent(globalParent, true);

                tr.SetLocalPositionAndRotation(vsItemState.DeltaPosition, vsItemState.DeltaRotation);
                tr.localScale = vsItemState.DeltaScale;

                if (hasDifferentParent)
                {
                    tr.SetParent(trParent, true);
                    tr.SetSiblingIndex(siblingIndex);
                }

                // Visibility and color are restored only for groups recorded by SetInitialState.
                if (m_existedOnStartOfTheApplication)
                {
                    if (!vsItemState.IsVisibleDefaultValue())
                    {
                        // The change is propagated to the children but with changeCurrentState
                        // false. The chosen snapshot is committed once, through ChangeCurrentState
                        // at the end.
                        ChangeVisibilityMode(vsItemState.IsVisible(), true, false, saveChanges,
                            true, false);
                    }

                    // Which branch runs depends on the open snapshot's color and transparency
                    // flags, while the applied values come from the chosen snapshot. Color
                    // forwarding reaches only the children, because the group has no material of
                    // its own.
                    if (!m_openState.IsColorDefaultValue())
                    {
                        TryChangeMaterialColor(vsItemState.Color, !vsItemState.IsTransparencyDefaultValue());
                    }
                    else if (!m_openState.IsTransparencyDefaultValue())
                    {
                        TryChangeMaterialTransparencyOnly(vsItemState.Color.a);
                    }
                }
            }

            // True when the chosen snapshot holds the default color. It is handed to every child
            // as forceUpdateColor.
            bool shouldForceUpdateColor = vsItemState.IsColorDefaultValue();

            //Recursive part of the first step
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = tr.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.ResetToInitialStateWithoutApplying(parentTrForScale, initialStateType,
                        shouldForceUpdateColor);
                }
            }

            // Commits the snapshot as the current state and honors saveChanges. This is the only
            // save in the whole reset chain.
            ChangeCurrentState(vsItemState, saveChanges);
        }

        public override void ResetToInitialStateWithoutApplying(Transform parentTrForScale,
            InitialState initialStateType, bool forceUpdateColor = false)
        {
            // Same snapshot choice and enum check as ResetToInitialState.
            VsItemState vsItemState = initialStateType switch
            {
                InitialState.Build => m_buildState,
                InitialState.Open => m_openState,
                _ => throw new ArgumentOutOfRangeException(nameof(initialStateType), initialStateType, null)
            };

            bool applyChanges = !vsItemState.Equals(m_currentState);

            Transform tr = transform;
            int indexOfLastChild = tr.childCount - 1;

            //Changing Transform
            if (applyChanges)
            {
                // Unlike the top-level reset, the local pose is set against the current parent,
                // with no temporary reparenting. This path is reached when the parent group is
                // itself being reset.
                tr.SetLocalPositionAndRotation(vsItemState.DeltaPosition, vsItemState.DeltaRotation);
                tr.localScale = vsItemState.DeltaScale;

                if (!vsItemState.IsVisibleDefaultValue())
                {
                    // Unlike the top-level reset, this runs whether or not the group existed at
                    // startup, and it always passes saveChanges false.
                    ChangeVisibilityMode(vsItemState.IsVisible(), true, false, false,
                        true, false);
                }

                if (!vsItemState.IsColorDefaultValue())
                {
                    TryChangeMaterialColor(vsItemState.Color, !vsItemState.IsTransparencyDefaultValue());
                }
                else if (!vsItemState.IsTransparencyDefaultValue())
                {
                    TryChangeMaterialTransparencyOnly(vsItemState.Color.a);
                }
            }

            //Recursive part of the first step
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = tr.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    // forceUpdateColor is passed through unchanged. This group does not use it
                    // itself.
                    childState.ResetToInitialStateWithoutApplying(parentTrForScale, initialStateType, forceUpdateColor);
                }
            }

            // Records the snapshot without saving; the caller at the top of the chain saves.
            ChangeCurrentStateWithoutApplying(vsItemState);
        }

        /// <summary>
        /// Color is restored from the previous state. The color is applied with alpha only if the
        /// previous transparency is non-default. Otherwise only the alpha is applied if that is
        /// non-default. If both are default, the group applies nothing itself. The current state is
        /// not changed here; UndoCurrentState does that afterwards.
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

            // The group's color call above has already pushed the group's previous color onto
            // every child. Each child then reapplies its own previous color, which overrides it.
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.RevertColorChangeWithoutApplying();
                }
            }
        }

        /// <summary>
        /// Same body as RevertColorChange. It is the entry point when a parent group propagates a
        /// color undo.
        /// </summary>
        public override void RevertColorChangeWithoutApplying()
        {
            if (!m_previousState.IsColorDefaultValue())
            {
                TryChangeMaterialColor(m_previousState.Color, !m_previousState.IsTransparencyDefaultValue());
            }
            else if (!m_previousState.IsTransparencyDefaultValue())
            {
                TryChangeMaterialTransparencyOnly(m_previousState.Color.a);
            }

            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.RevertColorChangeWithoutApplying();
                }
            }
        }

        public override void RevertVisibility(bool hierarchyChangeNow, bool propagate, bool isInChargeOfVisibilityChange)
        {
            // Acts only for the group in charge of the visibility change, and only if the
            // visibility actually differs between the previous and current state. propagate is
            // false, so only this group's item is toggled; the children are handled by the loop
            // below.
            if (isInChargeOfVisibilityChange && m_previousState.Visibility != m_currentState.Visibility)
            {
                ChangeVisibilityModeWithoutChangingState(m_previousState.IsVisible(),
                    true, hierarchyChangeNow, false);
            }


            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.RevertVisibilityWithoutApplying(hierarchyChangeNow, true,
                            isInChargeOfVisibilityChange);
                    }
                }
            }
        }

        public override void RevertVisibilityWithoutApplying(bool hierarchyChangeNow, bool propagate,
            bool isInChargeOfVisibilityChange)
        {
            // Same check as RevertVisibility, for a group reached by propagation.
            if (isInChargeOfVisibilityChange && m_previousState.Visibility != m_currentState.Visibility)
            {
                ChangeVisibilityModeWithoutChangingState(m_previousState.IsVisible(),
                    true, hierarchyChangeNow, false);
            }

            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.RevertVisibilityWithoutApplying(hierarchyChangeNow, true,
                            isInChargeOfVisibilityChange);
                    }
                }
            }
            
            // Unlike RevertVisibility, this variant moves its own current state back to the
            // previous state here, because no UndoCurrentState call follows for a propagated
            // child.
            ChangeCurrentStateWithoutApplying(m_previousState, true);
        }

        public override void RevertSavedStates(Transform transformOfInterest)
        {
            // The base class reverts the group's own saved state first. Each child is then
            // reverted against its own transform without saving.
            base.RevertSavedStates(transformOfInterest);

            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.RevertSavedStatesWithoutApplying(childState.transform);
                }
            }
        }

        public override void RevertSavedStatesWithoutApplying(Transform transformOfInterest, bool changeCurrentState = true)
        {
            // The base call gets changeCurrentState false, so the group's switch to the previous
            // state is delayed until after all the children have been reverted.
            base.RevertSavedStatesWithoutApplying(transformOfInterest, false);

            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.RevertSavedStatesWithoutApplying(childState.transform, changeCurrentState);
                }
            }
            
            if (changeCurrentState)
            {
                ChangeCurrentStateWithoutApplying(m_previousState);
            }
        }

        public override void UndoCurrentState(Tooltip3D.SpecificOperation specificOperation, Transform transformOfInterest,
            bool saveChanges = true, bool isInChargeOfVisibility = true)
        {
            // Color, visibility and saved-state undos each run their specific revert first. They
            // then jump through goto to the shared ending, which makes the previous state current.
            // Transform operations go straight to that ending. Any other value throws.
            switch (specificOperation)
            {
                case Tooltip3D.SpecificOperation.Color:
                    RevertColorChange();
                    goto case Tooltip3D.SpecificOperation.None;

                case Tooltip3D.SpecificOperation.AfficherMasker:
                    RevertVisibility(false, true, isInChargeOfVisibility);
                    goto case Tooltip3D.SpecificOperation.None;

                case Tooltip3D.SpecificOperation.SavedStates:
                case Tooltip3D.SpecificOperation.ResetToOpenState:
                case Tooltip3D.SpecificOperation.ResetToBuildState:
                    RevertSavedStates(transformOfInterest);
                    goto case Tooltip3D.SpecificOperation.None;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(specificOperation), specificOperation, null);
                
                case Tooltip3D.SpecificOperation.None:
                case Tooltip3D.SpecificOperation.Translation:
                case Tooltip3D.SpecificOperation.Rotation:
                case Tooltip3D.SpecificOperation.Scaling:
                case Tooltip3D.SpecificOperation.Teleport:
                case Tooltip3D.SpecificOperation.FreeMode:
                    // Commits the previous state as the current state, so the group's transform
                    // and flags go back one step.
                    ChangeCurrentState(m_previousState, saveChanges);

                    //We will do the processing here
                    if (saveChanges)
                    {
                        // The import item is told that hierarchy changes are waiting to be
                        // processed. This relies on ImportItem having been set by Initialize.
                        ImportItem.ChangeObjectsHierarchyChangesNotProcessedYet();
                    }

                    return;
            }
        }

        /// <summary>
        /// Highlight requests only reach the children; the group itself has nothing to highlight.
        /// </summary>
        public override void TryUnDisplayHighlight(TypeAffichageHighlight type)
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.TryUnDisplayHighlight(type);
                }
            }
        }

        public override void TryDisplayHighlight(TypeAffichageHighlight type)
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.TryDisplayHighlight(type);
                }
            }
        }

        /// <summary>
        /// True as soon as any child reports transparency, with subgroups checking their own
        /// children in turn. A group with no ModelInfo children returns false.
        /// </summary>
        public override bool IsTransparent()
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState && childState.IsTransparent())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only forwards the color. No state is recorded here, so this call alone cannot be undone
        /// through the snapshots.
        /// </summary>
        public override void TryChangeMaterialColor(Color color, bool applyAlpha = true)
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.TryChangeMaterialColor(color, applyAlpha);
                }
            }
        }

        public override void TryChangeMaterialTransparencyOnly(float alpha)
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.TryChangeMaterialTransparencyOnly(alpha);
                }
            }
        }

        public override void TryChangeMaterialColorAndSaveState(Color color, bool applyAlpha = true,
            bool saveChanges = true)
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    // Children update their materials and record the new color in their own states
                    // without saving.
                    childState.TryChangeMaterialColorFromPropagationAndUpdateState(color, applyAlpha);
                }
            }

            // Only red, green and blue are copied into the group's state. Alpha keeps whatever
            // transparency was recorded before, so a transparent group stays transparent after a
            // recolor.
            VsItemState vsItemState = GetCurrentStateWithTransformUpdate();
            vsItemState.Color.r = color.r;
            vsItemState.Color.g = color.g;
            vsItemState.Color.b = color.b;
            ChangeCurrentState(vsItemState, saveChanges);
        }
        
        public override void TryChangeMaterialColorFromPropagationAndUpdateState(Color color, bool applyAlpha = true)
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.TryChangeMaterialColorFromPropagationAndUpdateState(color, applyAlpha);
                }
            }

            VsItemState vsItemState = GetCurrentStateWithTransformUpdate();
            vsItemState.Color.r = color.r;
            vsItemState.Color.g = color.g;
            vsItemState.Color.b = color.b;
            ChangeCurrentStateWithoutApplying(vsItemState);
        }

        public override void TryChangeMaterialToTransparentAndSaveState(bool saveChanges)
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    // Each child records its own alpha change without saving.
                    childState.TryChangeMaterialToTransparentFromPropagationAndUpdateState();
                }
            }

            VsItemState vsItemState = GetCurrentStateWithTransformUpdate();
            // The color is copied out, its alpha is set, and it is written back. Red, green and
            // blue stay as recorded, and the change is committed with saveChanges.
            Color co = vsItemState.Color;
            co.a = TRANSPARENT_ALPHA;
            vsItemState.Color = co;
            ChangeCurrentState(vsItemState, saveChanges);
        }

        public override void TryChangeMaterialToTransparentFromPropagationAndUpdateState()
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.TryChangeMaterialToTransparentFromPropagationAndUpdateState();
                }
            }

            // Same alpha update as the saving variant, but committed without applying, because a
            // parent group saves.
            VsItemState vsItemState = GetCurrentStateWithTransformUpdate();
            Color co = vsItemState.Color;
            co.a = TRANSPARENT_ALPHA;
            vsItemState.Color = co;
            ChangeCurrentStateWithoutApplying(vsItemState);
        }

        public override void TryChangeMaterialToOpaqueAndSaveState(bool saveChanges)
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.TryChangeMaterialToOpaqueFromPropagationAndUpdateState();
                }
            }

            // Mirror of the transparent variant, using OPAQUE_ALPHA.
            VsItemState vsItemState = GetCurrentStateWithTransformUpdate();
            Color co = vsItemState.Color;
            co.a = OPAQUE_ALPHA;
            vsItemState.Color = co;
            ChangeCurrentState(vsItemState, saveChanges);
        }

        public override void TryChangeMaterialToOpaqueFromPropagationAndUpdateState()
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.TryChangeMaterialToOpaqueFromPropagationAndUpdateState();
                }
            }

            VsItemState vsItemState = GetCurrentStateWithTransformUpdate();
            Color co = vsItemState.Color;
            co.a = OPAQUE_ALPHA;
            vsItemState.Color = co;
            ChangeCurrentStateWithoutApplying(vsItemState, true);
        }

        public bool IsVisible()
        {
            // Visibility is read from the import item's view of the group, not from the recorded
            // state.
            return ImportItem.IsGroupVisible(Group);
        }

        public bool IsCollision()
        {
            return ImportItem.IsCollidable(Group);
        }

        /// <summary>
        /// This method will change the current visibility mode of the object's hierarchy. 
        /// </summary>
        /// <param name="setVisible">Indicates if the object will be visible after the method</param>
        /// <param name="changeDisplayContext">Indicates if the inner representation will be changed</param>
        /// <param name="hierarchyChangeNow">Indicates the moment we should update the hierarchy of the associated ej</param>
        /// <param name="saveChanges">Indicates if we save the new resulting state</param>
        /// <param name="propagate">Indicates if we propagate the operation down the hierarchy</param>
        /// <param name="changeCurrentState">Indicates if we need to change the current visibility mode</param>
        public override void ChangeVisibilityMode(bool setVisible, bool changeDisplayContext, bool hierarchyChangeNow,
            bool saveChanges = true, bool propagate = true, bool changeCurrentState = true)
        {
            // The import item is called only when there is no representation yet, or when the
            // representation's visibility differs from the request.
            if (changeDisplayContext)
            {
                //Avoid crashes when we already have the good visibility
                if (!Representation || Representation.IsVisible != setVisible)
                {
                    ImportItem.SetItemVisible(Item, setVisible, hierarchyChangeNow);
                }
            }

            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        // Children are told not to change their display context. They always
                        // propagate further down and follow this call's changeCurrentState, but
                        // they never save.
                        childState.ChangeVisibilityModeFromPropagation(setVisible, false, hierarchyChangeNow, true,
                            changeCurrentState);
                    }
                }
            }

            if (changeCurrentState)
            {
                VsItemState newState = GetCurrentStateWithTransformUpdate();
                // Visibility is stored as the byte 1 for visible and 0 for hidden.
                newState.Visibility = setVisible ? (byte) 1 : (byte) 0;
                ChangeCurrentState(newState, saveChanges);
            }
        }

        /// <summary>
        /// Same steps as ChangeVisibilityMode for a group reached by propagation. It commits
        /// without applying and has no saveChanges parameter.
        /// </summary>
        public override void ChangeVisibilityModeFromPropagation(bool setVisible, bool changeDisplayContext,
            bool hierarchyChangeNow, bool propagate = true, bool changeCurrentState = true)
        {
            if (changeDisplayContext)
            {
                if (!Representation || Representation.IsVisible != setVisible)
                {
                    ImportItem.SetItemVisible(Item, setVisible, hierarchyChangeNow);
                }
            }

            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.ChangeVisibilityModeFromPropagation(setVisible, false, hierarchyChangeNow, true,
                            changeCurrentState);
                    }
                }
            }

            if (changeCurrentState)
            {
                VsItemState newState = GetCurrentStateWithTransformUpdate();
                newState.Visibility = setVisible ? (byte) 1 : (byte) 0;
                ChangeCurrentStateWithoutApplying(newState);
            }
        }

        /// <summary>
        /// Unlike the other visibility methods, this one skips the representation check, so the
        /// import item is always called when changeDisplayContext is true. No state is recorded;
        /// the revert methods use it to restore what is displayed.
        /// </summary>
        public override void ChangeVisibilityModeWithoutChangingState(bool setVisible, bool changeDisplayContext,
            bool hierarchyChangeNow, bool propagate = true)
        {
            if (changeDisplayContext)
            {
                ImportItem.SetItemVisible(Item, setVisible, hierarchyChangeNow);
            }

            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.ChangeVisibilityModeWithoutChangingState(setVisible, false, hierarchyChangeNow,
                            true);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as ChangeVisibilityMode, using collision flags: the import item is called
        /// only when the representation is missing or differs.
        /// </summary>
        public override void ChangeCollisionMode(bool setCollision, bool changeDisplayContext,
            bool saveChanges = true, bool propagate = true, bool changeCurrentState = true)
        {
            if (changeDisplayContext)
            {
                //Avoid crashes when we already have the good visibility
                if (!Representation || Representation.IsCollidable != setCollision)
                {
                    ImportItem.SetItemCollision(Item, setCollision);
                }
            }

            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.ChangeCollisionModeFromPropagation(setCollision, false, true,
                            changeCurrentState);
                    }
                }
            }

            if (changeCurrentState)
            {
                VsItemState newState = GetCurrentStateWithTransformUpdate();
                // Collision is stored as the byte 1 for on and 0 for off.
                newState.Collision = setCollision ? (byte) 1 : (byte) 0;
                ChangeCurrentState(newState, saveChanges);
            }
        }

        /// <summary>
        /// Collision variant for a group reached by propagation. It commits without applying.
        /// </summary>
        public override void ChangeCollisionModeFromPropagation(bool setCollision, bool changeDisplayContext,
            bool propagate = true, bool changeCurrentState = true)
        {
            if (changeDisplayContext)
            {
                if (!Representation || Representation.IsCollidable != setCollision)
                {
                    ImportItem.SetItemCollision(Item, setCollision);
                }
            }

            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.ChangeCollisionModeFromPropagation(setCollision, false, true,
                            changeCurrentState);
                    }
                }
            }

            if (changeCurrentState)
            {
                VsItemState newState = GetCurrentStateWithTransformUpdate();
                newState.Collision = setCollision ? (byte) 1 : (byte) 0;
                ChangeCurrentStateWithoutApplying(newState);
            }
        }

        /// <summary>
        /// The import item is always called when changeDisplayContext is true. No state is
        /// recorded.
        /// </summary>
        public override void ChangeCollisionModeWithoutChangingState(bool setCollision, bool changeDisplayContext,
            bool propagate = true)
        {
            if (changeDisplayContext)
            {
                ImportItem.SetItemCollision(Item, setCollision);
            }

            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.ChangeCollisionModeWithoutChangingState(setCollision, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gravity only passes through the group. changeDisplayContext and saveChanges are ignored,
        /// and the group records no gravity state of its own.
        /// </summary>
        public override void ChangeGravityMode(bool setGravity, bool changeDisplayContext, bool saveChanges = true,
            bool propagate = true, bool changeCurrentState = true)
        {
            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.ChangeGravityModeFromPropagation(setGravity, false, true, changeCurrentState);
                    }
                }
            }
        }

        public override void ChangeGravityModeFromPropagation(bool setGravity, bool changeDisplayContext,
            bool propagate = true, bool changeCurrentState = true)
        {
            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.ChangeGravityModeFromPropagation(setGravity, false, true, changeCurrentState);
                    }
                }
            }
        }

        public override void ChangeGravityModeWithoutChangingState(bool setGravity, bool changeDisplayContext,
            bool propagate = true)
        {
            if (propagate)
            {
                int indexOfLastChild = transform.childCount - 1;
                for (int i = 0; i <= indexOfLastChild; i++)
                {
                    ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                    if (childState)
                    {
                        childState.ChangeGravityModeWithoutChangingState(setGravity, false, true);
                    }
                }
            }
        }

        public override void EnableEdition(bool isEdit)
        {
            // Sets the group's own edit flag, then the flag of every descendant that has a
            // ModelInfo.
            IsBeingEdited = isEdit;

            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.EnableEdition(isEdit);
                }
            }
        }

        /// <summary>
        /// Replaces InitialBounds without moving the group or its children.
        /// </summary>
        public void SetBounds(Bounds bounds)
        {
            InitialBounds = bounds;
        }

        /// <summary>
        /// Merges the children's current bounds, skipping any child that returns default. Example:
        /// bounds of size 2 at x=0 and x=4 give center x=2 and size (6,2,2). A group with no
        /// contributing child returns default bounds.
        /// </summary>
        public override Bounds GetCurrentBounds()
        {
            Bounds result = new Bounds();

            int childCount = transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (!childState) continue;
                Bounds childBounds = childState.GetCurrentBounds();
                if (childBounds == default) continue;
                if (result == default)
                {
                    result = childBounds;
                    continue;
                }

                result.Encapsulate(childBounds);
            }

            return result;
        }

        public Bounds CalculateInitialBounds()
        {
            // Unlike GetCurrentBounds, this collects every active Model3DInfo at any depth,
            // including one on this object itself, and reads its renderer bounds directly.
            Model3DInfo[] children = transform.GetComponentsInChildren<Model3DInfo>();
            if (children.IsNullOrEmpty())
            {
                // With no Model3DInfo found, an error is logged and default bounds are returned.
                Debug.LogError($"{GROUP_DEBUG_TAG} Error on recalculating initialState");
                return default;
            }

            Bounds initialBounds = children[0].Renderer.bounds;
            int childrenLength = children.Length;
            for (int i = 1; i < childrenLength; i++)
            {
                initialBounds.Encapsulate(children[i].Renderer.bounds);
            }

            return initialBounds;
        }
    

        /// <summary>
        /// Restoring the original material only reaches the children.
        /// </summary>
        public override void TryChangeMaterialToOriginal()
        {
            int indexOfLastChild = transform.childCount - 1;
            for (int i = 0; i <= indexOfLastChild; i++)
            {
                ModelInfo childState = transform.GetChild(i).GetComponent<ModelInfo>();
                if (childState)
                {
                    childState.TryChangeMaterialToOriginal();
                }
            }
        }

        // The infobulle shows a group with what its RvDEItemGroup tells of itself.
        public override string GetName() => m_group != null ? m_group.GetName() : name;
        /// <summary>
        /// Before Initialize sets m_group, each getter returns a fresh empty list or an empty
        /// string, so callers never get null.
        /// </summary>
        public override List<(string, string)> GetStandardInfo() => m_group != null ? m_group.GetStandardInfo() : new List<(string, string)>();
        public override List<(string, string)> GetStandardAttributes() => m_group != null ? m_group.GetStandardAttributes() : new List<(string, string)>();
        public override string GetAdvancedInfo() => m_group != null ? m_group.GetAdvancedInfo() : "";
        public override List<(string, string)> GetAdvancedAttributes() => m_group != null ? m_group.GetAdvancedAttributes() : new List<(string, string)>();
        public override string GetComments() => m_group != null ? m_group.GetComments() : "";
        public override string GetGroupName() => m_group != null ? m_group.GetGroupName() : "";
        /// <summary>
        /// The header is fixed text and the description is always empty, whatever the group holds.
        /// </summary>
        public override string GetHeader() => " Informations Groupe";
        public override string GetDescription() => "";
    }
}
