/*
 * Drives one pooled point-cloud mesh object through a load-and-display state machine. A behaviour
 * is linked once on the main thread and parked as FREE. ConstructMesh then either hands building
 * to the scoring object (root and subroot) or fills the node data itself, going from LOADING to
 * TO_FINALIZE. UpdateState reports flagged changes to the manager, and UpdateOnMainThread applies
 * the current state: it uploads the mesh buffers and makes parent, layer, active flag and name
 * follow the state. Show and Hide record the wanted visibility even during a load, and hiding
 * passes through a grace period handled with the manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Script._3DModelDisplay;
using JetBrains.Annotations;
using Script.General.Managers;
using Script.PointCloudDisplay.Context;
using Script.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

namespace Script.PointCloudDisplay {
    /// <summary>
    /// RequireComponent makes Unity add the renderer, filter and collider that LinkOnMainThread
    /// fetches with GetComponent.
    /// </summary>
    [RequireComponent(typeof(Transform))]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(BoxCollider))]
    public class VSOctreeNodeBehaviour : MonoBehaviour {
        /// <summary>
        /// Shader property set to 1 on link and to the bounding box X length on finalize, passed
        /// through the material property block.
        /// </summary>
        private static readonly int BoxSize = Shader.PropertyToID("_BoxSize");

        private static readonly PrefixedLogger Logger = new PrefixedLogger("[Octree Node Behavior] ");
        private static readonly Log Log = Logger.Log;
        private static readonly Log LogError = Logger.LogError;
        private static readonly Log LogWarning = Logger.LogWarning;
        private static readonly LogFormat LogFormat = Logger.LogFormat;
        private static readonly LogFormat LogErrorFormat = Logger.LogErrorFormat;
        private static readonly LogException LogException = Logger.LogException;
        
        /// <summary>
        /// Only UpdateState assigns this, checking the transition table under a lock on this
        /// object.
        /// </summary>
        private State m_state = State.NEW;

        public State State => m_state;
        
        private MeshRenderer m_meshRenderer;
        private BoxCollider m_boxCollider;
        private MeshFilter m_meshFilter;
        /// <summary>
        /// Per-object mesh instance, cleared in the FREE step and refilled in
        /// FinalizeMeshOnMainThread.
        /// </summary>
        private Mesh m_mesh;
        /// <summary>
        /// Point, colour and index buffers filled by FillMeshData and uploaded to m_mesh in
        /// FinalizeMeshOnMainThread; ConstructMesh and Release empty it.
        /// </summary>
        private readonly NodeCreationData m_data = new NodeCreationData();
        private PointCloudManager m_manager;

        private bool m_isGPUDisplayed;
        /// <summary>
        /// Wanted visibility set by Show, Hide and LoadMeshData; the TO_FINALIZE step reads it to
        /// choose between showing and a grace period once the mesh exists.
        /// </summary>
        private bool m_displayed = false;

        public bool IsSubRoot { get; set; }
        public bool IsRoot { get; set; }
        
        private bool m_isLoading;

        /// <summary>
        /// Region last handled by PossiblyUpdateMesh, so the same region is not checked twice.
        /// </summary>
        private IRvRegion m_lastRegion = IRvRegion.Everything;

        private VSOctreeContextNode m_nodeContext;

        public VSOctreeContextNode NodeContext => m_nodeContext;

        /// <summary>
        /// Invoked at the end of FinalizeMeshOnMainThread, after the state has become READY.
        /// </summary>
        public UnityAction OnReady;

        private MaterialPropertyBlock m_materialPropertyBlock;
        private PointCloudLodGroupUpdater m_lodGroup;

        /// <summary>
        /// States in which a node context is expected; UpdateOnMainThread only logs when the
        /// context is missing in one of them.
        /// </summary>
        private static readonly State[] NodeStates = {
            State.DISPLAYED, State.IN_GRACE_VISIBLE, State.IN_GRACE_HIDDEN, State.HIDDEN, State.READY, State.LOADING
        };

        private static readonly HashSet<State> StatesMustHaveNode = new HashSet<State>(NodeStates);
        /// <summary>
        /// Containment of the root node's box in the region at fill time, written by FillMesh
        /// through its out argument.
        /// </summary>
        private IntersectState m_stateOfCurrentMesh;

        #region Scoring Context Interface

        private PointCloudHolder Holder => ScoringContext?.Holder;

        /// <summary>
        /// Read afresh from the node's octree context on each access, so it is null while the
        /// behaviour has no node; Holder and Scoring are then null too.
        /// </summary>
        private ScoringContext? ScoringContext => m_nodeContext.GetOctreeContext()?.ScoringContext;

        private PointCloudScoring Scoring => ScoringContext?.Scoring;

        #endregion

        public BoxCollider Collider => m_boxCollider; 
        
        /// <summary>
        /// True adds or refreshes the LOD updater, only in visible states; false destroys the
        /// updater component if there is one.
        /// </summary>
        private void UpdateLod(bool value) {
            if (value) {
                AddAndRefreshLod();
            }
            else if (m_lodGroup) {
                Destroy(m_lodGroup);
            }
        }

        private void AddAndRefreshLod() {
            // The LOD updater is only attached while the mesh is shown; the hidden, grace-hidden
            // and free steps in UpdateOnMainThread stop it instead.
            if (m_state != State.IN_GRACE_VISIBLE && m_state != State.DISPLAYED) {
                return;
            }

            if (!m_lodGroup) {
                m_lodGroup = gameObject.AddComponent<PointCloudLodGroupUpdater>();
            }

            m_lodGroup.RefreshPointCloudLOD();
        }

        public void PossiblyUpdateMesh(IRvRegion region) {
            // An equal region is skipped; the region is stored only after a bounding box was
            // found, so a node without one checks again next time.
            if (region == null || region == m_lastRegion) {
                return;
            }

            var vsOctreeNode = NodeContext.GetNode();

            // if we are in the pool, nodeContext is null
            var boundingBox = vsOctreeNode?.GetBoundingBox();
            
            if (boundingBox == null) {
                return;
            }
            
            var newState = region.Contains(boundingBox);
            
            // A rebuild is requested when containment changed since the mesh was filled, or always
            // when the box is only partly inside, since the region cuts through it; e.g. Fully
            // both times skips, Partially both times rebuilds.
            if (newState != m_stateOfCurrentMesh || newState == IntersectState.Partially) {
                m_manager.ShowNode(this, NodeContext, null, true);
            }

            m_lastRegion = region;
        }

        public void LinkOnMainThread(PointCloudManager man) {
            // `is null` tests only the C# reference, so each lookup runs once per object; !m_mesh
            // uses Unity's check and also refetches a destroyed mesh.
            if (m_meshRenderer is null) {
                m_meshRenderer = GetComponent<MeshRenderer>();
            }

            if (m_boxCollider is null) {
                m_boxCollider = GetComponent<BoxCollider>();
            }

            if (!m_mesh) {
                if (m_meshFilter is null) {
                    m_meshFilter = GetComponent<MeshFilter>();
                }

                // Reading MeshFilter.mesh gives this object its own mesh instance, so clearing and
                // refilling it leaves any shared mesh untouched.
                m_mesh = m_meshFilter.mesh;
            }

            // A fresh property block on each link resets BoxSize to 1 until
            // FinalizeMeshOnMainThread writes the real box size.
            m_materialPropertyBlock = new MaterialPropertyBlock();
            m_materialPropertyBlock.SetFloat(BoxSize, 1);
            m_meshRenderer.SetPropertyBlock(m_materialPropertyBlock);

            m_manager = man;

            // Linking ends in FREE, which the table allows from NEW, READY, DISPLAYED and both
            // grace states; FREE to FREE is refused because FREE cannot loop.
            UpdateState(State.FREE);
        }

        public void UpdateOnMainThread(int layerDisplay, int layerHide) {

            // Unity's overloaded == makes this true for an already destroyed object, not just a
            // null reference.
            if (gameObject == null)
            {
                LogError("VSOctreeNodeBehaviour: gameObject is being destroyed");
                return;
            }

            // Each case fills only the settings it cares about and jumps to READY, which applies
            // the non-null ones; e.g. LOADING sets active false and a name but leaves layer and
            // parent as they were.
            int? layer = null;
            bool? isActive = null;
            string name = null;

            if (m_nodeContext.IsNull && StatesMustHaveNode.Contains(m_state)) {
                LogError($"Node is null, but it is in state {m_state}.");
            }

            switch (m_state) {
                case State.NEW: throw new DataException("can't go back to NEW state");

                case State.IN_GRACE_VISIBLE:
                    layer = layerDisplay;
                    name = "In Grace Visible node " + m_nodeContext.GetNode()?.getNodeStringGlobalId();
                    isActive = true;
                    // Holder is null when there is no octree context, and a null parent moves the
                    // object to the scene root.
                    transform.parent = Holder?.InGraceVisibleHolderTr;
                    
                    AddAndRefreshLod();
                    
                    goto case State.READY;

                case State.IN_GRACE_HIDDEN:
                    name = "In Grace Hidden node " + m_nodeContext.GetNode()?.getNodeStringGlobalId();
                    layer = layerHide;
                    isActive = false;
                    transform.parent = Holder?.InGraceHiddenHolderTr;
                    
                    if (m_lodGroup) {
                        m_lodGroup.StopLod();
                    }

                    goto case State.READY;

                case State.FREE:
                    name = "Free node in the pool";
                    isActive = false;
                    transform.parent = m_manager.PoolHolderTr;
                    
                    // clear the mesh just in case
                    m_mesh.Clear(false);
                    m_mesh.ClearBlendShapes();
                    m_mesh.UploadMeshData(false);
                    
                    if (m_lodGroup) {
                        m_lodGroup.StopLod();
                    }

                    goto case State.READY;

                case State.LOADING:
                    isActive = false;
                    name = "Loading node " + m_nodeContext.GetNode()?.getNodeStringGlobalId();

                    goto case State.READY;

                case State.TO_FINALIZE:
                    // Without a node there is nothing to build: the behaviour goes back to the
                    // manager and the READY step is skipped.
                    if (m_nodeContext.IsNull) {
                        LogError("Behavior is ready but it is not connected to a node???");
                        m_manager.GiveNodeBehaviour(this);
                        return;
                    }

                    if (m_nodeContext.GetNode()?.IsToDisplayGPU() ?? false) {
                        throw new IllegalAccessException("not implemented yet");
                    }

                    // On success this moves the state to READY, so the Show or Hide below starts
                    // from READY.
                    FinalizeMeshOnMainThread(Holder?.DisplayHolderTr);

                    // m_displayed holds the last Show or Hide that arrived while loading; both put
                    // off their state change until now.
                    if (m_displayed) {
                        m_manager.ShowNode(this, m_nodeContext, m_data.parent, false);

                        goto case State.READY;
                    }

                    Hide();
                    goto case State.READY;

                case State.DISPLAYED:
                    layer = layerDisplay;
                    name = "Displayed node " + m_nodeContext.GetNode()?.getNodeStringGlobalId();
                    isActive = true;
                    transform.parent = Holder?.DisplayHolderTr;

                    AddAndRefreshLod();

                    goto case State.READY;

                case State.HIDDEN:
                    name = "Hidden node " + m_nodeContext.GetNode()?.getNodeStringGlobalId();
                    isActive = false;
                    layer = layerHide;
                    transform.parent = Holder?.HiddenHolderTr;

                    if (m_lodGroup) {
                        m_lodGroup.StopLod();
                    }

                    goto case State.READY;

                case State.READY:
                    // Settings left null by the case above are not touched, and the layer is
                    // written only when it differs.
                    if (isActive != null) {
                        var active = (bool)isActive;
                        gameObject.SetActive(active);
                    }

                    if (layer != null) {
                        var l = (int)layer;
                        if (l != gameObject.layer) {
                            gameObject.layer = l;
                        }
                    }

                    if (name != null) {
                        gameObject.name = name;
                    }

                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void FinalizeMeshOnMainThread(Transform generalParent) {
            // Without loaded data the behaviour is handed back to the manager and nothing is
            // uploaded.
            if (!m_data.IsLoaded) {
                LogError("Behavior for Node " + m_nodeContext.GetNode().getNodeStringGlobalId() + " has no data at this point, but it should");
                m_manager.GiveNodeBehaviour(this);
                return;
            }

            // Validation, bounds recalculation and notifications are skipped because the bounds
            // are set by hand right after the buffers.
            const MeshUpdateFlags setMeshFlags =
                MeshUpdateFlags.DontValidateIndices
                | MeshUpdateFlags.DontResetBoneBounds
                | MeshUpdateFlags.DontRecalculateBounds
                | MeshUpdateFlags.DontNotifyMeshUsers;

            var pointCount = m_data.actualLength;
            m_mesh.name = $"{pointCount} pts from {m_data.nodesCount} nodes";

            // Two vertex streams: positions as four half floats in stream 0 and colours as four
            // normalized bytes in stream 1; m_data.pts and m_data.colors are uploaded into them
            // below.
            m_mesh.SetVertexBufferParams(pointCount,
                new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float16, 4),
                new VertexAttributeDescriptor(VertexAttribute.Color, VertexAttributeFormat.UNorm8, 4, 1)
            );

            // Indices are 16-bit up to 65535 points and 32-bit above; e.g. 70000 points selects
            // UInt32 and uploads m_data.Ib32, so the test below must agree with this one.
            m_mesh.SetIndexBufferParams(
                pointCount,
                pointCount <= ushort.MaxValue ? IndexFormat.UInt16 : IndexFormat.UInt32
            );

            m_mesh.subMeshCount = 1;
            // One submesh drawn as points, with one index per point.
            m_mesh.SetSubMesh(
                0,
                new SubMeshDescriptor(0, pointCount, MeshTopology.Points),
                setMeshFlags
            );

            m_mesh.SetVertexBufferData(m_data.pts, 0, 0, pointCount, 0, setMeshFlags);
            m_mesh.SetVertexBufferData(m_data.colors, 0, 0, pointCount, 1, setMeshFlags);
            if (pointCount > ushort.MaxValue) {
                m_mesh.SetIndexBufferData(m_data.Ib32, 0, 0, pointCount, setMeshFlags);
            }
            else {
                m_mesh.SetIndexBufferData(m_data.Ib16, 0, 0, pointCount, setMeshFlags);
            }

            var t = transform;
            t.parent = generalParent;

            // The node's bounding box gives the box size, the mesh bounds and the object's local
            // position.
            var bounds = m_nodeContext.GetBoundingBox();

            // Only the X length reaches the shader as BoxSize.
            var size = (float)bounds.LengthX();
            m_materialPropertyBlock.SetFloat(BoxSize, size);

            m_mesh.bounds = bounds.ToBounds(true);

            //by default the bounds are only set after a delay, we want them immediately
            t.localPosition = bounds.center();
            t.localScale = Vector3.one;
            t.localRotation = Quaternion.identity;

            
            // The collider copies the mesh bounds, so it covers the same box as the drawn points.
            m_boxCollider.center = m_mesh.bounds.center;
            m_boxCollider.size = m_mesh.bounds.size;
            
            m_meshRenderer.SetPropertyBlock(m_materialPropertyBlock);

            gameObject.name = $"lv {m_nodeContext.GetNode().GetDepth()} node : {m_nodeContext.GetNode().getNodeStringGlobalId()} ({pointCount}pts)";

            // READY does not notify the manager (see IsThreadUpdate), as the object is already
            // finished here on the main thread.
            UpdateState(State.READY);
            
            OnReady?.Invoke();
        }

        /// <summary>
        /// Applies a state change under a lock on this object and returns whether it was accepted.
        /// A move into LOADING is applied even when the table refuses it; other refused moves
        /// return false and log unless the current state is TO_FINALIZE or LOADING. An accepted
        /// move to a new state that IsThreadUpdate marks is reported to the manager.
        /// </summary>
        public bool UpdateState(State s) {
            lock (this) {
                if (!IsAllowedTransition(m_state, s)) {
                    var nodeType = IsSubRoot ? "subroot" : "normal node";
                    if (s is State.LOADING) {
                        // its normal (I think) to receive a load order when the subLoad has destroyed us already
                    }
                    else {
                        if (m_state != State.TO_FINALIZE && m_state != State.LOADING) {
                            LogError($"Unexpected transition from {m_state} to {s} on a {nodeType}");
                        }

                        return false;
                    }
                }

                // Staying in a loopable state is accepted but does not notify the manager again.
                bool hasChanged = m_state != s;
                m_state = s;

                if (hasChanged && IsThreadUpdate(s)) {
                    m_manager.NeedsUpdate(this);
                }
            }

            return true;
        }

        /// <summary>
        /// Key for the allowed-transition table; the subroot flag only matters when both sides
        /// carry one, and the hash leaves it out so such entries share a bucket and meet in Equals.
        /// </summary>
        private sealed record Transition {
            private readonly State fromState;
            private readonly State toState;
            private readonly bool? onlyIfSubroot;

            public Transition(State from, State to, bool? onlyIfSubroot) {
                fromState = from;
                toState = to;
                this.onlyIfSubroot = onlyIfSubroot;
            }

            public bool Equals(Transition other) {
                if (fromState != other?.fromState || toState != other.toState) {
                    return false;
                }

                if (onlyIfSubroot.HasValue && other.onlyIfSubroot.HasValue) {
                    return other.onlyIfSubroot.Value == onlyIfSubroot.Value;
                }

                return true;
            }

            public override int GetHashCode() {
                return HashCode.Combine(fromState, toState);
            }
        }

        /// <summary>
        /// Every entry has a null subroot flag, so lookups match on from and to alone whatever
        /// IsSubRoot is; HIDDEN has no outgoing entry and can only loop.
        /// </summary>
        private static readonly HashSet<Transition> AllowedTransitions = new HashSet<Transition> {
            new Transition(State.NEW, State.FREE, null),
            new Transition(State.FREE, State.LOADING, null),
            new Transition(State.LOADING, State.TO_FINALIZE, null),
            new Transition(State.TO_FINALIZE, State.READY, null),
            new Transition(State.READY, State.DISPLAYED, null),
            new Transition(State.DISPLAYED, State.IN_GRACE_VISIBLE, null),
            new Transition(State.READY, State.IN_GRACE_VISIBLE, null),
            new Transition(State.READY, State.FREE, null),
            new Transition(State.DISPLAYED, State.FREE, null),
            new Transition(State.IN_GRACE_VISIBLE, State.IN_GRACE_HIDDEN, null),
            new Transition(State.IN_GRACE_VISIBLE, State.DISPLAYED, null),
            new Transition(State.IN_GRACE_HIDDEN, State.DISPLAYED, null),
            new Transition(State.IN_GRACE_HIDDEN, State.FREE, null),
            new Transition(State.IN_GRACE_VISIBLE, State.FREE, null),
        };

        /// <summary>
        /// Same-state moves bypass the table and depend on StateCanLoop; e.g. DISPLAYED to
        /// DISPLAYED is accepted, FREE to FREE is not.
        /// </summary>
        private bool IsAllowedTransition(State from, State to) {
            if (from == to) {
                return StateCanLoop(from);
            }

            var trans = new Transition(from, to, IsSubRoot);
            return AllowedTransitions.Contains(trans);
        }

        private bool StateCanLoop(State state) {
            return
                state switch {
                    State.IN_GRACE_VISIBLE => true,
                    State.IN_GRACE_HIDDEN => true,
                    State.DISPLAYED => true,
                    State.HIDDEN => true,
                    _ => false
                };
        }

        /// <summary>
        /// Tells whether entering a state needs main-thread work, reported through NeedsUpdate;
        /// READY is set on the main thread at the end of finalizing and nothing moves back to NEW,
        /// so neither is reported.
        /// </summary>
        private bool IsThreadUpdate(State state) {
            return state switch {
                State.IN_GRACE_VISIBLE => true,
                State.IN_GRACE_HIDDEN => true,
                State.TO_FINALIZE => true,
                State.DISPLAYED => true,
                State.LOADING => true,
                State.HIDDEN => true,
                State.READY => false,
                State.FREE => true,
                State.NEW => false,
                _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
            };
        }

        /// displays are expected to be one to one with nodes
        /// over-displays are unavoidable, due to mixing directions
        /// but non-displays are simply not tolerated on node threads.
        /// even a display of the wrong node is acceptable
        /// a missing node is NOT !!
        internal void Show() {
            // Recorded first so a Show during loading is still honoured by the TO_FINALIZE step.
            m_displayed = true;

            if (m_state == State.LOADING || m_state == State.TO_FINALIZE) {
                return;
            }

            UpdateState(State.DISPLAYED);
        }

        internal void Hide() {
            m_displayed = false;

            // Both loading states put this off; the TO_FINALIZE step calls Hide again when
            // m_displayed is false.
            if (m_state == State.LOADING) {
                return;
            }

            if (m_state == State.TO_FINALIZE) {
                return;
            }

            StartGracePeriod();
        }

        /// <summary>
        /// A grace period begins with IN_GRACE_VISIBLE and then passes the behaviour to the
        /// manager's StartGracePeriod; a refused move, e.g. from FREE, hands the behaviour back to
        /// the manager instead.
        /// </summary>
        private void StartGracePeriod() {
            if (State == State.IN_GRACE_VISIBLE || State == State.IN_GRACE_HIDDEN) {
                return;
            }

            var success = UpdateState(State.IN_GRACE_VISIBLE);
             if (!success) {
                 Debug.LogError("forbidden grace period");
                m_manager.GiveNodeBehaviour(this);
                return;
            }
             
            m_manager.StartGracePeriod(this);
        }

        private void LoadMeshData(VSOctreeContextNode root, VSOctreeNodeBehaviour parent) {
            // A plain load ends up shown unless Hide arrives before the TO_FINALIZE step.
            m_displayed = true;
            
            IsSubRoot = false;

            if (root.IsNull) {
                LogError("Trying to load a node but it is NULL");
            }

            if (root.GetNode().IsToDisplayGPU()) {
                LogFormat("preparing to display full subtree of {0} nodes", new object[] { root.GetNode().GetNbDescendants() + 1 });
            }

            // Only the root's own point count sizes the buffers, as plain nodes have no additional
            // nodes.
            var nbPoints = (int)root.GetNode().GetNbEigenPoints();
            FillMeshData(nbPoints, null, root, parent);
        }

        internal void LoadMeshDataSubRoot(VSOctreeContextNode root, VSOctreeNodeBehaviour parent, [CanBeNull] List<VSOctreeContextNode> additionalNodes, int totalPointsInAdditionalNodes) {
            // True when rebuilding the subroot this behaviour already holds; otherwise it should
            // be a fresh FREE behaviour without a node, and mismatches are only logged.
            var isNewSubRoot = root == m_nodeContext;
            
            if (isNewSubRoot) {
                Log("reconstructing mesh data. did we just make a segmentation ?");
            }
            else {
                if (!m_nodeContext.IsNull) {
                    LogError("Loading Mesh Data Sub Root : supposed to not have node");
                }

                if (State != State.FREE) {
                    LogError($"Loading Mesh Data Sub Root : supposed to be new nodes but State is not FREE, is instead : {State}");
                }
            }
            
            IsSubRoot = true;

            // Buffers are sized for the root plus all additional nodes, e.g. 1000 root points and
            // 3000 additional points give 4000.
            var nbPoints = totalPointsInAdditionalNodes + (int)root.GetNode().GetNbEigenPoints();
            FillMeshData(nbPoints, additionalNodes, root, parent);
            
            // FillMeshData normally leaves the state at TO_FINALIZE, so Show only records
            // m_displayed and the TO_FINALIZE step then displays the mesh.
            Show();
        }

        private void FillMeshData(int totalPoints, IEnumerable<VSOctreeContextNode> nodes, VSOctreeContextNode root, VSOctreeNodeBehaviour parent) {
            // UpdateState never refuses LOADING, so this also lets an already displayed subroot be
            // rebuilt.
            UpdateState(State.LOADING);

            m_isLoading = true;
            m_nodeContext = root;

            m_data.Prepare(totalPoints, parent);

            // Each FillMesh call gets the count written so far and returns the new count, so the
            // root fills from 0 and each additional node appends; e.g. 800 then 200 gives 1000.
            // Only the root's containment is kept.
            var firstFillState =
                root.FillMesh(m_data, 0, null, out m_stateOfCurrentMesh);

            var partsCount = 1;

            if (nodes != null) {
                foreach (var node in nodes) {
                    firstFillState = node.FillMesh(m_data, firstFillState, root, out _);
                    partsCount += 1;
                }
            }

            if (firstFillState == 0) {
                LogWarning("built an empty node mesh " + m_stateOfCurrentMesh);
            }

            // This final count, not totalPoints, is the length uploaded in
            // FinalizeMeshOnMainThread.
            m_data.actualLength = firstFillState;
            m_data.nodesCount = partsCount;

            m_data.EndLoad();

            // Both checks only warn when state or context changed during the fill; the move to
            // TO_FINALIZE below is tried anyway.
            if (State != State.LOADING || m_nodeContext != root) {
                LogWarning("node is not in loading mode anymore when filling submeshes");
            }

            if (State != State.LOADING || m_nodeContext != root || !m_isLoading) {
                LogWarning("???");
            }

            m_isLoading = false;
            UpdateState(State.TO_FINALIZE);
        }

        public void Release() {
            // Scoring is reached through the node context, so it must forget this display before
            // the context is dropped.
            Scoring?.ForgetDisplay(this);
            m_nodeContext = default;
            ReleaseData();
        }

        public void ReleaseData() {
            m_data.Release();
        }

        public Vector3 GetHoveredPoint(Vector3 origin, Vector3 direction, double maxDistance, double granularity, int i) {
            if (m_nodeContext.IsNull) {
                // Negative infinity stands for no point when there is no node.
                return Vector3.negativeInfinity;
            }

            return m_nodeContext.GetNode().getHoveredPoint(origin, direction, maxDistance, granularity, i, m_data);
        }
        

        public void ConstructMesh(VSOctreeContextNode node, bool force, [CanBeNull] VSOctreeNodeBehaviour parent) {
            // Previous point data is dropped before any rebuild.
            m_data.Release();

            var scoring = node.Scoring;

            if (IsRoot) {
                // Root and subroot builds go through the scoring object's off-thread builders;
                // plain nodes fill their data right here on the calling thread.
                scoring.BuildTopLevelOffThread(node.GetOctreeContext(), this);
            }
            else if (IsSubRoot) {
                // if parent is null we have a problem !!
                scoring.BuildSubLevelOffThread(this, node, parent);
            }
            else {
                LoadMeshData(node, parent);
            }
        }

        public void InitTest(VSOctreeContextNode node) {
            // Sets the node context directly, with no state change or data load.
            m_nodeContext = node ;
        }
    }
}
