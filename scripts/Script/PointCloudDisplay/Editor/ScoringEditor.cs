/*
 * Collects timing and node statistics each time the target behavior raises OnScored, and draws
 * them as an immediate-mode GUI panel. Enable subscribes to that event and builds the shared bold
 * styles, while Disable unsubscribes. OnScored writes each result into ring buffers and fields,
 * and DisplayActualOnGui reads them back to show averages, last values, node and point counts,
 * grace-period figures from the global pointcloud manager, and a colored list of node scores.
 * Enable must run before DisplayActualOnGui, since the final done/not-done label uses the static
 * styles it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.General.Managers;
using UnityEngine;

namespace Script.PointCloudDisplay.Editor
{
    [Serializable]
    public class ScoringEditor
    {
        /// <summary>
        /// Ring buffer length; once more than 200 results arrive, the oldest slots are overwritten.
        /// </summary>
        private const int SAMPLES = 200;
        /// <summary>
        /// Holds the wall-clock interval between consecutive OnScored calls; the other three
        /// buffers hold per-phase durations from the result, all indexed by the same slot.
        /// </summary>
        readonly TimeSpan[] times = new TimeSpan[SAMPLES];
        readonly TimeSpan[] toScore = new TimeSpan[SAMPLES];
        readonly TimeSpan[] toSort = new TimeSpan[SAMPLES];
        readonly TimeSpan[] toConverge = new TimeSpan[SAMPLES];
        DateTime lastScoreTime;
        int samples;
        ScoringDebugBehavior Target;
        Vector2 scrollPosition;

        bool displayNodes;
        private int m_nodesDisplayable;
        private int m_nodesDisplayed;
        private int m_nodesToDisplay;

        private long m_pointsDisplayed;
        private long m_pointsLoaded;

        private float m_cutoff;
        private IEnumerable<ScoreInfo> m_scores;
        private bool m_isDone;
        private static GUIStyle StyleGreen;
        private static GUIStyle StyleRed;

        public ScoringEditor(ScoringDebugBehavior scoringDebugBehavior)
        {
            Target = scoringDebugBehavior;
        }

        public void Enable()
        {
            if (Target!=null)
                Target.OnScored += OnScored;
            else
            {
                Debug.Log($"[DEBUG PCParam] OnEnable: no Target found");
            }

            StyleRed = new GUIStyle
            {
                normal = { textColor = Color.red },
                fontStyle = FontStyle.Bold
            };
            StyleGreen = new GUIStyle
            {
                normal = { textColor = Color.green },
                fontStyle = FontStyle.Bold
            };
        }

        public void Disable()
        {
            if (Target!=null)
            Target.OnScored -= OnScored;
        }

        private void OnScored(NodeSorterAndScorer result)
        {
            // The first call has no previous timestamp, so no sample is written, but the counter
            // still advances; slot 0 keeps its zero default until the counter wraps around.
            if (lastScoreTime != default(DateTime))
            {
                // The slot is the counter modulo the buffer length, so with samples at 205 the
                // write goes to slot 5.
                times[samples % SAMPLES] = DateTime.Now - lastScoreTime;
                toScore[samples % SAMPLES] = result.scoreTime;
                toSort[samples % SAMPLES] = result.sortTime;
                toConverge[samples % SAMPLES] = result.convergeTime;
            }


            samples++;
            lastScoreTime = DateTime.Now;

            m_nodesDisplayable = result.NodesScored;
            m_nodesDisplayed = result.NodesDisplayed;
            m_nodesToDisplay = result.NodesToDisplay;

            m_pointsDisplayed = result.UsedBudget;
            m_pointsLoaded = result.PointsLoaded;

            m_cutoff = result.CutoffScore;
            // The enumerable is kept as returned and only read at draw time, where at most 100
            // entries are taken.
            m_scores = result.GetScores();
            m_isDone = result.IsDone;
        }

        public void DisplayActualOnGui()
        {
            // Sums the first n slots, divides by n for the average, and shows the newest sample at
            // (samples - 1) % SAMPLES, e.g. samples 201 reads slot 0.
            void Display(int samplesToLookat1, TimeSpan[] timeSpans1, string s)
            {
                var average = new TimeSpan(0);
                for (var i = 0; i < samplesToLookat1; i++) average += timeSpans1[i];

                average = average.Divide(samplesToLookat1);
                GUILayout.Label($"average {s} time : {average.TotalMilliseconds}ms");
                GUILayout.Label($"last {s} time : {timeSpans1[(samples - 1) % SAMPLES].TotalMilliseconds}ms");
            }


            // Before the buffer fills, only the slots written so far are averaged; afterwards all
            // 200.
            var samplesToLookat = Math.Min(samples, SAMPLES);
            var pointCloudParam = Target;
            PointCloudScoring pointCloudScoring = null;
            if (pointCloudParam)
                pointCloudScoring = pointCloudParam.Current;
                
            // At least three calls are needed, which also keeps the divisor in Display above zero;
            // the fixed space keeps the panel height steady.
            if (pointCloudScoring == null || samplesToLookat < 3)
            {
                GUILayout.Label("nothing to display");
                GUILayout.Space(500);
                return;
            }

            Display(samplesToLookat, toScore, "score");
            Display(samplesToLookat, toSort, "sort");
            Display(samplesToLookat, toConverge, "converge");
            Display(samplesToLookat, times, "TOTAL");
            GUILayout.Label(
                $"{m_nodesDisplayed} nodes displayed out of {m_nodesToDisplay} nodes to display, out of {m_nodesDisplayable} nodes scored");
            GUILayout.Label($"{m_pointsDisplayed:# ### ### ###} points displayed");
            GUILayout.Label($"{m_pointsLoaded:# ### ### ###} points loaded");

            var management = GlobalManager.Instance.PointcloudManager;
            
            GUILayout.Label($"{management.NodesInGracePeriod} nodes in GracePeriod");
            GUILayout.Label($"({management.InGraceVisible} visible nodes and {management.InGraceHidden} hidden)");
            GUILayout.Label($"{management.PointsInGracePeriod:# ### ### ###} points in GracePeriod");
            
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, false, true);
            // Built fresh on each draw because its text color and font style are changed per node
            // row below.
            var styleWhite = new GUIStyle
            {
                normal = { textColor = Color.white },
                fontStyle = FontStyle.Bold
            };

            displayNodes = GUILayout.Toggle(displayNodes, "display nodes");
            if (displayNodes)
                foreach (var scoreInfo in m_scores.Take(100))
                {
                    var description = $"node [{scoreInfo.index}]({scoreInfo.nodeIndex} {pointCloudScoring.NameNode(scoreInfo.index)}) : {scoreInfo.score}";
                    // Normalizes the score between the cutoff and 1: cutoff 0.5 and score 0.75
                    // give 0.5, halfway from red to green; Color.Lerp clamps, so scores below the
                    // cutoff show pure red.
                    var test = (scoreInfo.score - m_cutoff) / (1 - m_cutoff);
                    // Nodes not selected for display are drawn gray in a normal font, whatever
                    // their score.
                    var color = scoreInfo.isToDisplay ? Color.Lerp(Color.red, Color.green, test) : Color.gray;
                    styleWhite.normal.textColor = color;
                    styleWhite.fontStyle = scoreInfo.isToDisplay ? FontStyle.Bold : FontStyle.Normal;
                    GUILayout.Box(description, styleWhite);
                }

            GUILayout.EndScrollView();

            // Reuses the static styles from Enable to show green when the result reports done, red
            // otherwise.
            styleWhite = m_isDone ? StyleGreen : StyleRed;
            GUILayout.Label(m_isDone ? "done" : "not done", styleWhite);
        }
    }
}
