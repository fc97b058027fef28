/*
 * Keeps octree node behaviours that have left the display for a while, keyed by their context
 * node, so they can be rescued before being returned to PointCloudManager through
 * GiveNodeBehaviour. StartPeriod stamps the entry with the current time. PeriodicalCleanup runs at
 * most every 0.25 s and goes through a snapshot oldest first. It turns visible entries hidden
 * after visibleTime, and releases entries past totalTime or while the total point count exceeds
 * Max. Dictionary edits lock the dictionary. Has, Rescue and the cleanup body all lock the
 * instance, so they never overlap.
 */
using JetBrains.Annotations;
using Script.PointCloudDisplay;
using Script.PointCloudDisplay.Context;
using Script.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Script.General.Managers
{
	internal class GracePeriod
	{

		internal GracePeriod( PointCloudManager manager)
		{
			this.manager = manager;
		}

		/// <summary>
		/// Point budget for everything in grace; cleanup evicts oldest entries while the remaining
		/// total is above it.
		/// </summary>
		internal long Max = 50_000_000;

		public Int64 PointsInGracePeriod => m_pointsInGracePeriod;

		internal void StartPeriod ([NotNull] VSOctreeNodeBehaviour behaviour, VSOctreeContextNode ocNode)
		{
			var now = DateTime.Now;
			var grace = new Grace() { TimeOfGrace = now, behaviour = behaviour, node = ocNode };
			lock ( m_dictionary) {

				// A node already in grace is logged and its first entry, with its original time,
				// is kept.
				if (!m_dictionary.TryAdd( ocNode, grace)) {
					LogError( $"failed to add grace: {ocNode} : already in gracePeriod");
				}
			}
		}

		[MethodImpl (MethodImplOptions.Synchronized)]
		internal bool Has (VSOctreeContextNode node)
		{
			return m_dictionary.ContainsKey( node);
		}

		[MethodImpl (MethodImplOptions.Synchronized)]
		internal bool Rescue ([NotNull] VSOctreeContextNode ocNode, out VSOctreeNodeBehaviour behaviour)
		{
			behaviour = null;
			if (!Remove( ocNode, out behaviour)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false when skipped by the throttle or by a run already in progress, true
		/// otherwise, even if an exception was caught.
		/// </summary>
		internal bool PeriodicalCleanup (TimeSpan visibleTime, TimeSpan totalTime)
		{
			lock (this)
			{
				var now = DateTime.Now;
				// The time test comes first, so a throttled call never takes the flag; the flag is
				// released at the end only by runs that set it. The default last time lets the
				// first call through.
				if ( (now < m_lastCleanupTime + CLEANUP_TIME)
				   || 1 == Interlocked.CompareExchange( ref m_cleanupLock, 1, 0)) {
					return false;
				}

				try {
					var cleanedPointsThisTime = 0L;
					var nodesCleanedThisTime = 0;
					var nodesHiddenToday = 0;
					var countVisible = 0;
					var countHidden = 0;

					List<Grace> asList;
					lock (m_dictionary)
					{
						// Works on a copy so entries can be removed from the dictionary inside the
						// loop.
						asList = m_dictionary.Values.ToList();
					}

					// The point counter is only written here; it is recomputed from the listed
					// nodes and replaced if it differs.
					var previousPointsInGrace = asList.Sum( p => p.node.GetNbNodePoints());
					if (previousPointsInGrace != m_pointsInGracePeriod) {
						LogError( $"unexpected number of points :  {previousPointsInGrace}, was thinking {m_pointsInGracePeriod}");
						m_pointsInGracePeriod = previousPointsInGrace;
					}

					// Sorting by TimeOfGrace ascending makes the size-based eviction below take
					// the oldest entries first.
					asList.Sort();

					foreach (var grace in asList) {
						var node = grace.node;
						var behaviour = grace.behaviour;
						var current = behaviour.NodeContext;
						if (current != node) {
							LogError( $"node {node} is desynchronized in grace period, we're looking at {current}");
						}

						var state = grace.behaviour.State;
						switch (state)
						{
							case State.IN_GRACE_HIDDEN:
								++countHidden;
								break;
							case State.IN_GRACE_VISIBLE:
								++countVisible;
								break;
							case State.DISPLAYED:
								PointCloudManager.LogWarning( $"node {grace.behaviour.NodeContext} is in grace and DISPLAYED. removing");
								// A displayed node is dropped without handing its behaviour back
								// to the manager.
								Remove ( node, out _, behaviour);
								break;
							default:
								LogError( $"node {grace.behaviour.NodeContext} is in grace with a wrong state : {state}. removing");
								Remove ( node, out _, behaviour);
								break;
						}

						// Example with Max 50M, 60M points and 4M per node: the first three nodes
						// go (60, 56, 52 > 50), then 60 − 12 = 48 stops size eviction.
						if (now > ( grace.TimeOfGrace + totalTime)
						   || previousPointsInGrace - cleanedPointsThisTime > Max) {
							if (behaviour.State != State.IN_GRACE_VISIBLE && behaviour.State != State.IN_GRACE_HIDDEN) {
								PointCloudManager.LogDebug( $"$oldest node is not in an IN_GRACE state but {behaviour.State}");
							} else if (Remove( node, out var values, behaviour)) {
								cleanedPointsThisTime += node.GetNbNodePoints();
								nodesCleanedThisTime++;
								manager.GiveNodeBehaviour( values);
							} else {
								LogError( $"node {node} couldn't be removed from grace period");
							}
						} else if (now >= ( grace.TimeOfGrace + visibleTime)
							&& behaviour.State == State.IN_GRACE_VISIBLE) {
							behaviour.UpdateState ( State.IN_GRACE_HIDDEN);
							nodesHiddenToday++;
						}
					}

					m_pointsInGracePeriod =  previousPointsInGrace - cleanedPointsThisTime;
					m_lastCleanupTime = DateTime.Now;
					m_nodesVisible = countVisible;
					m_nodesHidden = countHidden;
				}
				catch (Exception e) {
					LogError( $"problem during cleanup: {e}");
				}
				m_cleanupLock = 0;
				return true;
			}
		}

		private bool Remove ([NotNull] VSOctreeContextNode node, out VSOctreeNodeBehaviour behaviour, VSOctreeNodeBehaviour whatWeThink = null)
		{
			behaviour = null;

			lock (m_dictionary)
			{
				if (!m_dictionary.Remove( node, out var grace)) {
					return false;
				}

				behaviour = grace.behaviour;

			}
			return true;
		}

		/// <summary>
		/// This count is live, while the two counts below hold the totals from the last completed
		/// cleanup.
		/// </summary>
		public int NodesInGracePeriod => m_dictionary.Count;

		public int InGraceVisible => m_nodesVisible;

		public int InGraceHidden => m_nodesHidden;

		/// <summary>
		/// Entries order by grace start time only, which is what the cleanup sort relies on.
		/// </summary>
		private struct Grace : IComparable<Grace>
		{
			public DateTime TimeOfGrace;
			[NotNull] public VSOctreeNodeBehaviour behaviour;
			[NotNull] public VSOctreeContextNode node;

			public int  CompareTo(Grace other) => TimeOfGrace.CompareTo( other.TimeOfGrace);
		}

		private Script.Util.Log LogError = PointCloudManager.LogError;
		private readonly PointCloudManager manager;

		private readonly ConcurrentDictionary<VSOctreeContextNode, Grace> 
			m_dictionary = new  ConcurrentDictionary<VSOctreeContextNode, Grace>();

		private static readonly TimeSpan CLEANUP_TIME = TimeSpan.FromSeconds( 0.25);

		
		private int m_maxNodesInGraceUpdatedInOneFrame = 100;
		private long m_pointsInGracePeriod;
		private int m_nodesVisible;
		private int m_nodesHidden;
		private DateTime m_lastCleanupTime = default;
		private Int32 m_lastCleanupIndex = -1;
		private Int32 m_cleanupLock = 0;

		/// <summary>
		/// convenient for tests
		/// </summary>
		public void TestMode ()
		{
			// Replaces the error logger so tests run without error output.
			var nullLogger = new NullLogger ("TEST GRACE");
			LogError = nullLogger.LogError;
		}
	}
}
