/*
 * Ranks scored octree nodes and turns a point budget into load and unload operations. Sort
 * receives scores through Add and Update. SortAndConverge then orders them highest first, counts
 * the leading run of already displayed nodes, extends the to-display range while the budget
 * allows, and queues displayed nodes past that range for unloading. GetNextTodo hands out one
 * LoadOp at a time until IsDone, and Reset clears the counters for the next round. ProfileHelper
 * keeps a profiling call shape with empty Begin and End bodies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Script.PointCloudDisplay
{
    /// <summary>
    /// One request for a node index. INVALID, with index -1, means there is nothing to do right
    /// now.
    /// </summary>
    internal struct LoadOp
    {
        public enum OP
        {
            Load,
            Unload,
            Invalid
        };

        internal OP type;
        internal int index;
        public bool IsValid => (type != OP.Invalid);

        public static LoadOp INVALID = new LoadOp { type = OP.Invalid, index = -1 };
    }

    public class ProfileHelper
    {

        public ProfileHelper(string name)
        {
         
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Begin()
        {

        }

        class D : IDisposable
        {
            public  D(ProfileHelper profileHelper)
            {
                m_profileHelper = profileHelper;
            }

            private readonly ProfileHelper m_profileHelper;

            /// <inheritdoc />
            public void Dispose()
            {
                m_profileHelper.End();
            }
        }

        private readonly IDisposable m_disposable;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void End()
        {

        }

        public IDisposable Start(string metadata)
        {
            return m_disposable;
        }
    }

    public class Sort : IComparer<Score>
    {
        private readonly ScorableNodeData[] nodes;
        private readonly Score[] scores;

        public Sort(List<ScorableNodeData> nodeList)
        {
            scores = new Score[nodeList.Count];
            nodes = nodeList.ToArray();
            m_headIndex = 0;
            m_numScored = 0;
            m_numToDisplay = 0;
            usedBudget = 0;
            canUnload = new ConcurrentBag<int>();
        }

        public Sort(ScorableNodeData[] nodeArray, int nodeCount)
        {
            scores = new Score[nodeCount];
            nodes = nodeArray;
            m_headIndex = 0;
            m_numScored = 0;
            m_numToDisplay = 0;
            usedBudget = 0;
            canUnload = new ConcurrentBag<int>();
        }

        private int NextNodeIndex => scores[m_headIndex].nodeIndex;

        public float CutoffScore => m_cutoffScore;

        /// <summary>
        /// Queued points stay counted in unloadablePoints until GetNextTodo hands the node out for
        /// unloading.
        /// </summary>
        public void CanUnload(int nodeIndex)
        {
            canUnload.Add(nodeIndex);
            unloadablePoints += nodes[nodeIndex].points;
        }

        private int AdvanceHead()
        {
            // Increment returns the new value, so minus one is the slot this caller claimed.
            var index = Interlocked.Increment(ref m_headIndex) - 1;
            return scores[index].nodeIndex;
        }

        /// <summary>
        /// Synchronized locks this instance, so concurrent callers each get a distinct operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal LoadOp GetNextTodo(long budget)
        {
            if (IsDone)
            {
                return LoadOp.INVALID;
            }

            var points = m_headIndex < m_numToDisplay ? nodes[NextNodeIndex].points : 0;

            // Loads come first, but only if the points kept, the points still awaiting unload and
            // the next node's points fit together. With budget 1000, used 600, pending 300 and
            // next node 200, the total is 1100, so an unload is returned; a later call then fits
            // 600 + 0 + 200.
            if (m_headIndex < m_numToDisplay && usedBudget + unloadablePoints + points <= budget)
            {
                usedBudget += points;
                return new LoadOp { type = LoadOp.OP.Load, index = AdvanceHead() };
            }

            if (canUnload.TryTake(out var node))
            {
                unloadablePoints -= nodes[node].points;
                return new LoadOp { type = LoadOp.OP.Unload, index = node };
            }

            // Returned both when done and when the next load does not fit and nothing is left to
            // unload. IsDone tells these cases apart.
            return LoadOp.INVALID;
        }

        public bool IsDone => m_headIndex >= m_numToDisplay && canUnload.Count == 0;


        public int NodesScored => m_numScored;
        public int NodesDisplayed => m_headIndex;
        public int NodesToDisplay => m_numToDisplay;
        public long UsedBudget => usedBudget;
        /// <summary>
        /// Points kept plus points queued but not yet unloaded.
        /// </summary>
        public long PointsLoaded => usedBudget + unloadablePoints;

        internal void Reset(ulong id)
        {
            m_headIndex = 0;
            m_numScored = 0;
            m_numToDisplay = 0;
            canUnload.Clear();
            usedBudget = 0;
            unloadablePoints = 0;

            // Restarts the stopwatch, so scoreTime measures from Reset to SortAndConverge.
            Tick();
        }

        public void SortAndConverge(PointCloudScoring scoring, long budget)
        {
            var usedBudgetProv = 0L;

            scoreTime = Tick();
            // Only the first m_numScored slots are sorted, highest score first via Compare.
            Array.Sort(scores, 0, m_numScored, this);
            sortTime = Tick();

            // traverse the first part of the array, adding stuff to the data
            while (m_headIndex < m_numScored && scoring.IsDisplayed(NextNodeIndex))
            {
                var node = nodes[NextNodeIndex];
                // elements with score 0.0f don't matter
                if (scores[m_headIndex].value <= 0.0f || usedBudgetProv + node.points > budget)
                {
                    break;
                }

                usedBudget += node.points;
                usedBudgetProv += node.points;
                m_headIndex++;
            }

            m_numToDisplay = m_headIndex;
            // The cutoff is the score right after that run, or 0 when the run is empty or covers
            // the whole array.
            m_cutoffScore = m_numToDisplay > 0 && m_numToDisplay < scores.Length
                ? scores[m_numToDisplay].value
                : 0.0f;

            // Extends the range with further positive-score nodes, displayed or not, while the
            // running total stays within budget.
            while (m_numToDisplay < m_numScored)
            {
                var score = scores[m_numToDisplay];
                var node = score.nodeIndex;
                var n = nodes[node];
                if (score.value <= 0.0f || (usedBudgetProv + n.points) > budget)
                {
                    break;
                }

                usedBudgetProv += n.points;
                m_numToDisplay++;
            }

            // Displayed nodes that fell outside the range are queued for unloading.
            for (var i = m_numToDisplay; i < m_numScored; i++)
            {
                var node = scores[i].nodeIndex;
                if (scoring.IsDisplayed(node))
                {
                    CanUnload(node);
                }
            }

            convergeTime = Tick();
        }

        private TimeSpan Tick()
        {
            var oldElapsed = timer.Elapsed;
            timer.Restart();
            return oldElapsed;
        }

        private Stopwatch timer = new Stopwatch();
        public TimeSpan scoreTime;
        public TimeSpan sortTime;
        public TimeSpan convergeTime;
        public int Add(Score score1)
        {
            var i = m_numScored++;
            scores[i] = score1;
            return i;
        }

        public void Update(int index, int nodeIndex, float value)
        {
            scores[index].value = value;
        }

        public int Compare(Score a, Score b)
        {
            // Gives descending order: a = 0.3 and b = 0.7 give +1, so b sorts first. Math.Sign
            // keeps only the direction.
            return Math.Sign(b.value - a.value);
        }

        internal Score this[int i] => scores[i];

        public IEnumerable<ScoreInfo> GetScores()
        {
            return scores.Take(m_numScored).Select((score, index) => new ScoreInfo
            {
                index = index,
                nodeIndex = score.nodeIndex,
                score = score.value,
                isDisplayed = index < m_headIndex,
                isToDisplay = index < m_numToDisplay,
                mappedScore = (score.value - m_cutoffScore) / (1.0f - m_cutoffScore)
            });
        }

        private int m_headIndex;
        private int m_numScored;
        private int m_numToDisplay;
        private long usedBudget;
        private long unloadablePoints;

        private float m_cutoffScore;
        private ConcurrentBag<int> canUnload;
    }
}
