/*
 * Manages one segmentation volume in the scene: a sphere, box or cylinder envelope that copies the
 * triangles of overlapping 3D models into per-import-item group objects, and asks the point-cloud
 * manager for a separate scoring context clipped to the same region. Model3DSegmentation finds hit
 * colliders with a physics overlap query and then runs a time-sliced coroutine that cuts each hit
 * mesh through DuplicateOneOverlapObject and CutObject. CloudSegmentation first checks that
 * displayed octree nodes lie inside, then creates the context and waits in a coroutine for it to
 * fill. Edits are mirrored into the VsDeSegmentationItem record and pushed to the session manager
 * through SaveChange, and Initialize rebuilds both kinds of segmentation from that record when it
 * comes from the database. The display types none, isolation and exclusion are coordinated across
 * all instances through a static isolation counter and static events, which toggle the main
 * octree, 3D visibility and each item's content.
 */
#nullable enable                      // Tell the compiler we intend to use nullable annotations
#pragma warning disable CS8632        // Suppress the "annotation inside #nullable disabled warning"
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.AbstractClasses;
using Script.General;
using Script.General.Managers;
using Script.Interaction;
using Script.Interaction.SelectionSystem;
using Script.Interaction.Tools;
using Script.Interaction.UI;
using Script.Interfaces;
using Script.PointCloudDisplay;
using Script.PointCloudDisplay.Context;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;

namespace Script.Segmentation {
    public class SegmentationItemBehaviour : MonoBehaviour, IItemVignettable {
        /// <summary>
        /// The data type tells Initialize which restore branches to run on reload: Model3D enters
        /// the model branch, Cloud the cloud branch, and Both enters both.
        /// </summary>
        public enum SegmentationDataType { None, Cloud, Model3D, Both }
        public enum SegmentationEnvelopeType { Sphere, Cube, Cylinder }
        /// <summary>
        /// Isolation shows only isolated items' content and hides the main octree and the 3D scene;
        /// Exclusion hides this item's content; None is the normal state. Transitions are handled
        /// by the DisplayType setter and UpdateDisplayState.
        /// </summary>
        public enum SegmentationDisplayType {None, Isolation, Exclusion}

        /// <summary>
        /// Set by OnApplicationQuit and read in OnDestroy, so objects destroyed during shutdown
        /// skip the events that would reach the already torn-down octree.
        /// </summary>
        private static bool s_isQuitting;

        [SerializeField] private RescalableWithUI? m_resizable;

        /// <summary>
        /// The three envelope colliders sit on the prefab; ChangedEnvelope activates only the one
        /// matching m_envelopeType and points m_currentEnvelope at it. The cylinder is a
        /// BoxCollider, so the physics queries treat it as an oriented box, while GetVolume builds
        /// a true cylinder region for the cloud.
        /// </summary>
        [SerializeField] private SphereCollider m_sphereEnvelope;
        [SerializeField] private BoxCollider m_cubeEnvelope;
        [SerializeField] private BoxCollider m_cylinderEnvelope;

        /// <summary>
        /// Instantiated once per import item under m_visibleHolder by DuplicateOneOverlapObject;
        /// the prefab must carry a SegmentationGroupItemBehaviour, which is read from it right
        /// after instantiation.
        /// </summary>
        [SerializeField] private GameObject m_duplicatedMeshPrefab;

        /// <summary>
        /// The three holders are replaced by fresh objects on every Model3DSegmentation call;
        /// Visible and Hidden are children of the intersection holder, and the hidden one starts
        /// inactive.
        /// </summary>
        [SerializeField] private Transform m_intersectionHolder;
        [SerializeField] private Transform m_visibleHolder;
        [SerializeField] private Transform m_hiddenHolder;

        private SegmentationModelInfo m_segmentationModelInfo;
        private SegmentationEnvelopeType m_envelopeType;
        private SegmentationDisplayType m_displayType;
        private SegmentationDataType m_dataType;
        /// <summary>
        /// World-space sphere radius captured when a segmentation or a sphere reload starts.
        /// IsPointIn reads it, and it is passed to every group's Initialize, even for box and
        /// cylinder envelopes.
        /// </summary>
        private float m_radius;
        /// <summary>
        /// World position of this item at segmentation time; IsPointIn measures sphere distances
        /// from it, so it must be set before any mesh is cut.
        /// </summary>
        private Vector3 m_center;
        private IEnumerator? m_segmentationCoroutine;

        private DisplayManager m_displayManager;
        private SessionManager m_sessionManager;
        private PointCloudManager m_pointCloudManager;
        private VignetteGestionManager m_vignettesManager;

        /// <summary>
        /// One group per import item, looked up by ImportItem in DuplicateOneOverlapObject;
        /// Has3DModelSegmentation is simply a non-empty check on this list.
        /// </summary>
        private readonly List<SegmentationGroupItemBehaviour> m_models3dGroupItems = new List<SegmentationGroupItemBehaviour>();
        private Collider? m_currentEnvelope;
        private VsDeSegmentationItem? m_vsDeSegmentationItem;

        /// <summary>
        /// Shared by all instances: the number of items whose display type is currently Isolation.
        /// It is incremented and decremented only in the DisplayType setter and OnDestroy, which
        /// keeps it equal to the live count.
        /// </summary>
        private static int s_numberOfIsolation;
        /// <summary>
        /// A nullable struct: HasValue is what makes HasCloudSegmentation true. It is set by
        /// CloudSegmentation and cleared by DestroyCloudSegmentation.
        /// </summary>
        private ScoringContext? m_scoringContext;
        /// <summary>
        /// Parent of the cloud holder before a hand grab, restored on release so the cloud leaves
        /// this item's hierarchy again.
        /// </summary>
        private Transform? m_cloudParent;
        private IEnumerator? m_cloudCheckCoroutine;
        private string m_name;
        /// <summary>
        /// Counts restored segmentation states that have been applied in ApplySegmentationState;
        /// completion fires when it reaches the number of stored segmented items.
        /// </summary>
        private int m_segmentedItemsCount;
        /// <summary>
        /// Private but static, so each instance subscribes in Start and one Invoke reaches every
        /// live item.
        /// </summary>
        private static UnityAction? OnIsolation;
        /// <summary>
        /// Guards the reset of m_segmentedItemsCount in Model3DSegmentation, and is cleared when a
        /// run completes or everything is deleted.
        /// </summary>
        private bool m_isSegmentationInProgress;

        /// <summary>
        /// Cached in Start; IsPointIn divides the cut bounds by this renderer's bounds to scale the
        /// sphere radius.
        /// </summary>
        private Renderer m_sphereEnvelopeRenderer;
        
        public List<SegmentationModelVignette> ModelVignettes;
        public SegmentationCloudVignette? CloudVignette;
        public AppState.PossibleStates CurrentState;

        public UnityAction<SegmentationItemBehaviour>? OnStartItemSegmentation;
        public UnityAction<SegmentationItemBehaviour>? OnCompleteItemSegmentation;
        
        public UnityAction? OnVisibilityChange;
        public static UnityAction? OnExclusion;
        public static UnityAction? OnBackToNormal;
        public UnityAction? OnDestroyed;
        public UnityAction? OnDisplayTypeChange;

        #region Properties
        public Transform VisibleHolder => m_visibleHolder;
        public Transform HiddenHolder => m_hiddenHolder;
        public List<SegmentationGroupItemBehaviour> Models3dGroups => m_models3dGroupItems;
        /// <summary>
        /// Returns null when no envelope has been chosen yet, that is, before the first
        /// ChangedEnvelope call.
        /// </summary>
        public GameObject? CurrentEnvelope => m_currentEnvelope != null ? m_currentEnvelope.gameObject : null;
        public bool Has3DModelSegmentation => m_models3dGroupItems.Count > 0;
        public bool HasCloudSegmentation => m_scoringContext.HasValue;
        /// <summary>
        /// True when either kind of segmentation exists. UpdateDisplayState and
        /// OnBackToNormalClicked treat unsegmented items as always visible and skip isolation for
        /// them.
        /// </summary>
        public bool IsSegmented => Has3DModelSegmentation || HasCloudSegmentation;
        /// <summary>
        /// Reads the shared counter, so it answers for the whole scene, not for this item.
        /// </summary>
        public static bool IsIsolationActive => s_numberOfIsolation > 0;
        public VsDeSegmentationItem? VsDeSegmentationItem => m_vsDeSegmentationItem;
        public PointCloudHolder? CloudHolder => m_scoringContext?.Holder;

        /// <summary>
        /// The getter reports visible when either the envelope or the content is shown. The setter
        /// applies both without dispatching and then dispatches OnVisibilityChange exactly once,
        /// instead of twice.
        /// </summary>
        public bool Visible {
            get => (GetEnvelopeVisibility() || GetContentVisibility());
            set {
                SetEnvelopeVisibility(value, false);
                SetContentVisibility(value, false);
                DispatchVisibilityChange();
            }
        }

        public void DispatchVisibilityChange() { OnVisibilityChange?.Invoke(); }

        public bool Interactable {
            get {
                // Fetches the component lazily, because m_resizable may be unset after
                // serialization or after components were added elsewhere; interactable means a
                // RescalableWithUI is present.
                if (!m_resizable) m_resizable = gameObject.GetComponent<RescalableWithUI>();
                return m_resizable != null;
            }
            set {
                if (value) {
                    // Enabling adds the selection, throw and rescale components only if they are
                    // missing, so repeated sets do not stack duplicates.
                    if (!gameObject.GetComponent<DefaultSelectionnable>()) gameObject.gameObject.AddComponent<DefaultSelectionnable>();
                    VSThrowable? throwable = gameObject.GetComponent<VSThrowable>();
                    if (!throwable) throwable = gameObject.gameObject.AddComponent<VSThrowable>();
                    m_resizable = gameObject.GetComponent<RescalableWithUI>();
                    if (!m_resizable) m_resizable = gameObject.gameObject.AddComponent<RescalableWithUI>();

                    if (throwable) {
                        // Clears only the DetachFromOtherHand bit and keeps the other attachment
                        // flags of the throwable.
                        throwable.attachmentFlags &= ~Hand.AttachmentFlags.DetachFromOtherHand;

                        // Assigning new HandEvent objects drops any listeners previously wired on
                        // pick-up and detach.
                        throwable.onPickUp = new HandEvent();
                        throwable.onDetachFromHand = new HandEvent();
                        throwable.restoreOriginalParent = true;
                    }

                    // Resizing acts on the active envelope, not on the whole item, so the
                    // envelope's scale is what SaveTransform later stores as SegmentedScale.
                    if (m_resizable) m_resizable.SetResizeTarget(m_currentEnvelope.gameObject);
                } else {
                    // Disabling destroys each component that is present and clears the cached
                    // reference, so the getter then reports false.
                    VSThrowable? throwable = gameObject.GetComponent<VSThrowable>();
                    if (throwable) Destroy(throwable);

                    DefaultSelectionnable? selectionnable = gameObject.GetComponent<DefaultSelectionnable>();
                    if (selectionnable) Destroy(selectionnable);

                    RescalableWithUI? rescalable = gameObject.GetComponent<RescalableWithUI>();
                    if (rescalable) Destroy(rescalable);

                    m_resizable = null;
                }
            }
        }
        public string Name {
            get => m_name;
            set {
                m_name = value;
                gameObject.name = m_name;
            } 
        }

        /// <summary>
        /// Switching shape only swaps the active collider and the resize target; existing segmented
        /// content is not recomputed until a new segmentation run.
        /// </summary>
        public SegmentationEnvelopeType EnvelopeType {
            get => m_envelopeType;
            set {
                m_envelopeType = value;
                ChangedEnvelope();
                if (m_resizable && m_currentEnvelope) m_resizable.SetResizeTarget(m_currentEnvelope.gameObject);
            }
        }

        /// <summary>
        /// Writes the value into the record as well as the field, so m_vsDeSegmentationItem must
        /// already be set by Initialize, and the change is then saved to the session.
        /// </summary>
        public SegmentationDataType DataType {
            get => m_dataType;
            set {
                m_dataType = m_vsDeSegmentationItem.DataType = value;
                SaveChange();
            }
        }
        
        /// <summary>
        /// The counter is touched only when the value actually changes. Example: None to Isolation
        /// adds 1; Isolation to Exclusion or None subtracts 1; Exclusion to None leaves it
        /// unchanged.
        /// </summary>
        public SegmentationDisplayType DisplayType {
            get => m_displayType;
            set {
                var previous = m_displayType;
                if (value != m_displayType) {
                    switch (value) {
                        case SegmentationDisplayType.Isolation: s_numberOfIsolation++; break;
                        case SegmentationDisplayType.None or SegmentationDisplayType.Exclusion: {
                            if (m_displayType == SegmentationDisplayType.Isolation) s_numberOfIsolation--;
                        }
                            break;
                    }
                }

                // The record, the session save, the display refresh and the change event all run
                // even when the value is unchanged; the previous type is passed so
                // UpdateDisplayState knows whether an isolation just ended.
                m_displayType = m_vsDeSegmentationItem.DisplayType = value;
                SaveChange();
                UpdateDisplayState(previous);
                OnDisplayTypeChange?.Invoke();
            }
        }
        #endregion

        #region Unity Callbacks
        /// <summary>
        /// Manager references are taken in Awake so that Initialize, which may run before Start,
        /// can already use them.
        /// </summary>
        private void Awake() {
            GlobalManager global = GlobalManager.Instance;
            m_displayManager = global.DisplayManager;
            m_sessionManager = global.SessionManager;
            m_pointCloudManager = global.PointcloudManager;
            m_vignettesManager = global.VignetteGestionManager;
        }
        
        /// <summary>
        /// Start caches the sphere renderer, activates the envelope and subscribes this instance to
        /// the shared isolation, exclusion and back-to-normal events.
        /// </summary>
        private void Start() {
            m_sphereEnvelopeRenderer = m_sphereEnvelope.GetComponent<Renderer>();
            ChangedEnvelope();
            // Exclusion and back-to-normal both run the same handler, because each item recomputes
            // its own visibility from its display type and the shared counter.
            OnIsolation += OnIsolationClicked;
            OnBackToNormal += OnBackToNormalClicked;
            OnExclusion += OnBackToNormalClicked;
        }

        /// <summary>
        /// Persists the last transform before teardown, then resets the global clip shader keywords
        /// to CLIP_NONE. These keywords are global, so destroying any item turns clipping off for
        /// every shader.
        /// </summary>
        private void OnDestroy() {
            SaveTransform();
            Shader.DisableKeyword("CLIP_BOX");
            Shader.DisableKeyword("CLIP_SPHERE");
            Shader.DisableKeyword("CLIP_CYLINDER");
            Shader.EnableKeyword("CLIP_NONE");

            // Unsubscribing before OnBackToNormal is invoked below means the remaining items
            // refresh themselves without calling back into this dying one.
            OnIsolation -= OnIsolationClicked;
            OnBackToNormal -= OnBackToNormalClicked;
            OnExclusion -= OnBackToNormalClicked;

            // Keeps the shared counter in step when an isolated item disappears without going
            // through the DisplayType setter.
            if (m_displayType == SegmentationDisplayType.Isolation) s_numberOfIsolation--;

            // if destroyed with application quit, don't trigger events touching the octree that was already destroyed
            if (s_isQuitting) return;
            
            // Lets the remaining items recompute their visibility against the updated counter,
            // then informs this item's own listeners.
            OnBackToNormal?.Invoke();
            OnDestroyed?.Invoke();
        }

        private void OnApplicationQuit() { s_isQuitting = true; }
        #endregion

        #region Edit Updates
        /// <summary>
        /// While held, the cloud holder is reparented under this item so the segmented cloud moves
        /// with the hand; its previous parent is remembered for release.
        /// </summary>
        public void OnAttachedToHand(Hand hand) {
            if (!HasCloudSegmentation) return;
            m_cloudParent = CloudHolder?.Main.parent;
            CloudHolder?.Main.SetParent(transform);
        }
        
        /// <summary>
        /// Puts the cloud back under the parent saved at pick-up; it stays where the hand left it
        /// in world space.
        /// </summary>
        public void OnDetachedFromHand(Hand hand) {
            if (!HasCloudSegmentation) return;
            CloudHolder?.Main.SetParent(m_cloudParent);
        }

        /// <summary>
        /// Stores the world position and rotation, the lossy scale of the item, and the lossy scale
        /// of the active envelope as SegmentedScale, then saves. Nothing is written before
        /// Initialize has assigned the record.
        /// </summary>
        public void SaveTransform() {
            if (m_vsDeSegmentationItem != null) {
                m_vsDeSegmentationItem.Position = transform.position;
                m_vsDeSegmentationItem.Rotation = transform.rotation;
                m_vsDeSegmentationItem.Scale = transform.lossyScale;
                m_vsDeSegmentationItem.SegmentedScale = m_currentEnvelope.transform.lossyScale;
                SaveChange();
            }
        }

        /// <summary>
        /// Every edit path funnels through here as a CHANGE action for the record; the
        /// null-forgiving operator assumes Initialize has run.
        /// </summary>
        public void SaveChange() { m_sessionManager.OnEditableUpdateSegmentation(m_vsDeSegmentationItem!, SessionManager.ActionType.CHANGE, true); }
        #endregion

        #region Setup
        /// <summary>
        /// Must be called once after instantiation and before any setter that writes to the record.
        /// Database items restore the transform and envelope scale and replay the segmentation; new
        /// items seed the record and register it with the session as an ADD.
        /// </summary>
        public void Initialize(VsDeSegmentationItem data, bool isFromDataBase = false) {
            m_vsDeSegmentationItem = data;

            m_segmentationModelInfo = this.gameObject.AddComponent<SegmentationModelInfo>();
            m_segmentationModelInfo.Item = m_vsDeSegmentationItem;

            Name = m_vsDeSegmentationItem.Name;
            m_envelopeType = m_vsDeSegmentationItem.EnvelopeType;
            // A stored Isolation is loaded as None because the field is written directly here and
            // would bypass the shared counter; the item comes back non-isolated.
            m_displayType = m_vsDeSegmentationItem.DisplayType == SegmentationDisplayType.Isolation
                ? SegmentationDisplayType.None
                : m_vsDeSegmentationItem.DisplayType;
            m_dataType = m_vsDeSegmentationItem.DataType;

            ChangedEnvelope();

            if (isFromDataBase) {
                // The stored application state is an integer in the record and is cast back to the
                // enum.
                CurrentState = (AppState.PossibleStates) m_vsDeSegmentationItem.AppState;
                transform.position = m_vsDeSegmentationItem.Position;
                transform.rotation = m_vsDeSegmentationItem.Rotation;
                transform.localScale = m_vsDeSegmentationItem.Scale;

                // Rebuilds the envelope's local scale so that its world scale equals the stored
                // SegmentedScale. Example: local scale 1, lossy scale 2 after the parent scale is
                // applied, stored scale 4 gives a local scale of 1×4/2 = 2, and the resulting
                // lossy scale is 4.
                Vector3 originalScale = m_currentEnvelope.transform.localScale;
                Vector3 prefabScale = m_currentEnvelope.transform.lossyScale;
                originalScale.Scale(m_vsDeSegmentationItem.SegmentedScale);
                m_currentEnvelope.transform.localScale = new Vector3(originalScale.x / prefabScale.x,
                                                                    originalScale.y / prefabScale.y,
                                                                    originalScale.z / prefabScale.z);
                
                // Only the sphere needs m_center and m_radius before cutting, because IsPointIn
                // uses them for sphere envelopes.
                if (m_envelopeType == SegmentationEnvelopeType.Sphere) {
                    m_center = transform.position;
                    m_radius = m_sphereEnvelope.radius * m_sphereEnvelope.transform.lossyScale.x;
                }

                // Segmented is stored as a byte flag; 1 means the saved record holds results to
                // rebuild.
                if (m_vsDeSegmentationItem.Segmented == 1) {
                    // 3D Model Segmentation
                    switch (m_vsDeSegmentationItem.DataType) {
                        case SegmentationDataType.Model3D:
                        case SegmentationDataType.Both: {
                            // Each saved state names an import item and a model inside it; the
                            // restore waits, per state, for that model's display context before
                            // cutting.
                            foreach (SegmentationState state in m_vsDeSegmentationItem.SegmentedItems) {
                                VsImportItem? item = m_sessionManager.GetGlobalImportItemByUuid(state.ImportItemId);
                                if (item != null) {
                                    // this is due to the coroutine that makes the display context upon first display.
                                    // if the display context is created, no need to wait for it to be finished to apply the module
                                    if (item.GetVsDisplayContextFromInnerFileId(state.ModelId) != null) {
                                        OnOriginalDisplayContextReady(item, state);
                                    }
                                    else {
                                        // The foreach variable is fresh on each iteration, so
                                        // every deferred callback keeps its own state and item.
                                        item.OnEndCreatingDisplayCtx += () => {
                                            OnOriginalDisplayContextReady(item, state);
                                        };
                                    }
                                }
                                else {
                                    Debug.Log("[SEGMENTATION] Warning : ImportItem should not be null");
                                }
                            }
                        }
                            break;
                    }

                    // Cloud Segmentation
                    switch (m_vsDeSegmentationItem.DataType) {
                        case SegmentationDataType.Cloud:
                        case SegmentationDataType.Both: {
                            // The cloud region is rebuilt at the transform that was current when
                            // the cloud was segmented; CheckCloudSegmentation later moves the item
                            // back to its saved Position and Rotation.
                            transform.position = m_vsDeSegmentationItem.SegmentedPosition;
                            transform.rotation = m_vsDeSegmentationItem.SegmentedRotation;
                            // With reload set, CloudSegmentation skips its overlap check and
                            // returns true, starting the wait coroutine; completion is raised here
                            // only if it returns false.
                            if (!CloudSegmentation(GetVolume(), true)) OnCompleteItemSegmentation?.Invoke(this);
                        }
                            break;
                    }
                }
            }
            else {
                // New item: its initial placement goes into the record before the ADD is sent, so
                // the session stores a complete record.
                m_vsDeSegmentationItem.Position = transform.position;
                m_vsDeSegmentationItem.Rotation = transform.rotation;
                m_vsDeSegmentationItem.Scale = transform.localScale;
                m_sessionManager.OnEditableUpdateSegmentation(m_vsDeSegmentationItem, SessionManager.ActionType.ADD, true);
                CurrentState = AppState.GetApplicationMode();
            }

            // Registration with the segmentation manager happens last, once the record and
            // envelope are in place.
            SegmentationManager.Instance.AddSegmentationItem(this);
        }

        /// <summary>
        /// Restoring one saved model needs two display contexts: the original one receives the
        /// segmented appearance, and a forced-mesh duplicate of the same item supplies the mesh
        /// that is cut and then destroyed.
        /// </summary>
        private void OnOriginalDisplayContextReady(VsImportItem importItem, SegmentationState state) {
            VSDisplayContext originalDisplayContext = importItem.GetVsDisplayContextFromInnerFileId(state.ModelId);
            // If the original object is not displayed yet, the appearance is applied on its first
            // display instead of right away.
            if (originalDisplayContext.Object != null)
                OnDisplayContextItemReady(originalDisplayContext, state);
            else
                originalDisplayContext.AddOnDisplayOnce(go => OnDisplayContextItemReady(originalDisplayContext, state));
            // Without an RvDEItem target no duplicate can be built; the appearance step above has
            // still been applied or queued.
            if (originalDisplayContext.target is not RvDEItem pointedItem) {
                Debug.Log("[SEGMENTATION] Warning : originalDisplayContext.target should not be null");
                return;
            }

            // A separate context that forces mesh creation, so the cut reads real mesh data even
            // when the original display does not provide it.
            VSDisplayContext duplicatedDisplayContext = new VSDisplayContext(pointedItem, VSDisplayContext.DisplayType._ForceMeshCreation, null);
            duplicatedDisplayContext.AddOnDisplayOnce(go => ApplySegmentationState(go, state, importItem, originalDisplayContext));
            m_displayManager.DisplayAsync(duplicatedDisplayContext, false);
        }

        /// <summary>
        /// Adds a SegmentedModel3dBehaviour to the displayed original and applies this item's saved
        /// transform and envelope scale to its appearance.
        /// </summary>
        private void OnDisplayContextItemReady(VSDisplayContext originalDisplayContext, SegmentationState state) {
            SegmentedModel3dBehaviour maskBehaviour = originalDisplayContext.Object.AddComponent<SegmentedModel3dBehaviour>();
            maskBehaviour.Initialize();
            maskBehaviour.ApplySegmentedAppearance(this, state.Position, state.Rotation, state.Scale, m_vsDeSegmentationItem.SegmentedScale);
        }

        /// <summary>
        /// Places the freshly displayed duplicate under this item with the saved local transform,
        /// so its vertices land where they were at save time before the cut tests them in world
        /// space.
        /// </summary>
        private void ApplySegmentationState(GameObject go, SegmentationState state, VsImportItem importItem, VSDisplayContext originalDisplayContext) {
            go.transform.parent = transform;
            go.transform.localPosition = state.Position;
            go.transform.localRotation = state.Rotation;
            go.transform.localScale = state.Scale;

            Model3DInfo duplicatedModel3DInfo = go.GetComponent<Model3DInfo>();

            // The envelope's renderer bounds are the initial cut bounds, the same input that
            // Model3DSegmentation uses for a live run.
            Bounds envelopeBounds = m_currentEnvelope.GetComponent<MeshRenderer>().bounds;
            // Several segmentation items may mark the same original object; the one that contains
            // this item is chosen.
            SegmentedModel3dBehaviour? segmentedModel3dBehaviour = originalDisplayContext.Object.GetComponents<SegmentedModel3dBehaviour>()
                                                                                      .FirstOrDefault(segmentedModel3d => segmentedModel3d.ContainsItem(this));
            // When no matching behaviour is found, the duplicate is kept and the counter is not
            // advanced, so completion is not raised for that state.
            if (segmentedModel3dBehaviour) {
                segmentedModel3dBehaviour.RegisterAsSegmentation(DuplicateOneOverlapObject(duplicatedModel3DInfo, envelopeBounds, importItem, state));
                if (!m_models3dGroupItems.Contains(segmentedModel3dBehaviour.SegmentationGroupItem)) {
                    // The restored path adds the group and requests its vignette here, because
                    // DuplicateOneOverlapObject does not add groups to the list when an override
                    // import item is given.
                    m_vignettesManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.SegmentationModel, null,  segmentedModel3dBehaviour.SegmentationGroupItem);
                    m_models3dGroupItems.Add(segmentedModel3dBehaviour.SegmentationGroupItem);
                }

                // Completion fires once per restore, after the last state. Example: with three
                // saved states, the third applied call raises the counter to 3 and invokes
                // OnCompleteItemSegmentation.
                if (++m_segmentedItemsCount == m_vsDeSegmentationItem.SegmentedItems.Count()) {
                    m_isSegmentationInProgress = false;
                    OnCompleteItemSegmentation?.Invoke(this);
                }

                // The duplicate was only a source for CutObject; the cut mesh lives in the group's
                // child, so the duplicate is removed.
                Destroy(go);
            }
        }

        /// <summary>
        /// Applies the current display type to the main octree, the 3D scene and each item's
        /// content, using the previous type to tell whether an isolation just ended.
        /// </summary>
        public void UpdateDisplayState(SegmentationDisplayType previous) {
            // Null when no main point-cloud context exists; each SetActive below is then skipped.
            GameObject? octreeHolder = m_pointCloudManager.MainOctreeContext?.ScoringContext.Holder.Main.gameObject;
            // An exclusion on an unsegmented item matches no branch and changes nothing.
            if (m_displayType == SegmentationDisplayType.Exclusion && IsSegmented) {
                // The main octree is shown only when no item anywhere is isolated.
                octreeHolder?.SetActive(s_numberOfIsolation == 0);
                // Leaving isolation restores 3D visibility and broadcasts, so every item
                // recomputes; otherwise only this item refreshes itself.
                if (previous == SegmentationDisplayType.Isolation) {
                    m_displayManager.Set3dVisibility(true);
                    OnExclusion?.Invoke();
                }
                else
                    OnBackToNormalClicked();
            }
            else if (m_displayType == SegmentationDisplayType.None) {
                octreeHolder?.SetActive(s_numberOfIsolation == 0);
                if (previous == SegmentationDisplayType.Isolation) {
                    m_displayManager.Set3dVisibility(true);
                    OnBackToNormal?.Invoke();
                }
                else
                    OnBackToNormalClicked();
            }
            else if (m_displayType == SegmentationDisplayType.Isolation) {
                if (IsSegmented) {
                    // Isolation hides the main octree only when this item has a cloud, always
                    // hides the 3D scene, and then lets every item decide through
                    // OnIsolationClicked.
                    if (HasCloudSegmentation) octreeHolder?.SetActive(false);
                    m_displayManager.Set3dVisibility(false);
                    OnIsolation?.Invoke();
                }
            }
        }

        /// <summary>
        /// Raised through OnIsolation: only isolated items keep their content visible.
        /// </summary>
        private void OnIsolationClicked() {
            bool visible = m_displayType == SegmentationDisplayType.Isolation;
            SetContentVisibility(visible, true);
        }

        private void OnBackToNormalClicked() {
            // Unsegmented items are always shown. Example: A isolated and B None, counter 1: B is
            // hidden and A is shown; when A returns to None, the counter is 0 and both are shown.
            // A segmented item in Exclusion always comes out hidden.
            bool visible = IsSegmented ? (m_displayType == SegmentationDisplayType.None && s_numberOfIsolation == 0) || (s_numberOfIsolation > 0 && m_displayType == SegmentationDisplayType.Isolation) : true;
            SetContentVisibility(visible, true);
        }

        /// <summary>
        /// Exactly one envelope is active after this call, and m_currentEnvelope tracks it; the
        /// other methods dereference m_currentEnvelope assuming this has run.
        /// </summary>
        private void ChangedEnvelope() {
            switch (m_envelopeType) {
                case SegmentationEnvelopeType.Sphere:
                    m_sphereEnvelope.gameObject.SetActive(true);
                    m_cubeEnvelope.gameObject.SetActive(false);
                    m_cylinderEnvelope.gameObject.SetActive(false);
                    m_currentEnvelope = m_sphereEnvelope;
                    break;
                case SegmentationEnvelopeType.Cube:
                    m_sphereEnvelope.gameObject.SetActive(false);
                    m_cubeEnvelope.gameObject.SetActive(true);
                    m_cylinderEnvelope.gameObject.SetActive(false);
                    m_currentEnvelope = m_cubeEnvelope;
                    break;
                case SegmentationEnvelopeType.Cylinder:
                    m_sphereEnvelope.gameObject.SetActive(false);
                    m_cubeEnvelope.gameObject.SetActive(false);
                    m_cylinderEnvelope.gameObject.SetActive(true);
                    m_currentEnvelope = m_cylinderEnvelope;
                    break;
                // Guards against values cast from stored data that match no declared shape.
                default: throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region Visibility
        /// <summary>
        /// Content counts as visible if the cloud holder is active in the hierarchy or the visible
        /// holder has any children; a parent deactivated elsewhere makes the cloud report hidden.
        /// </summary>
        public bool GetContentVisibility() {
            if (HasCloudSegmentation && CloudHolder.Main.gameObject.activeInHierarchy) return true;
            if (Has3DModelSegmentation && m_visibleHolder.childCount > 0) return true;
            return false;
        }

        /// <summary>
        /// Shows or hides every 3D group and the cloud, then saves. The early return covers the
        /// case where the visible holder has already been destroyed, such as during teardown.
        /// </summary>
        public void SetContentVisibility(bool value, bool dispatchVisibilityChange = true) {
            if (!m_visibleHolder) return;
            
            if (Has3DModelSegmentation) foreach (var group in m_models3dGroupItems) group.Display(value);
            if (HasCloudSegmentation) SetCloudVisibility(value);
            
            if (dispatchVisibilityChange) DispatchVisibilityChange();

            SaveChange();
        }

        /// <summary>
        /// Reads the cloud holder directly, so it must only be called when a cloud segmentation
        /// exists.
        /// </summary>
        public bool GetCloudVisibility() { return CloudHolder.Main.gameObject.activeInHierarchy; }

        /// <summary>
        /// Also records the cloud visibility as a byte flag, 1 or 0, in the record and saves it.
        /// </summary>
        public void SetCloudVisibility(bool value) {
            CloudHolder?.Main.gameObject.SetActive(value);
            m_vsDeSegmentationItem.CloudVisible = (byte) (value ? 1 : 0);
            SaveChange();
        }

        /// <summary>
        /// Uses activeInHierarchy, so an envelope under an inactive parent reads as hidden.
        /// </summary>
        public bool GetEnvelopeVisibility() { return m_currentEnvelope.gameObject.activeInHierarchy; }

        /// <summary>
        /// The record keeps the envelope flag as a byte, and the change event is optional so that
        /// the Visible setter can batch it.
        /// </summary>
        public void SetEnvelopeVisibility(bool value, bool dispatchVisibilityChange = true) {
            m_currentEnvelope.gameObject.SetActive(value);
            m_vsDeSegmentationItem.EnvelopeVisible = (byte) (value ? 1 : 0);
            if (dispatchVisibilityChange) DispatchVisibilityChange();
            SaveChange();
        }
        
        /// <summary>
        /// Both shows both holders, HiddenOnly shows only the hidden one, and any other mode shows
        /// only the visible one; each group then applies the same mode to its own children.
        /// </summary>
        public void SetVisibilityMode(UserManager.Visibility visibility) {
            if (visibility == UserManager.Visibility.Both) {
                VisibleHolder.gameObject.SetActive(true);
                HiddenHolder.gameObject.SetActive(true);
            }
            else if (visibility == UserManager.Visibility.HiddenOnly) {
                VisibleHolder.gameObject.SetActive(false);
                HiddenHolder.gameObject.SetActive(true);
            }
            else {
                VisibleHolder.gameObject.SetActive(true);
                HiddenHolder.gameObject.SetActive(false);
            }

            foreach (SegmentationGroupItemBehaviour group in Models3dGroups) {
                group.SetVisibilityMode(visibility);
            }
        }
        #endregion

        #region Segmentation
        /// <summary>
        /// Returns false without starting anything when there is no main octree or no qualifying
        /// node inside the envelope. With reload set, the check is skipped and the stored record
        /// fields are left untouched.
        /// </summary>
        public bool CloudSegmentation(IRvRegion volume, bool reload = false) {
            if (!reload) {
                if (m_pointCloudManager.MainOctreeContext == null) return false;

                Transform parent = m_pointCloudManager.MainOctreeContext.ScoringContext.Holder.Main;
                // True when the octree holder was inactive; it is switched on for the query,
                // because inactive colliders are not found, and switched back off afterwards.
                bool wasActive = !parent.gameObject.activeInHierarchy;
                parent.gameObject.SetActive(true);

                // At most 100 colliders are kept, which is enough because only one matching node
                // is needed.
                Collider[] overlappingGoBuffer = new Collider[100];
                int countHit = 0;
                // Only colliders on the displayed-octree layer count, and triggers are included in
                // the query.
                int mask = LayerMask.GetMask("Octree Displayed");

                switch (m_envelopeType) {
                    case SegmentationEnvelopeType.Sphere:
                        countHit = Physics.OverlapSphereNonAlloc(m_sphereEnvelope.transform.position, m_sphereEnvelope.radius * m_sphereEnvelope.transform.lossyScale.x, 
                                                                overlappingGoBuffer, mask, QueryTriggerInteraction.Collide);
                        break;
                    case SegmentationEnvelopeType.Cube:
                        countHit = Physics.OverlapBoxNonAlloc(m_cubeEnvelope.transform.position, m_cubeEnvelope.transform.lossyScale * 0.5f, overlappingGoBuffer, m_cubeEnvelope.transform.rotation, mask,
                                                             QueryTriggerInteraction.Collide);
                        break;
                    case SegmentationEnvelopeType.Cylinder:
                        countHit = Physics.OverlapBoxNonAlloc(m_cylinderEnvelope.transform.position, m_cylinderEnvelope.transform.lossyScale * 0.5f, overlappingGoBuffer, m_cylinderEnvelope.transform.rotation,
                                                             mask, QueryTriggerInteraction.Collide);
                        break;
                }

                bool hasRemainingPoints = false;
                if (countHit > 0) {
                    Array.Resize(ref overlappingGoBuffer, countHit);
                    // A hit counts only if it belongs to the main scoring context and is not the
                    // root node, so a query that touches nothing but the root means no points and
                    // the method returns false.
                    hasRemainingPoints = overlappingGoBuffer
                                         .Select(c => c.GetComponent<VSOctreeNodeBehaviour>().NodeContext)
                                         .Where(c => c.GetOctreeContext().ScoringContext.Type == ScoringContext.ScoringContextType.Main)
                                         .Where(c => c.GetNode() != c.GetOctreeContext().GetRoot().GetNode())
                                         .ToArray()
                                         .Length != 0;
                }

                // The holder's previous inactive state is restored before any early return.
                if (wasActive) parent.gameObject.SetActive(false);
                if (!hasRemainingPoints) return false;
            }

            // Start is announced only after the check has passed, so a false return never raises
            // OnStartItemSegmentation.
            OnStartItemSegmentation?.Invoke(this);
            // The new context is built from the region given by the caller, usually GetVolume, and
            // holds the segmented cloud apart from the main one.
            ScoringContext newScoringContext = m_pointCloudManager.CreateOctreeContext(volume, ScoringContext.ScoringContextType.Segmentation);
            m_scoringContext = newScoringContext;
            // Only a fresh run writes the segmented transform and flag; a reload keeps the saved
            // values it was built from.
            if (!reload) {
                m_vsDeSegmentationItem.SegmentedPosition = transform.position;
                m_vsDeSegmentationItem.SegmentedRotation = transform.rotation;
                m_vsDeSegmentationItem.SegmentedScale = m_currentEnvelope.transform.lossyScale;
                m_vsDeSegmentationItem.Segmented = 1;
            }

            // A cloud vignette is requested for every run, reloads included.
            m_vignettesManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.SegmentationCloud, null, new SegmentationCloudItem(this, newScoringContext));

            // Starting a new wait cancels any earlier one, so only the latest context raises
            // completion.
            if (m_cloudCheckCoroutine != null) StopCoroutine(m_cloudCheckCoroutine);
            m_cloudCheckCoroutine = CheckCloudSegmentation(reload);
            StartCoroutine(m_cloudCheckCoroutine);
            return true;
        }
        
        /// <summary>
        /// Builds the region for the active envelope from its world transform; calling it also
        /// deletes the first segmentation tooltip found that belongs to this item.
        /// </summary>
        public IRvRegion GetVolume() {
            // The virtual region balise would cause unintended hit for current region (replacing points if more recent)
            SegmentationTooltip3D[] tooltip3Ds = FindObjectsOfType<SegmentationTooltip3D>().Where(t => t.SegmentationItem == this).ToArray();
            if (tooltip3Ds.Length != 0) tooltip3Ds.First().DeleteTooltip();

            if (m_envelopeType == SegmentationEnvelopeType.Cylinder) {
                Transform envelopeTransform = m_cylinderEnvelope.transform;
                Vector3 scale = envelopeTransform.lossyScale;
                // Example: an envelope lossy scale of (1, 2, 3) gives radius 1, height 3, and an
                // axis along the envelope's forward direction.
                return new RvCylinder(envelopeTransform.position,
                                     radius: scale.y * 0.5f,
                                     direction: envelopeTransform.forward,
                                     height: scale.z);
            }

            // The cube region carries the full world-to-local matrix, so the box's position,
            // rotation and size all come from the envelope transform.
            if (m_envelopeType == SegmentationEnvelopeType.Cube) return new RvCube(m_cubeEnvelope.transform.worldToLocalMatrix);

            if (m_envelopeType == SegmentationEnvelopeType.Sphere) {
                Transform sphereEnvelopeTransform = m_sphereEnvelope.transform;
                // Uses the collider radius times the x lossy scale, the same radius as the overlap
                // query, so the cloud and the physics test agree on a uniformly scaled sphere.
                return new RvSphere(center: sphereEnvelopeTransform.position, radius: m_sphereEnvelope.radius * sphereEnvelopeTransform.lossyScale.x);
            }

            return IRvRegion.Nothing;
        }

        /// <summary>
        /// Waits frame by frame while the scoring context exists and its display holder has at most
        /// one child, meaning nothing has been displayed yet; then it finishes the reload placement
        /// and raises completion.
        /// </summary>
        private IEnumerator CheckCloudSegmentation(bool reload = false) {
            while (m_scoringContext != null && m_scoringContext.Value.Holder.DisplayHolderTr.childCount <= 1) yield return null;

            // On reload, the region was built at SegmentedPosition; parenting the cloud to this
            // item and then moving the item to its saved Position and Rotation carries the cloud
            // along, after which the cloud is returned to its holder root.
            if (reload) {
                Transform newCloudTransform = m_scoringContext!.Value.Holder.Main;
                newCloudTransform.parent = transform;
                transform.position = m_vsDeSegmentationItem.Position;
                transform.rotation = m_vsDeSegmentationItem.Rotation;
                newCloudTransform.parent = m_scoringContext.Value.Holder.Root;
            }

            // Cleared before the event, so a listener starting a new cloud segmentation does not
            // stop an already finished coroutine.
            m_cloudCheckCoroutine = null;
            OnCompleteItemSegmentation?.Invoke(this);
        }

        /// <summary>
        /// Releases the context through the point-cloud manager and clears the field, which makes
        /// HasCloudSegmentation false; a second call only logs an error.
        /// </summary>
        public void DestroyCloudSegmentation() {
            if (m_scoringContext is not {} scoringContext) {
                Debug.LogError("Already destroyed ?");
                return;
            }
            m_pointCloudManager.DestroyScoringContext(scoringContext);
            m_scoringContext = null;
        }

        /// <summary>
        /// Returns false when nothing overlaps; the previous 3D results have already been destroyed
        /// and the holders rebuilt by then.
        /// </summary>
        public bool Model3DSegmentation() {
            // The counter is reset only when no run is marked in progress, so a restart during a
            // run keeps its count.
            if (!m_isSegmentationInProgress) {
                m_isSegmentationInProgress = true;
                m_segmentedItemsCount = 0;
            }

            // A cutting coroutine still running would write into the old holders, so it is stopped
            // before they are destroyed.
            StopCurrentSegmentation();

            // Destroying the holder also destroys every group under it; Unity defers the
            // destruction to the end of the frame, while the new holders below are usable at once.
            Destroy(m_intersectionHolder.gameObject);
            m_models3dGroupItems.Clear();

            // The fresh holders are reset to an identity local transform under this item, so group
            // children are positioned relative to the envelope.
            m_intersectionHolder = new GameObject("IntersectionHolder").transform;
            // Visible == chart 3D || keyplan
            m_visibleHolder = new GameObject("Visible").transform;
            m_hiddenHolder = new GameObject("Hidden").transform;

            m_visibleHolder.parent = m_intersectionHolder;
            m_hiddenHolder.parent = m_intersectionHolder;
            m_intersectionHolder.parent = transform;

            m_visibleHolder.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            m_visibleHolder.transform.localScale = Vector3.one;
            m_hiddenHolder.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            m_hiddenHolder.transform.localScale = Vector3.one;
            m_intersectionHolder.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            m_intersectionHolder.transform.localScale = Vector3.one;
            // Hidden content starts inactive, matching the default that shows only the visible
            // holder.
            m_hiddenHolder.gameObject.SetActive(false);

            Collider myEnvelope;
            // Up to 100000 colliders are kept; hits beyond that are dropped by the non-alloc
            // query.
            Collider[] overlappingGoBuffer = new Collider[100000];
            int countHit;
            // Only the world and keyplan 3D model layers are tested.
            int mask = LayerMask.GetMask("3D_Models_World", "3D_Models_Keyplan");

            switch (m_envelopeType) {
                case SegmentationEnvelopeType.Sphere:
                    myEnvelope = m_sphereEnvelope;
                    // m_radius is refreshed here because DuplicateOneOverlapObject and IsPointIn
                    // read it during the coroutine.
                    m_radius = m_sphereEnvelope.radius * m_sphereEnvelope.transform.lossyScale.x;
                    countHit = Physics.OverlapSphereNonAlloc(m_sphereEnvelope.transform.position, m_radius, overlappingGoBuffer, mask, QueryTriggerInteraction.Collide);

                    break;
                case SegmentationEnvelopeType.Cube:
                    myEnvelope = m_cubeEnvelope;
                    countHit = Physics.OverlapBoxNonAlloc(m_cubeEnvelope.transform.position, m_cubeEnvelope.transform.lossyScale * 0.5f, overlappingGoBuffer, m_cubeEnvelope.transform.rotation, mask,
                                                         QueryTriggerInteraction.Collide);
                    break;
                case SegmentationEnvelopeType.Cylinder:
                    myEnvelope = m_cylinderEnvelope;
                    countHit = Physics.OverlapBoxNonAlloc(m_cylinderEnvelope.transform.position, m_cylinderEnvelope.transform.lossyScale * 0.5f, overlappingGoBuffer, m_cylinderEnvelope.transform.rotation,
                                                         mask, QueryTriggerInteraction.Collide);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }

            // Removes the envelope's own collider from the hits if the query returned it (the last
            // hit takes its place), so an empty area gives zero.
            int ownHit = Array.IndexOf(overlappingGoBuffer, myEnvelope, 0, countHit);
            if (ownHit >= 0) overlappingGoBuffer[ownHit] = overlappingGoBuffer[--countHit];

            // Set before the coroutine starts, because every sphere test in IsPointIn measures
            // from it.
            m_center = transform.position;

            if (countHit > 0) {
                Bounds envelopeBounds = myEnvelope.GetComponent<MeshRenderer>().bounds;
                
                // The transform used for the cut is recorded so that a reload can rebuild at the
                // same place.
                m_vsDeSegmentationItem.SegmentedPosition = transform.position;
                m_vsDeSegmentationItem.SegmentedRotation = transform.rotation;
                m_vsDeSegmentationItem.SegmentedScale = m_currentEnvelope.transform.lossyScale;

                OnStartItemSegmentation?.Invoke(this);
                // The hit count is passed along because the buffer holds stale entries beyond it.
                m_segmentationCoroutine = StartCuttingAndCreatingSegmentedItems(countHit, overlappingGoBuffer, envelopeBounds);
                StartCoroutine(m_segmentationCoroutine);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops and forgets the running cutting coroutine, if any.
        /// </summary>
        private void StopCurrentSegmentation() {
            if (m_segmentationCoroutine != null) {
                StopCoroutine(m_segmentationCoroutine);
                m_segmentationCoroutine = null;
            }
        }

        /// <summary>
        /// Cuts the hit models a few per frame, then requests a vignette for each group, and
        /// finally saves and raises completion. Between yields at most about 2 ms of work runs,
        /// plus the model being processed when the budget runs out.
        /// </summary>
        private IEnumerator StartCuttingAndCreatingSegmentedItems(int countHit, Collider[] overlappingGoBuffer, Bounds myBounds) {
            var time = DateTime.Now.Ticks;
            // 2 ms is 20000 ticks, since a tick is 100 ns; the next yield happens once the clock
            // passes time plus this budget.
            var timeSpanAllowedInOneFrame = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 2).Ticks;
            var timeNextFrame = time + timeSpanAllowedInOneFrame;
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
            int projectModelsCount = 0;
            for (int i = 0; i < countHit; i++) {
                Model3DInfo? overlapModelInfo = overlappingGoBuffer[i].gameObject.GetComponent<Model3DInfo>();

                // Colliders without a Model3DInfo, or whose model has no import item, are skipped
                // and do not count toward the time budget.
                if (overlapModelInfo && overlapModelInfo.ImportItem != null) {
                    SegmentedModel3dBehaviour segmentedModel3d = overlapModelInfo.gameObject.AddComponent<SegmentedModel3dBehaviour>();
                    segmentedModel3d.Initialize();
                    segmentedModel3d.ApplySegmentedAppearance(this);
                    segmentedModel3d.RegisterAsSegmentation(DuplicateOneOverlapObject(overlapModelInfo, myBounds));

                    // Non-editable models are counted so that one localized notification can be
                    // shown after the run.
                    if (!overlapModelInfo.IsEditable) ++projectModelsCount;

                    if (DateTime.Now.Ticks >= timeNextFrame) {
                        yield return waitForEndOfFrame;
                        timeNextFrame = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
                    }
                }
            }

            // Null groups are skipped when requesting vignettes, and the loop keeps the same 2 ms
            // budget.
            if (m_models3dGroupItems.Count > 0) {
                foreach (SegmentationGroupItemBehaviour item in m_models3dGroupItems) {
                    if (item != null) m_vignettesManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.SegmentationModel, null, item);

                    if (DateTime.Now.Ticks >= timeNextFrame) {
                        yield return waitForEndOfFrame;
                        timeNextFrame = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
                    }
                }

                if (projectModelsCount > 0) { NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Infobulle Nova", "ProjectModelEditing")); }
            }

            // One more frame passes before the run is reported complete.
            yield return waitForEndOfFrame;

            m_segmentationCoroutine = null;
            SaveChange();
            // Cleared before the completion event, so a listener can start the next run with a
            // fresh counter reset.
            m_isSegmentationInProgress = false;
            OnCompleteItemSegmentation?.Invoke(this);
        }
        #endregion

        #region Disk related methods
        /// <summary>
        /// Finds or creates the group for the model's import item, prepares a material copy in the
        /// right colour, and cuts the mesh into it. The override import item and the saved state
        /// come together from the restore path; an override without a state is rejected.
        /// </summary>
        private SegmentationGroupItemBehaviour? DuplicateOneOverlapObject(Model3DInfo overlapModelInfo, Bounds myBounds, VsImportItem? overrideImportItem = null, SegmentationState? segState = null) {
            GameObject? overlapGo = overlapModelInfo.gameObject;
            if (!overlapGo) return null;

            // A non-null override marks the restore path, which takes the group, the colour and
            // the bookkeeping from the saved state.
            bool kpFromLib = overrideImportItem != null;
            if (kpFromLib && segState == null) {
                Debug.LogError("[SEGMENTATION] ERROR : Override import item is not null but segmentationState is null! Should not be happening");
                return null;
            }

            VsImportItem usedImportItem = overrideImportItem ?? overlapModelInfo.ImportItem;

            // Groups are matched by import item, so all models of one import share one group.
            SegmentationGroupItemBehaviour groupItemBehaviour = m_models3dGroupItems.Find(x => Equals(x.ImportItem, usedImportItem));

            if (!groupItemBehaviour) {
                // The import item learns about this segmentation record when its group is first
                // created.
                usedImportItem.AddNewSegmentationItem(m_vsDeSegmentationItem);

                GameObject newGroupGo = Instantiate(m_duplicatedMeshPrefab, m_visibleHolder, false);
                newGroupGo.transform.SetPositionAndRotation(transform.position, transform.rotation);
                newGroupGo.name = usedImportItem.Name + "_Segmented";
                groupItemBehaviour = newGroupGo.GetComponent<SegmentationGroupItemBehaviour>();

                groupItemBehaviour.SetImportItem(usedImportItem);
                switch (m_envelopeType) {
                    case SegmentationEnvelopeType.Sphere:
                        groupItemBehaviour.Initialize(m_sphereEnvelope.gameObject, SegmentationEnvelopeType.Sphere, m_radius, this);
                        break;
                    case SegmentationEnvelopeType.Cube:
                        groupItemBehaviour.Initialize(m_cubeEnvelope.gameObject, SegmentationEnvelopeType.Cube, m_radius, this);
                        break;
                    case SegmentationEnvelopeType.Cylinder:
                        groupItemBehaviour.Initialize(m_cylinderEnvelope.gameObject, SegmentationEnvelopeType.Cylinder, m_radius, this);
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
                // On restore the group is not added here; ApplySegmentationState adds it and
                // requests its vignette.
                if (!kpFromLib) {
                    m_models3dGroupItems.Add(groupItemBehaviour);
                }
            }

            if (!groupItemBehaviour) return null;

            // Reading MeshFilter.mesh gives this renderer its own mesh instance in Unity, and the
            // cut reads vertex data from it.
            Mesh overlapObjMesh = overlapGo.GetComponent<MeshFilter>().mesh;
            MeshRenderer overlapObjMeshRenderer = overlapGo.GetComponent<MeshRenderer>();
            VsImportItem.VsItemState itemState = overlapModelInfo.GetCurrentState();
            // Colour priority: the saved colour on restore; otherwise the material colour when the
            // item's state colour is the default, else the state colour.
            Color color = kpFromLib ? segState.MeshColor : itemState.IsColorDefaultValue() ? overlapObjMeshRenderer.material.color : itemState.Color;
            // A new material is built from the renderer's material so that recolouring the
            // segmented copy leaves the original unchanged.
            Material overlapObjMeshMat = new Material(overlapObjMeshRenderer.material) {color = color};

            CutObject(overlapModelInfo, groupItemBehaviour, overlapObjMesh, overlapObjMeshMat, myBounds, overrideImportItem, segState);
            return groupItemBehaviour;
        }

        /// <summary>
        /// Box and cylinder envelopes test against the given bounds; the sphere tests distance from
        /// m_center, with the radius scaled by how much larger the bounds are than the sphere
        /// renderer's bounds.
        /// </summary>
        private bool IsPointIn(SegmentationEnvelopeType segmentationEnvelopeType, Vector3 pos, Bounds optionalBoxBounds) {
            switch (segmentationEnvelopeType) {
                case SegmentationEnvelopeType.Sphere:
                    // Example: with m_radius 0.5, item scale 1 and bounds twice the sphere's
                    // width, points up to 1.0 from m_center count as inside. With the envelope's
                    // own bounds the ratio is 1.
                    float overlayBoundsXRatio = optionalBoxBounds.size.x / m_sphereEnvelopeRenderer.bounds.size.x;
                    return Vector3.Distance(pos, m_center) <= m_radius * transform.lossyScale.x * overlayBoundsXRatio;
                case SegmentationEnvelopeType.Cube: return optionalBoxBounds.Contains(pos);
                case SegmentationEnvelopeType.Cylinder: return optionalBoxBounds.Contains(pos);
                default: throw new ArgumentOutOfRangeException(nameof(segmentationEnvelopeType), segmentationEnvelopeType, null);
            }
        }

        /// <summary>
        /// Copies into a new mesh every triangle that has at least one vertex inside the envelope,
        /// or a vertex already copied, with all three vertices whole; crossing triangles are not
        /// clipped. If nothing lands inside, it retries with larger bounds.
        /// </summary>
        private void CutObject(Model3DInfo overlapModelInfo, SegmentationGroupItemBehaviour segmentationGroupItemBehaviour, Mesh overlapObjMesh, Material overlapObjMeshMat, Bounds myBounds,
                              VsImportItem? overrideImportItem = null, SegmentationState? segState = null, Bounds virtualBounds = default) {
            bool kpFromLib = overrideImportItem != null;

            VsImportItem importItem = kpFromLib ? overrideImportItem : overlapModelInfo.ImportItem;
            GameObject overlapGo = overlapModelInfo.gameObject;

            int[] triangles = overlapObjMesh.triangles;
            Color[] colors = overlapObjMesh.colors;
            Vector3[] oldVertices = overlapObjMesh.vertices;
            Vector3[] oldNormals = overlapObjMesh.normals;
            Vector2[] oldUvs = overlapObjMesh.uv;
            Vector4[] oldTangents = overlapObjMesh.tangents;

            // Per-vertex state: 0 not yet tested, 1 copied into the new mesh, -1 tested and
            // outside. A -1 vertex can still be copied later as the partner of a kept triangle.
            int[] vertexIndicesState = new int[oldVertices.Length];

            int preAllocNumbers = 0;
            Bounds boundsToUse = myBounds;
            // The default Bounds, with zero centre and size, means no enlarged bounds were passed
            // and the envelope bounds are used.
            if (virtualBounds.center != Vector3.zero || virtualBounds.size != Vector3.zero) boundsToUse = virtualBounds;

            List<Vector3> newVertices = new List<Vector3>(preAllocNumbers);
            List<Vector3> newNormals = new List<Vector3>(preAllocNumbers);
            List<Vector2> newUvs = new List<Vector2>(preAllocNumbers);
            List<Vector4> newTangents = new List<Vector4>(preAllocNumbers);
            List<Color> newColors = new List<Color>(preAllocNumbers);
            List<int> newTriangles = new List<int>();

            // Maps old vertex index to new index; it is valid only for vertices whose state is 1.
            int[] newIndices = new int[oldVertices.Length];

            // Each optional attribute is copied only if it has one entry per vertex, so the new
            // lists are either parallel to newVertices or empty.
            bool needNormals = oldNormals.Length == oldVertices.Length;
            bool needTangents = oldTangents.Length == oldVertices.Length;
            bool needColors = colors.Length == oldVertices.Length;
            bool needUvs = oldUvs.Length == oldVertices.Length;

            // Each triangle is scanned until it is decided: the first vertex that is inside or
            // already copied pulls the whole triangle in and breaks; a triangle whose vertices are
            // all outside adds nothing.
            for (int triangleIndex = 0; triangleIndex < triangles.Length; triangleIndex += 3) {
                for (int triangleVertexIndex = 0; triangleVertexIndex < 3; triangleVertexIndex++) {
                    var idx = triangleIndex + triangleVertexIndex;
                    int vIndex = triangles[idx];
                    // Example: for triangle (5, 7, 9), vertex 5 outside gets -1; vertex 7 inside
                    // is copied, then 5 and 9 are copied because their states are below 1, and the
                    // triangle is added.
                    int vertexIndicesAlreadyAdded = vertexIndicesState[vIndex];

                    // this vertex has not been added yet
                    if (vertexIndicesAlreadyAdded == 0) {
                        //transform to world point
                        Vector3 worldPosVertex = overlapGo.transform.TransformPoint(oldVertices[vIndex]);

                        //if is in cut scope
                        if (IsPointIn(m_envelopeType, worldPosVertex, boundsToUse)) {
                            //Yes it's inside!
                            //Note:On enregistre le nouveau sommet dans le nouveau tableau, il faudra aussi changer les indices dans le tableau triangles du nouveau mesh plus tard
                            vertexIndicesState[vIndex] = 1;

                            //Certains points du triangle peuvent avoir deja ete ajouté, dans cas on prend juste le bon index sinon on en crée un nouveau
                            //Pour chaque tour de boucle on ajoute le nouveau point et verifie ensuite si les deux autres points du triangle sont deja dans la liste sinon on les ajoute en meme temps pour gagner de la frame
                            if (triangleVertexIndex == 0) {
                                // The new index is the list count before Add, so it equals the
                                // vertex's position in the new arrays.
                                newIndices[vIndex] = newVertices.Count;
                                newVertices.Add(oldVertices[vIndex]);
                                if (needNormals) newNormals.Add(oldNormals[vIndex]);
                                if (needUvs) newUvs.Add(oldUvs[vIndex]);
                                if (needTangents) newTangents.Add(oldTangents[vIndex]);
                                if (needColors) newColors.Add(colors[vIndex]);

                                int triangleIndex1 = triangleIndex + 1;
                                int triangleIndex2 = triangleIndex + 2;

                                int vIndex1 = triangles[triangleIndex1];
                                if (vertexIndicesState[vIndex1] < 1) {
                                    vertexIndicesState[vIndex1] = 1;
                                    newIndices[vIndex1] = newVertices.Count;
                                    newVertices.Add(oldVertices[vIndex1]);
                                    if (needNormals) newNormals.Add(oldNormals[vIndex1]);
                                    if (needUvs) newUvs.Add(oldUvs[vIndex1]);
                                    if (needTangents) newTangents.Add(oldTangents[vIndex1]);
                                    if (needColors) newColors.Add(colors[vIndex1]);
                                }

                                int vIndex2 = triangles[triangleIndex2];
                                if (vertexIndicesState[vIndex2] < 1) {
                                    vertexIndicesState[vIndex2] = 1;
                                    newIndices[vIndex2] = newVertices.Count;
                                    newVertices.Add(oldVertices[vIndex2]);
                                    if (needNormals) newNormals.Add(oldNormals[vIndex2]);
                                    if (needUvs) newUvs.Add(oldUvs[vIndex2]);
                                    if (needTangents) newTangents.Add(oldTangents[vIndex2]);
                                    if (needColors) newColors.Add(colors[vIndex2]);
                                }
                            }
                            else if (triangleVertexIndex == 1) {
                                // For the middle vertex, its partners are the entries just before
                                // and just after it in the triangle array.
                                int triangleIndex0 = idx - 1;
                                int triangleIndex2 = idx + 1;

                                newIndices[vIndex] = newVertices.Count;
                                newVertices.Add(oldVertices[vIndex]);
                                if (needNormals) newNormals.Add(oldNormals[vIndex]);
                                if (needUvs) newUvs.Add(oldUvs[vIndex]);
                                if (needTangents) newTangents.Add(oldTangents[vIndex]);
                                if (needColors) newColors.Add(colors[vIndex]);

                                int vIndex0 = triangles[triangleIndex0];
                                if (vertexIndicesState[vIndex0] < 1) {
                                    vertexIndicesState[vIndex0] = 1;
                                    newIndices[vIndex0] = newVertices.Count;
                                    newVertices.Add(oldVertices[vIndex0]);
                                    if (needNormals) newNormals.Add(oldNormals[vIndex0]);
                                    if (needUvs) newUvs.Add(oldUvs[vIndex0]);
                                    if (needTangents) newTangents.Add(oldTangents[vIndex0]);
                                    if (needColors) newColors.Add(colors[vIndex0]);
                                }

                                int vIndex2 = triangles[triangleIndex2];
                                if (vertexIndicesState[vIndex2] < 1) {
                                    vertexIndicesState[vIndex2] = 1;
                                    newIndices[vIndex2] = newVertices.Count;
                                    newVertices.Add(oldVertices[vIndex2]);
                                    if (needNormals) newNormals.Add(oldNormals[vIndex2]);
                                    if (needUvs) newUvs.Add(oldUvs[vIndex2]);
                                    if (needTangents) newTangents.Add(oldTangents[vIndex2]);
                                    if (needColors) newColors.Add(colors[vIndex2]);
                                }
                            }
                            else {
                                // For the last vertex, its partners are the two preceding entries.
                                int triangleIndex0 = idx - 2;
                                int triangleIndex1 = idx - 1;

                                newIndices[vIndex] = newVertices.Count;
                                newVertices.Add(oldVertices[vIndex]);
                                if (needNormals) newNormals.Add(oldNormals[vIndex]);
                                if (needUvs) newUvs.Add(oldUvs[vIndex]);
                                if (needTangents) newTangents.Add(oldTangents[vIndex]);
                                if (needColors) newColors.Add(colors[vIndex]);

                                int vIndex0 = triangles[triangleIndex0];
                                if (vertexIndicesState[vIndex0] < 1) {
                                    vertexIndicesState[vIndex0] = 1;
                                    newIndices[vIndex0] = newVertices.Count;
                                    newVertices.Add(oldVertices[vIndex0]);
                                    if (needNormals) newNormals.Add(oldNormals[vIndex0]);
                                    if (needUvs) newUvs.Add(oldUvs[vIndex0]);
                                    if (needTangents) newTangents.Add(oldTangents[vIndex0]);
                                    if (needColors) newColors.Add(colors[vIndex0]);
                                }

                                int vIndex1 = triangles[triangleIndex1];
                                if (vertexIndicesState[vIndex1] < 1) {
                                    vertexIndicesState[vIndex1] = 1;
                                    newIndices[vIndex1] = newVertices.Count;
                                    newVertices.Add(oldVertices[vIndex1]);
                                    if (needNormals) newNormals.Add(oldNormals[vIndex1]);
                                    if (needUvs) newUvs.Add(oldUvs[vIndex1]);
                                    if (needTangents) newTangents.Add(oldTangents[vIndex1]);
                                    if (needColors) newColors.Add(colors[vIndex1]);
                                }
                            }

                            //dans tous les cas on ajoute les indices du triangle dans le nouveau mesh
                            newTriangles.Add(newIndices[triangles[triangleIndex]]);
                            newTriangles.Add(newIndices[triangles[triangleIndex + 1]]);
                            newTriangles.Add(newIndices[triangles[triangleIndex + 2]]);

                            //on break car on a deja ajouté les deux autres points a notre mesh
                            break;
                        }

                        //Point pas dedans, on met -1 dans le tableau des statuts
                        vertexIndicesState[vIndex] = -1;
                    }
                    else if (vertexIndicesAlreadyAdded > 0) {
                        //Il est deja dans le nouveau Vector3[]
                        //Le sommet a deja été ajouté lors d'un check de triangle précédent mais le triangle n'a pas été ajouté, il faut donc le faire
                        if (triangleVertexIndex == 0) {
                            // The vertex was copied by an earlier triangle, so this triangle is
                            // kept as well, and any of its vertices not yet copied are added now.
                            int triangleIndex1 = triangleIndex + 1;
                            int triangleIndex2 = triangleIndex + 2;

                            int vIndex1 = triangles[triangleIndex1];
                            if (vertexIndicesState[vIndex1] < 1) {
                                vertexIndicesState[vIndex1] = 1;
                                newIndices[vIndex1] = newVertices.Count;
                                newVertices.Add(oldVertices[vIndex1]);
                                if (needNormals) newNormals.Add(oldNormals[vIndex1]);
                                if (needUvs) newUvs.Add(oldUvs[vIndex1]);
                                if (needTangents) newTangents.Add(oldTangents[vIndex1]);
                                if (needColors) newColors.Add(colors[vIndex1]);
                            }

                            int vIndex2 = triangles[triangleIndex2];
                            if (vertexIndicesState[vIndex2] < 1) {
                                vertexIndicesState[vIndex2] = 1;
                                newIndices[vIndex2] = newVertices.Count;
                                newVertices.Add(oldVertices[vIndex2]);
                                if (needNormals) newNormals.Add(oldNormals[vIndex2]);
                                if (needUvs) newUvs.Add(oldUvs[vIndex2]);
                                if (needTangents) newTangents.Add(oldTangents[vIndex2]);
                                if (needColors) newColors.Add(colors[vIndex2]);
                            }
                        }
                        else if (triangleVertexIndex == 1) {
                            int triangleIndex0 = idx - 1;
                            int triangleIndex2 = idx + 1;

                            int vIndex0 = triangles[triangleIndex0];
                            if (vertexIndicesState[vIndex0] < 1) {
                                vertexIndicesState[vIndex0] = 1;
                                newIndices[vIndex0] = newVertices.Count;
                                newVertices.Add(oldVertices[vIndex0]);
                                if (needNormals) newNormals.Add(oldNormals[vIndex0]);
                                if (needUvs) newUvs.Add(oldUvs[vIndex0]);
                                if (needTangents) newTangents.Add(oldTangents[vIndex0]);
                                if (needColors) newColors.Add(colors[vIndex0]);
                            }

                            int vIndex2 = triangles[triangleIndex2];
                            if (vertexIndicesState[vIndex2] < 1) {
                                vertexIndicesState[vIndex2] = 1;
                                newIndices[vIndex2] = newVertices.Count;
                                newVertices.Add(oldVertices[vIndex2]);
                                if (needNormals) newNormals.Add(oldNormals[vIndex2]);
                                if (needUvs) newUvs.Add(oldUvs[vIndex2]);
                                if (needTangents) newTangents.Add(oldTangents[vIndex2]);
                                if (needColors) newColors.Add(colors[vIndex2]);
                            }
                        }
                        else {
                            int triangleIndex0 = idx - 2;
                            int triangleIndex1 = idx - 1;

                            int vIndex0 = triangles[triangleIndex0];
                            if (vertexIndicesState[vIndex0] < 1) {
                                vertexIndicesState[vIndex0] = 1;
                                newIndices[vIndex0] = newVertices.Count;
                                newVertices.Add(oldVertices[vIndex0]);
                                if (needNormals) newNormals.Add(oldNormals[vIndex0]);
                                if (needUvs) newUvs.Add(oldUvs[vIndex0]);
                                if (needTangents) newTangents.Add(oldTangents[vIndex0]);
                                if (needColors) newColors.Add(colors[vIndex0]);
                            }

                            int vIndex1 = triangles[triangleIndex1];
                            if (vertexIndicesState[vIndex1] < 1) {
                                vertexIndicesState[vIndex1] = 1;
                                newIndices[vIndex1] = newVertices.Count;
                                newVertices.Add(oldVertices[vIndex1]);
                                if (needNormals) newNormals.Add(oldNormals[vIndex1]);
                                if (needUvs) newUvs.Add(oldUvs[vIndex1]);
                                if (needTangents) newTangents.Add(oldTangents[vIndex1]);
                                if (needColors) newColors.Add(colors[vIndex1]);
                            }
                        }

                        //dans tous les cas on ajoute les indices du triangle dans le nouveau mesh
                        newTriangles.Add(newIndices[triangles[triangleIndex]]);
                        newTriangles.Add(newIndices[triangles[triangleIndex + 1]]);
                        newTriangles.Add(newIndices[triangles[triangleIndex + 2]]);
                        break;
                    }
                }
            }

            // Counts vertices that were copied; -1 and 0 states are ignored.
            int countPointsRemaining = 0;
            foreach (var t in vertexIndicesState) {
                if (t > 0) ++countPointsRemaining;
            }

            // Retries with bounds doubled around the same centre until the size ratio to the
            // envelope bounds would exceed 20. Example: sizes 1, 2, 4, 8 and 16 are tried, and the
            // next doubling (ratio 32) stops with a log and no child.
            if (countPointsRemaining == 0) {
                Bounds newBounds = new Bounds(boundsToUse.center, boundsToUse.size * 2f);
                float ratio = newBounds.size.x / myBounds.size.x;
                if (ratio > 20) {
                    Debug.Log("[SEGMENTATION] No vertices found inside. Stop searching with bounds :" + boundsToUse.ToString());
                    return;
                }

                Debug.Log("[SEGMENTATION] No vertices found inside. Try bigger bounds (x" + ratio + ") for " + overlapGo.name + ". " + newBounds.ToString());
                CutObject(overlapModelInfo, segmentationGroupItemBehaviour, overlapObjMesh, overlapObjMeshMat, myBounds, overrideImportItem, segState, newBounds);
                return;
            }

            // Meshes with more than 65535 vertices switch to 32-bit indices, because 16-bit
            // indices cannot address them.
            Mesh newMesh = new Mesh {
                indexFormat = newVertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16,
                vertices = newVertices.ToArray(),
                normals = newNormals.ToArray(),
                uv = newUvs.ToArray(),
                tangents = newTangents.ToArray(),
                colors = newColors.ToArray(),
                triangles = newTriangles.ToArray()
            };

            // The group builds a child from the source object, the cut mesh and the material copy,
            // and returns its behaviour.
            SegmentationChildItemBehaviour segmentationChildItemBehaviour = segmentationGroupItemBehaviour.CreateSubItemForMesh(overlapGo, newMesh, overlapObjMeshMat, false, transform);
            // On restore, the child takes the saved state and its saved visibility flag.
            if (segState != null) {
                segmentationChildItemBehaviour.SegmentationState = segState;
                segmentationChildItemBehaviour.Display(segState.Visible == 1);
            }

            // Restored children are already in the record, and only user-data imports are
            // recorded, so both cases return before anything is added.
            if (kpFromLib) return;
            if (importItem.ItemDataType != VsImportItem.VSItemDataType.User) return;

            Transform tr = segmentationChildItemBehaviour.transform;
            // The new state stores the child's local transform and current colour, which a later
            // reload feeds into ApplySegmentationState.
            SegmentationState state = new SegmentationState {
                ImportItemId = importItem.GetUuid(),
                ModelId = overlapModelInfo.ItemAsRvDeItem.InnerFileId,
                Position = tr.localPosition,
                Rotation = tr.localRotation,
                Scale = tr.localScale,
                MeshColor = overlapModelInfo.GetCurrentColor(),
                Visible = 1
            };
            // The envelope's visibility and the segmented flag are written together with the new
            // state.
            m_vsDeSegmentationItem.EnvelopeVisible = (byte) (m_currentEnvelope.gameObject.activeInHierarchy ? 1 : 0);
            m_vsDeSegmentationItem.Segmented = 1;
            m_vsDeSegmentationItem.AddSegmentedItem(state);
            segmentationChildItemBehaviour.SegmentationState = state;
        }

        /// <summary>
        /// Removes every 3D result and the cloud result through their vignettes, clears the holders
        /// and the segmented flag, saves, and raises completion so listeners see an idle item.
        /// </summary>
        public void DeleteAllInEnvelope() {
            StopCurrentSegmentation();

            int count = m_models3dGroupItems.Count;
            // Index 0 is read on each pass, once per group counted beforehand; Clear below empties
            // whatever remains in the list.
            for (int i = 0; i < count; i++) {
                m_models3dGroupItems[0].Vignette?.ConfirmDeleteTarget();
            }

            m_models3dGroupItems.Clear();
            // Destroy is deferred to the end of the frame, so enumerating the holder's children
            // while destroying them is fine here.
            foreach (Transform child in m_visibleHolder.transform) Destroy(child.gameObject);
            foreach (Transform child in m_hiddenHolder.transform) Destroy(child.gameObject);
            if (CloudVignette) CloudVignette.ConfirmDeleteTarget();
            m_vsDeSegmentationItem.Segmented = 0;
            SaveChange();
            // The item is forced active again after deletion.
            gameObject.SetActive(true);
            m_isSegmentationInProgress = false;
            OnCompleteItemSegmentation?.Invoke(this);
        }

        /// <summary>
        /// Removes one group by reference and destroys its object; a group not found in the list is
        /// left alone.
        /// </summary>
        public void DeleteSegmentedItem(SegmentationGroupItemBehaviour fromModel) {
            foreach (SegmentationGroupItemBehaviour childItem in m_models3dGroupItems) {
                if (childItem == fromModel) {
                    // Returning right after Remove avoids continuing the enumeration of a modified
                    // list, which would throw.
                    m_models3dGroupItems.Remove(childItem);
                    Destroy(childItem.gameObject);
                    return;
                }
            }
        }

        /// <summary>
        /// Confirms deletion for every group whose import item equals the target, by index over the
        /// live list.
        /// </summary>
        public void RemoveSegmentedGroup(VsImportItem target) {
            for (int i = 0; i < Models3dGroups.Count; i++) {
                SegmentationGroupItemBehaviour groupItem = Models3dGroups[i];
                if (Equals(groupItem.ImportItem, target)) {
                    groupItem.Vignette.ConfirmDeleteTarget();
                }
            }
        }
        #endregion
    }
}
