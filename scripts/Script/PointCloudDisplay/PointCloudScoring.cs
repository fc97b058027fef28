/*
 * Ranks the flattened nodes of a point-cloud octree against a camera frustum and turns the ranking
 * into one-at-a-time load and unload steps for node display behaviours. BuildTopLevelOffThread
 * loads the shallow static levels into one root behaviour and returns the nodes at the static
 * depth. BuildScoring flattens those subtrees depth-first into parallel arrays, where each entry
 * stores its descendant count so a whole subtree can be skipped by index arithmetic. Score fills
 * nextSort, converges it under the budget and rotates the three Sort buffers. LoadNext then takes
 * one operation from currentSort and shows or hides one node. Per-index Display holders and the
 * displayedNodes bit set are guarded by locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Script.General;
using Script.General.Managers;
using Script.PointCloudDisplay.Context;
using Script.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;

namespace Script.PointCloudDisplay
{
  public class PointCloudScoring
  {
    public readonly int ID;
    /// <summary>
    /// Score fills nextSort, and the rotation at its end moves nextSort to currentSort, currentSort
    /// to bufferSort and bufferSort to nextSort. BuildScoring creates all three over the same node
    /// array.
    /// </summary>
    private Sort currentSort = null;
    private Sort bufferSort = null;
    private Sort nextSort = null;
    private bool m_scoring = false;
    /// <summary>
    /// Counts completed scoring passes. Each pass resets nextSort with the next value before
    /// filling it.
    /// </summary>
    private ulong scoreID;
    private readonly PointCloudManager m_manager;
    private readonly Display m_topLevelDisplay = new Display();
    private VSOctreeContextNode[] nodes;
    /// <summary>
    /// Holds one bit per flattened node. DisplayBehaviour sets it to whether a behaviour is
    /// assigned, and UnDisplay clears it while keeping the behaviour. Every write locks the
    /// BitArray itself.
    /// </summary>
    private BitArray displayedNodes;
    /// <summary>
    /// Each element is a separate holder object, so a single index can be locked and its behaviour
    /// swapped without locking the whole array.
    /// </summary>
    [ItemNotNull] private Display[] displays;
    private List<ScorableNodeData> nodeData;
    /// <summary>
    /// Maps each octree node kept by BuildScoring to its flattened index. It is used to find a
    /// behaviour's slot, a sub-root's display and a node's data when its descendant count is fixed
    /// up.
    /// </summary>
    private readonly Dictionary<VSOctreeNode, int> nodeIndices = new Dictionary<VSOctreeNode, int>();
    private const double SQRT_3 = 1.7320508075688772;
    private const float PointFarsizeMaxAllowed = 0.05f;
    private int m_numberNodesToMesh;
    private int m_numberNodesToGPU;
    private Material m_lineMat;
    /// <summary>
    /// Holds the region last applied to the meshes. CheckRegion compares regions by reference, and
    /// ScoreAndMaybeSkip skips subtrees this region excludes.
    /// </summary>
    private IRvRegion m_lastRegion = null;
    private static readonly NullLogger Logger = new NullLogger("[Octree Manager] ");

    /// <summary>
    /// Becomes true only once BuildScoring has produced the nodes array and the manager reports
    /// this scoring as active.
    /// </summary>
    public bool Ready => nodes != null && IsActive;
    public Sort LatestSort => bufferSort;
    public event Action<Sort> OnScored;
    private PointCloudManager.Parameters Params => m_manager.Params;

    private bool IsActive => m_manager.IsActive(this);


    /// <summary>
    /// Mutable holder for the behaviour shown at one flattened index. Assigned relies on the
    /// behaviour type's implicit bool conversion.
    /// </summary>
    private class Display
    {
      [CanBeNull]
      internal VSOctreeNodeBehaviour bh = null;

      internal bool Assigned => bh;
      internal State State => bh?.State ?? State.UNDEFINED;
    }

    /// <summary>
    /// Frame of the backtracking stack used by Score. scoreIndex is the entry's position in the
    /// sort, endIndex is the last flattened index of the node's subtree, and score is the running
    /// maximum over the node and its scored descendants.
    /// </summary>
    private struct StackNode
    {
      internal readonly int scoreIndex;
      internal readonly int nodeIndex;
      internal readonly int endIndex;
      internal float score;

      public StackNode(int scoreIndex, int nodeIndex, int nodeDescendants, float theScore)
      {
        this.scoreIndex = scoreIndex;
        endIndex = nodeIndex + nodeDescendants;
        score = theScore;
        this.nodeIndex = nodeIndex;
      }

      /// <summary>
      /// Folds a descendant's score into an open frame. The 1.000001 factor keeps the parent
      /// strictly above a positive child score that equals or beats it. For example, a parent at
      /// 0.5 with a child at 0.5 becomes 0.5000005.
      /// </summary>
      public StackNode(StackNode prev, float childScore)
      {
        scoreIndex = prev.scoreIndex;
        endIndex = prev.endIndex;
        score = Math.Max(childScore * 1.000001f, prev.score);
        nodeIndex = prev.nodeIndex;
      }
    }

    public PointCloudScoring(PointCloudManager man, int id)
    {
      m_manager = man;
      ID = id;
      m_lineMat = man.LineMaterial;
    }

    public string NameNode(int index) => Node(index)?.getNodeStringGlobalId() ?? $"no node at {index}";

    [CanBeNull]
    private VSOctreeNode Node(int index) => nodes[index].GetNode();

    private VSOctreeContextNode ContextNode(int index) => nodes.GuardedIndex(index, new VSOctreeContextNode());


    /// <summary>
    /// Empties the slot and clears its displayed bit without hiding the behaviour. It does nothing
    /// for behaviours without a node context or whose node this scoring never indexed.
    /// </summary>
    public void ForgetDisplay(VSOctreeNodeBehaviour behaviour)
    {
      if (behaviour.NodeContext.IsNull)
        return;
      if (!nodeIndices.TryGetValue(behaviour.NodeContext.GetNode(), out int index))
        return;

      DisplayBehaviour(null, index);
    }

    /// <summary>
    /// Pushes a new region to the root behaviour and every assigned node behaviour, and only then
    /// records it. Before BuildScoring, when displays is null, nothing is updated and the region is
    /// not recorded.
    /// </summary>
    public void CheckRegion(VSOctreeContext octree)
    {
      var region = octree.GetRegion();


      if (ReferenceEquals(region, m_lastRegion) || displays == null) return;
      m_topLevelDisplay.bh?.PossiblyUpdateMesh(region);
      foreach (var bh in displays.Select(d => d.bh).Where(b => b != null))
      {
        bh.PossiblyUpdateMesh(region);
      }

      m_lastRegion = region;
    }


    /// <summary>
    /// Performs at most one load or unload per call, taking the next operation that fits the
    /// budget. When no valid operation exists, it blocks the calling thread for 10 ms before
    /// returning.
    /// </summary>
    public void LoadNext(ProfileHelper marker)
    {
      if (currentSort == null) return;

      var op = currentSort.GetNextTodo(Params.budget);
      if (!op.IsValid)
      {
        System.Threading.Thread.Sleep(10);
        return;
      }

      var index = op.index;
      
      switch (op.type)
      {
        case LoadOp.OP.Load:
          if (!TryToDisplay(index))
          {
            Debug.LogWarning($"could not load node at index {index}, will retry next frame");
            return;
          }

          break;
        case LoadOp.OP.Unload:
          UnDisplay(index);
          break;
      }
    }

    /// <summary>
    /// Hides the behaviour but leaves it in its Display slot. A later TryToDisplay for the same
    /// index takes the reuse path instead of requesting a new behaviour. The lock order, Display
    /// first and then displayedNodes, matches TryToDisplay.
    /// </summary>
    private void UnDisplay(int idx)
    {
      if (!Ready) return;
      var disp = displays[idx];

      lock (disp)
      {
        if (disp.bh is VSOctreeNodeBehaviour bh)
        {
          VSOctreeContextNode node = bh.NodeContext;
          if (!node.IsNull)
          {
            lock (displayedNodes)
              displayedNodes[idx] = false;

            bh.Hide();
          }
        }
      }
    }


    /// <summary>
    /// The displayed bit follows the behaviour's bool conversion, so passing null both empties the
    /// slot and clears the bit. When called from TryToDisplay, the Display lock is already held,
    /// and Monitor locks are reentrant.
    /// </summary>
    private void DisplayBehaviour([CanBeNull] VSOctreeNodeBehaviour behaviour, int idx)
    {
      if (displays.Length <= idx)
      {
        Debug.LogWarning($"(DisplayBehaviour) Error displaying node at index {idx}/{displays.Length}");
        return;
      }
      lock (displays[idx])
        displays[idx].bh = behaviour;

      lock (displayedNodes)
        displayedNodes[idx] = behaviour;
    }


    /// <summary>
    /// A null node yields a null depth, which compares unequal, so it is never a sub-root.
    /// </summary>
    private bool IsSubRoot(VSOctreeNode node) => node?.GetDepth() == Params.staticLevels;

    /// <summary>
    /// There are three outcomes. If the node is already shown, it returns true without work. If a
    /// behaviour is parked from an earlier UnDisplay, it is re-marked, refreshed to the last region
    /// and shown again. Otherwise a new behaviour is taken from the manager and stored even when it
    /// is null, in which case false is returned.
    /// </summary>
    private bool TryToDisplay(int idx)
    {
      VSOctreeContextNode node = ContextNode(idx);

      if (node.IsNull)
        return false;

      VSOctreeNode actualNode = node.GetNode();
      VSOctreeNodeBehaviour bh = null;
      VSOctreeNodeBehaviour parent = FindSubRootParent(actualNode);

      var disp = displays[idx];
      lock (disp)
      {
        var existingBh = disp.bh;

        if (existingBh != null)
        {
          if (!displayedNodes[idx])
          {
            DisplayBehaviour(existingBh, idx);
            existingBh.PossiblyUpdateMesh(m_lastRegion);
            m_manager.ShowNode(existingBh, node, parent);
          }

          return true;
        }

        bh = m_manager.TakeNodeBehavior(node);
        DisplayBehaviour(bh, idx);
      }

      if (bh == null)
        return false;

      bh.IsSubRoot = IsSubRoot(actualNode);
      m_manager.ShowNode(bh, node, this, parent);

      return true;
    }

    /// <summary>
    /// Climbs to the ancestor at the static-level depth and returns the behaviour displayed there.
    /// For example, with staticLevels 3, a node at depth 5 takes two getParent steps. Nodes at or
    /// above that depth, or ancestors never indexed, give null.
    /// </summary>
    private VSOctreeNodeBehaviour FindSubRootParent(VSOctreeNode node)
    {
      var parentDepth = node.GetDepth() - Params.staticLevels;
      if (parentDepth <= 0)
        return null;

      for (var i = 0; i < parentDepth; i++)
        node = node.getParent();
      return nodeIndices.TryGetValue(node, out int sr) ? displays[sr].bh : null;
    }

    /// <summary>
    /// Assigning the same behaviour again is allowed; only a different one throws. The walk keeps
    /// nodes shallower than staticLevels for the root mesh, summing their eigen points. Nodes at or
    /// past that depth are returned as sub-roots, and the walk does not continue beneath them.
    /// </summary>
    public List<VSOctreeContextNode> BuildTopLevelOffThread(VSOctreeContext octree, VSOctreeNodeBehaviour behaviour)
    {
      if (m_topLevelDisplay.Assigned && m_topLevelDisplay.bh != behaviour)
        throw new IllegalOperationException("scorings can only be build once !");
      
      m_lastRegion = octree.GetRegion();

      m_topLevelDisplay.bh = behaviour;
      var depthStatic = Params.staticLevels;
      List<VSOctreeContextNode> subroots = new List<VSOctreeContextNode>();
      var totalStatic = 0;
      var nodesStatic = new List<VSOctreeContextNode>();
      var root = octree.GetRoot();
      octree.Walk(node =>
      {
        if (node.GetNode().GetDepth() >= depthStatic)
        {
          subroots.Add(node);
          return false;
        }

        var descendants = (int)node.GetNode().GetNbEigenPoints();
        totalStatic += descendants;
        nodesStatic.Add(node);
        return true;
      });
      behaviour.LoadMeshDataSubRoot(root, null, nodesStatic, totalStatic);
      behaviour.IsRoot = true;
      return subroots;
    }


    /// <summary>
    /// Assigns flattened indices in visit order and checks that each new index equals
    /// nodeData.Count. Sub-roots are always kept, while other nodes are rejected when smaller than
    /// minNodeSize or holding no more points than smallNodeThreshold. A node marked for GPU display
    /// adds itself plus all its descendants to the GPU count and returns false. The second callback
    /// writes the final descendant total back into the stored entry.
    /// </summary>
    internal void BuildScoring(List<VSOctreeContextNode> toMake)
    {
      var contextNodes = new List<VSOctreeContextNode>();
      nodeData = new List<ScorableNodeData>();
      nodeIndices.Clear();
      var index = 0;
      var minNodeSize = m_manager.Params.minNodeSize;
      var threshold = m_manager.Params.smallNodeThreshold;
      foreach (VSOctreeContextNode subRoot in toMake)
      {
        subRoot.ReduceChildren(
          contextNode =>
          {
            if (!IsSubRoot(contextNode.GetNode()))
            {
              var size = contextNode.GetBoundingBox().size();

              if (size < minNodeSize || contextNode.GetNode().getNbEigenAndDescendantPoints() <= threshold)
                return false;
            }

            VSOctreeNode node = contextNode.GetNode();
            if (index != nodeData.Count)
              throw new InvalidDataException("index mismatch");
            nodeIndices[node] = index;
            nodeData.Add(new ScorableNodeData(contextNode));
            contextNodes.Add(contextNode);
            
            index++;
            
            //this node is a non-displayable -> push it on the gpu
            if (node.IsToDisplayGPU())
            {
              m_numberNodesToGPU += node.GetNbDescendants() + 1;
              return false;
            }

            m_numberNodesToMesh += 1;
            return true;
          },
          (cn, totalDescendants) =>
          {
            var node = cn.GetNode();
            if (totalDescendants > node.GetNbDescendants())
              throw new InvalidDataException("descendant counting failed");
            if (!nodeIndices.TryGetValue(node, out int dataIndex))
              throw new InvalidDataException("node not found in indices");
            // The List indexer returns a copy of the struct, so the modified copy must be written
            // back or the count is lost.
            var data = nodeData[dataIndex];//copy struct to modify descendants
            data.descendants = totalDescendants;
            nodeData[dataIndex] = data;
          }
        );
      }
      int count = contextNodes.Count;
      var nidsarray = nodeData.ToArray();
      // All three sorts share one node-data array.
      nextSort =  new Sort(nidsarray,count);
      currentSort = new Sort(nidsarray, count);
      bufferSort = new Sort(nidsarray, count);
      displays = contextNodes.Select(n => new Display()).ToArray();
      displayedNodes = new BitArray(count);
      nodes = contextNodes.ToArray();
    }

    /// <summary>
    /// Walks the flattened nodes in index order. ScoreAndMaybeSkip returns how far to advance, so a
    /// rejected node at index 4 with 3 descendants moves i straight to 8. In backtracking mode,
    /// each kept node with descendants opens a frame covering its subtree. Once i passes the
    /// frame's end, the best score seen inside is written back to the node's entry. A thrown
    /// exception is logged and skips the buffer rotation, so currentSort keeps the previous result.
    /// </summary>
    internal void Score(FrustumDefinition fd, Matrix4x4? transform = null)
    {
      if (fd == null) return;
      FrustumDefinition frustum = fd.Transformed(transform);
      if (!Ready) return;

      try
      {
        nextSort.Reset(scoreID + 1);
        m_scoring = true;
        var i = 0;
        var num = nodes.Length;
        RvBox visitor = new RvBox();
        Vector3[] cornerBuffer = new Vector3[8];

        int skip;
        bool add;
        Score score;
        if (DoStackBacktrack)
        {
          var stack = new StackNode[13];
          var stackPointer = -1;

          while (i < num)
          {
            (skip, add, score) = ScoreAndMaybeSkip(frustum, i, nextSort, visitor, cornerBuffer);
            if (skip == 0) return; // the nodes were cleared (Clear) during this pass: it is dropped
            i += skip;
            if (add)
            {
              ScorableNodeData source = nodeData[score.nodeIndex];
              var newIndex = nextSort.Add(score);

              // Passes this node's score to the nearest open ancestor frame before possibly
              // opening its own.
              if (stackPointer >= 0)
              {
                var top = stack[stackPointer];
                stack[stackPointer] = new StackNode(top, score.value);
              }

              if (source.descendants > 0)
              {
                stackPointer++;
                stack[stackPointer] = new StackNode(newIndex, score.nodeIndex, source.descendants, score.value);
              }
            }

            // Closes every frame whose subtree lies wholly behind i. For example, a parent at
            // index 2 with 3 descendants (end 5) and a 0.4 score, whose child scored 0.7, is
            // updated to 0.7000007 once i reaches 6. That value is then carried up to the
            // enclosing frame.
            while (stackPointer >= 0 && stack[stackPointer].endIndex < i)
            {
              var popped = stack[stackPointer];

              nextSort.Update(popped.scoreIndex, popped.nodeIndex, popped.score);
              stackPointer--;
              //transmit to prev
              if (stackPointer>= 0)
              {
                var top = stack[stackPointer];
                stack[stackPointer] = new StackNode(top, popped.score);
              }
            }
            
            
          }
        }
        else
        {
          while (i < num)
          {
            (skip, add, score) = ScoreAndMaybeSkip(frustum, i, nextSort, visitor, cornerBuffer);
            if (skip == 0) return;
            i += skip;
            if (add)
              nextSort.Add(score);
          }
        }

        // Sorting and convergence must finish before the rotation, so currentSort only ever
        // receives a completed sort.
        nextSort.SortAndConverge(this, Params.budget);
        m_scoring = false;
        OnScored?.Invoke(nextSort);
        scoreID += 1;

        (bufferSort, nextSort, currentSort) = (currentSort, bufferSort, nextSort);
      }
      catch (Exception e)
      {
        Debug.LogError("error while scoring !");
        Debug.LogException(e);
        m_scoring = false;
      }
    }

    /// <summary>
    /// Returns a step of 0 when index is past the node data, for example after Clear. A subtree
    /// outside the region is skipped whole. A score in (0, 1] adds the node and advances by one so
    /// its children are scored too. Any other score skips the subtree and marks every displayed
    /// node in it as unloadable. For example, index 10 with 2 descendants checks 10, 11 and 12 and
    /// returns a step of 3.
    /// </summary>
    private (int skip, bool add, Score score) ScoreAndMaybeSkip(FrustumDefinition frustum, int index, Sort sort, RvBox visitor,
                                    Vector3[] cornerBuffer)
    {
      Score score = default;
      if (index >= nodeData.Count) return (0, false, score);
      var node = nodeData[index];
      var howMuchToSkip = node.descendants;
      node.ToBoundingBox(visitor);
      
      if (m_lastRegion?.Contains(visitor) == IntersectState.Excluded)
      {
        return (howMuchToSkip + 1, false, score);
      }
      
      var scoreValue = frustum.ComputeScoreSimpleVersionRevisited(node);
      if (scoreValue is > 0 and <= 1)
      {
        score = new Score { nodeIndex = index, value = (float)scoreValue };
        return (1, true, score);
      }

      for (int j = 0; j <= howMuchToSkip; j++)
      {
        if (IsDisplayed(index + j)) sort.CanUnload(index + j);
      }

      return (howMuchToSkip + 1, false, score);
    }


    /// <summary>
    /// Despite its name, distSqr holds the plain Euclidean distance. An eye inside the node sphere
    /// scores 1. Nodes farther than radius / (pixelSizeTan × percentageOfScreenWidthBeforeCull)
    /// score -1.
    /// </summary>
    public static double ComputeScoreSimpleVersionRevisited(ScorableNodeData node, FrustumDefinitionDesktop f)
    {
      var (insideFrustum, touchesFrustum) = f.TestSphere(node);
      var eyePosition = f.ActualPosition;
      
      var nodeCenter = node.boundsCenter;

      var distSqr = Vector3.Distance(eyePosition, nodeCenter);
      if (distSqr < node.SphereRadius)
        return 1;
      
      var fovTan = f.pixelSizeTan;

      var distMax = (node.SphereRadius / (fovTan * f.percentageOfScreenWidthBeforeCull));
      
      if (distSqr > distMax)
        return -1;
      
      var gm = GlobalManager.Instance;


      // Outside the frustum, only nodes within the combined radii score, and only above 0.5. For
      // example, a radius of 1 plus a global radius of 3 gives 4: distance 1.5 scores 0.625, while
      // distance 2.5 gives 0.375 and is rejected.
      if (!insideFrustum)
      {
        var fcr = node.SphereRadius + gm.SphereRadius;

        if (distSqr < fcr)
        {
          var tscore = (fcr - distSqr) / fcr;
          return tscore <= 0.5 ? -1 : tscore;
        }

        return -1;
      }
      // Inside the frustum, the result is the weighted mean of four terms in [0, 1] for depth,
      // nearness, alignment and closeness to the global sphere. The alignment term is 1 straight
      // ahead and 0 at MaxAngleInDeg. For example, a 60° limit gives cos 0.5, so a dot product of
      // 0.75 yields 0.5.
      var distanceProgression = distSqr / distMax;
      var direction = (nodeCenter - eyePosition).normalized;
      var directionProgression = Vector3.Dot(f.forward, direction);
      
      var sphereRadius = gm.SphereRadius;
      var depthLimit = gm.DepthLimit;
      var cos = Mathf.Cos(Mathf.Max(gm.MaxAngleInDeg, 0.0001f) * Mathf.Deg2Rad);
      var sp = Mathf.Max(0, sphereRadius - (float)distSqr) / sphereRadius;
      var db = Mathf.Max(0, (float)(1 - distanceProgression));
      var dp = (float)(depthLimit - node.depth) / depthLimit;
      var fb = Mathf.Max(0, ((directionProgression - cos) / (1 - cos)));
      
      var w0 = gm.DistCoef;
      var w2 = gm.DepthCoef;
      
      var w1 = gm.ForwardCoef;
      var w3 = gm.SphereCoef;

      return (dp * w2 + db * w0 + fb * w1 + sp * w3) / (w0 + w2 + w1 + w3);
    }

    /// <summary>
    /// Works like the revisited score, with three differences. The cutoff distance is granularity /
    /// oldPixelSizeTan scaled by frustumCutoff. The near-ring and final results must also beat
    /// MinScoring. The distance term is normalised by DistMaxAcceptable, and nodes past that
    /// progression are rejected.
    /// </summary>
    public static double ComputeScoreSimpleVersion(ScorableNodeData node, ScoringFields scoring, FrustumDefinitionDesktop f)
    {
      var (insideFrustum, touchesFrustum) = f.TestSphere(node);
      
      var eyePosition = f.ActualPosition;
      
      var nodeCenter = node.boundsCenter;

      var distSqr = Vector3.Distance(eyePosition, nodeCenter);


      var settings = scoring.settings;
      var userParams = settings.userParams;
      var fovTan = f.oldPixelSizeTan;
      var distMax = (node.granularity / fovTan);

      var direction = (nodeCenter - eyePosition).normalized;
      var frustumCutoff = userParams.frustumCutoff;
      if (distSqr < node.SphereRadius)
        return 1;
      var gm = GlobalManager.Instance;
       
      if (distSqr > distMax * frustumCutoff)
        return -1;


      if (!insideFrustum)
      {
        var fcr = node.SphereRadius + gm.SphereRadius;

        if (distSqr < fcr)
        {
          var tscore = (fcr - distSqr) / fcr;

          return tscore <= gm.MinScoring ? -1 : tscore;
        }

        return -1;
      }

      var distanceProgression = distSqr / distMax;

      if (distanceProgression > gm.DistMaxAcceptable)
        return -1;
      
      var directionProgression = Vector3.Dot(f.forward, direction);
      var sphereRadius = gm.SphereRadius;
      var maxDist = gm.DistMaxAcceptable;
      var depthLimit = gm.DepthLimit;
      var cos = Mathf.Cos(Mathf.Max(gm.MaxAngleInDeg, 0.0001f) * Mathf.Deg2Rad);
      var sphereProgression = Mathf.Max(0, (float)(sphereRadius - distSqr)) / sphereRadius;
      var distanceScore = Mathf.Max(0, (float)(maxDist - distanceProgression)) / maxDist;
      var depthScore = (float)(depthLimit - (node.depth)) / depthLimit;
      var directionScore = Mathf.Max(0, ((directionProgression - cos) / (1 - cos)));
      var distCoef = gm.DistCoef;
      var depthCoef = gm.DepthCoef;
      var forwardCoef = gm.ForwardCoef;
      var sphereCoef = gm.SphereCoef;
      var sum = (depthScore * depthCoef + distanceScore * distCoef + directionScore * forwardCoef +
                 sphereProgression * sphereCoef) / (distCoef + depthCoef + forwardCoef + sphereCoef);

      if (sum < gm.MinScoring) return -1;
      return sum;
    }

    /// <summary>
    /// Clamps the distance to the sphere surface at 1E-10 so an eye on or inside the sphere still
    /// gives a finite angular granularity. The node is rejected when that granularity falls below
    /// the pixel tangent, or when the target quantum, widened by aroundGranularity outside the
    /// frustum, reaches the node granularity. The result scales by 1 fully inside, 0.8 when
    /// touching, or sphereMultiplier outside.
    /// </summary>
    internal static double ComputeScoreOld(ScorableNodeData node, ScoringFields scoring, FrustumDefinitionDesktop f)
    {
      var eyePosition = f.ActualPosition;
      var sphereRadius = node.SphereRadius;
      var nodeCenter = node.boundsCenter;


      var settings = scoring.settings;
      var userParams = settings.userParams;
      var fovTan = f.pixelSizeTan;

      var notSmallFrustumDist = nodeCenter - eyePosition;

      double distMin = notSmallFrustumDist.magnitude - sphereRadius;

      if (distMin < 1E-10)
        distMin = 1E-10;

      var distGranularity = node.granularity * SQRT_3 / distMin;

      if (distGranularity < fovTan)
        return -1;
      
      var distTimedSphereArea = fovTan * distMin;

      var direction = notSmallFrustumDist.normalized;
      var directionScore = Vector3.Dot(f.forward, direction);

      var (inside, touches) = f.TestSphere(node);
      var q = userParams.targetGranularity;

      var rquant = distTimedSphereArea * q;

      if (!inside)
      {
        rquant *= userParams.aroundGranularity;
      }

      if (!(rquant < node.granularity))
        return -1;

      var screenOccupied = inside ? (touches ? 0.8 : 1d) : userParams.sphereMultiplier;

      return directionScore * distGranularity * screenOccupied;
    }

    /// <summary>
    /// Starts from 0, so an empty or all-negative span returns 0.
    /// </summary>
    private double Max(Span<double> values)
    {
      var max = 0.0;
      foreach (var i in values)
        max = Math.Max(max, i);

      return max;
    }

    /// <summary>
    /// Because the running maximum starts at 0, the result always falls in [0, 1] despite the clamp
    /// to [-1, 1].
    /// </summary>
    private static double MaxScore(params double[] values)
    {
      var max = 0.0;
      foreach (var i in values)
        max = Math.Max(max, i);

      return Math.Clamp(max, -1, 1);
    }

    /// <summary>
    /// The weight array needs at least four entries, ordered frustum, centered, surround,
    /// granularity.
    /// </summary>
    private double DotProduct(double[] a, double frustumScore, double centeredScore, double surroundScore,
      double granularityScore)
    {
      return a[0] * frustumScore + a[1] * centeredScore + a[2] * surroundScore + a[3] * granularityScore;
    }


    private bool DoStackBacktrack => Params.doBackTrack;


    /// <summary>
    /// Walks down from theNode through nodes holding more points than the threshold, without
    /// collecting them, and stops descending at the levels depth. At the first node at or below the
    /// threshold, its whole subtree down to that depth is collected and its points summed, and the
    /// outer walk goes no deeper. The long total is cast to int for the mesh load.
    /// </summary>
    internal void BuildSubLevelOffThread(VSOctreeNodeBehaviour behaviour, VSOctreeContextNode theNode,
                                         VSOctreeNodeBehaviour parent)
    {
      var (threshold, levels) = Params;
      var totalPoints = 0L;
      List<VSOctreeContextNode> smallNodes = new List<VSOctreeContextNode>();
      theNode.Walk(node =>
      {
        if (node.IsNull) return false;
        if (node.GetNode().GetNbEigenPoints() > threshold)
          return node.GetNode().GetDepth() < levels;

        node.Walk(n =>
        {
          smallNodes.Add(n);
          totalPoints += n.GetNode().GetNbEigenPoints();
          return n.GetNode().GetDepth() < levels;
        });

        return false;
      });
      behaviour.LoadMeshDataSubRoot(theNode, parent, smallNodes, (int)totalPoints);
    }

    public void DrawFrustum() => m_manager.GetCurrentFrustum()?.DrawInGame(m_lineMat);

    /// <summary>
    /// The colour runs from red at MinScoring to green at 1. For example, MinScoring 0.2 and a
    /// score of 0.6 give the midpoint. Editor drawing shows a box for displayed nodes and a cross
    /// for pending ones, while in-game drawing shows displayed nodes only.
    /// </summary>
    public void Drawscores(bool ingame = true)
    {
      IEnumerable<ScoreInfo> infos = LatestSort.GetScores();
      if (!ingame)
      {
        foreach (ScoreInfo info in infos.Where(i => i.isToDisplay))
        {
          VSOctreeContextNode node = nodes[info.nodeIndex];
          RvBox b = node.GetBoundingBox();
          Color color = info.isToDisplay
            ? Color.Lerp(Color.red, Color.green,
              (info.mappedScore - GlobalManager.Instance.MinScoring) / (1 - GlobalManager.Instance.MinScoring))
            : Color.gray;
          if (info.isDisplayed) b.DrawBox(color);
          else b.DrawCross(color);
        }
      }
      else
      {
        foreach (ScoreInfo info in infos.Where(i => i.isToDisplay))
        {
          VSOctreeContextNode node = nodes[info.nodeIndex];
          RvBox b = node.GetBoundingBox();
          Color color = info.isToDisplay
            ? Color.Lerp(Color.red, Color.green,
              (info.mappedScore - GlobalManager.Instance.MinScoring) / (1 - GlobalManager.Instance.MinScoring))
            : Color.gray;
          if (info.isDisplayed) b.DrawBoxInGame(color, m_lineMat);
        }
      }
    }


    /// <summary>
    /// Accepts when the eye is inside the node sphere, or when the given dot value exceeds the cone
    /// cosine. Otherwise, for a non-negative dot used as the distance along the view axis, it
    /// compares the perpendicular distance sqrt(|eye - centre|² - u²) with the node radius plus the
    /// cone radius u × fovTan at that depth.
    /// </summary>
    public static bool TouchesFrustum(ScorableNodeData nodeData, Vector3 eye, Vector3 camDirectVect, double fovCos,
                                       double fovTan, float camDirectVect_U_dot)
    {
      
      if (nodeData.SphereContains(eye)) return true;
        var u_dot = camDirectVect_U_dot;
       var corner = nodeData.boundsCenter;


      if (camDirectVect_U_dot > fovCos)
        return true;
      
      if (u_dot >= 0)
      {
        var sp_dist_sqr = RvUtilGeom.DistanceCarree(eye, corner);

        var sm_dist = u_dot * u_dot;
        var m_dist = Math.Sqrt(sp_dist_sqr - sm_dist);
        if (m_dist <= nodeData.SphereRadius + (u_dot * fovTan))
        {
          return true;
        }
      }

      return false;
    }

    public bool IsDisplayed(int nodeIndex)
    {
      lock (displayedNodes)
        return displayedNodes[nodeIndex];
    }

    /// <summary>
    /// The arrays are replaced before the old behaviours are handed back to the manager. Clearing
    /// nodeData makes a running Score get a step of 0 and abandon its pass.
    /// </summary>
    public void Clear()
    {
      m_scoring = false;
      nodes = Array.Empty<VSOctreeContextNode>();
      var disp = displays;
      displays = Array.Empty<Display>();
      if (disp != null)
        foreach (var display in disp.Where(d=>d.Assigned))
          m_manager.GiveNodeBehaviour(display.bh);
      nodeData?.Clear();
      nodeIndices.Clear();
    }
  }


  internal static class Extensions
  {
    /// <summary>
    /// Builds bounds with an infinite centre and negative infinite size, for use as a no-result
    /// value that IsValid tests against.
    /// </summary>
    public static Bounds InvalidBB() => new Bounds(Vector3.positiveInfinity, Vector3.negativeInfinity);


    public static bool IsValid(this Bounds a) =>
      !a.max.Equals(Vector3.negativeInfinity) && !a.min.Equals(Vector3.positiveInfinity);

    public static float Area2D(this Bounds a) => (a.max.x - a.min.x) * (a.max.y - a.min.y);

    /// <summary>
    /// Centre (0.5, 0.5, 0) and size (1, 1, 0) give the viewport unit square from (0, 0, 0) to (1,
    /// 1, 0).
    /// </summary>
    private static readonly Bounds Clamper = new Bounds(new Vector3(0.5f, 0.5f, 0), new Vector3(1, 1, 0));

    /// <summary>
    /// Projects the eight box corners to viewport space, flattens them to z = 0, grows bounds
    /// around them starting from the first corner, and clips the result to the unit square.
    /// cornerBufer must hold at least eight entries, and the method returns true on every path.
    /// </summary>
    public static bool getOverlapNear(FrustumDefinitionDesktop frustum, RvBox bb, out Bounds result,
                                      Vector3[] cornerBufer)
    {
      result = InvalidBB();
      Bounds bounds = new Bounds();
      bb.cornersNoCheck(cornerBufer);

      for (var i = 0; i < 8; i++)
      {
        var point = cornerBufer[i];
        var projected = (Vector3)frustum.WorldToViewportPoint(point);
        projected.z = 0; //taking into account near clip plane
        if (i == 0)
          bounds = new Bounds(projected, Vector3.zero);
        else
          bounds.Encapsulate(projected);
      }

      result = Clamp(bounds, Clamper);

      return true;
    }

    /// <summary>
    /// Intersects per axis without checking for disjoint bounds, so min can end up above max on an
    /// axis.
    /// </summary>
    public static Bounds Clamp(this Bounds b, Bounds clamp)
    {
      b.min = Vector3.Max(b.min, clamp.min);
      b.max = Vector3.Min(b.max, clamp.max);
      return b;
    }
  }
}
