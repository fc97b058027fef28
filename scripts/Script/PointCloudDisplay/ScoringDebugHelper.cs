/*
 * Debug tooling for point cloud scoring. A scene singleton holds draw toggles and, when debugDraw
 * is on, asks the current PointCloudScoring to draw its boxes and frustum during rendering.
 * Showing stats subscribes the behaviour to the scoring's OnScored, and each Sort result is
 * re-raised through the behaviour's own OnScored to a ScoringEditor that records timings in ring
 * buffers and draws them with immediate-mode GUI. Each result also sets a flag that Update turns
 * into at most one OnRepaint per frame. The editor is created in Start, so DisplayStats,
 * UndisplayStats and DisplayScoringStatsOnGui need Start to have run, and each DisplayStats call
 * adds one subscription that UndisplayStats removes.
 */
using System;
using System.Linq;
using Script.PointCloudDisplay.Context;
using Script.General.Managers;
using UnityEngine;

namespace Script.PointCloudDisplay
{
    public class ScoringDebugBehavior : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. With several instances, the last one to wake wins.
        /// </summary>
        public static ScoringDebugBehavior Instance;
        public FrustumDebugger SelectedDebugger;

        private PointCloudScoring m_current;

        public PointCloudScoring Current
        {
            get => m_current;
            // While stats are shown, the handler moves from the old scoring to the new one, so the
            // old scoring stops feeding OnScore. While stats are hidden, only the reference
            // changes and DisplayStats subscribes later.
            set
            {
                if (m_isDisplayingStats)
                {
                    if (m_current != null)
                        m_current.OnScored -= OnScore;
                }

                m_current = value;

                if (m_isDisplayingStats)
                {
                    if (m_current != null)
                        m_current.OnScored += OnScore;
                }
            }
        }

        public Action<Sort> OnScored;
        public Action OnRepaint;
        private bool m_needRepaint;

        [SerializeField] private ScoringEditor m_scoringEditor;

        [HideInInspector] public bool debugDraw;
        [HideInInspector] public bool drawBoxes;
        [HideInInspector] public bool colorize;
        [HideInInspector] public bool drawFrustum;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Replaces any serialized editor with one bound to this behaviour, and Enable and
            // Disable rely on that binding.
            m_scoringEditor = new ScoringEditor(this);
        }

        public void OnRenderObject()
        {
            if (!debugDraw)
                return;

            if (drawBoxes)
                Current?.Drawscores(true);

            if (drawFrustum)
                Current?.DrawFrustum();
        }

        private void OnScore(Sort result)
        {
            // Only sets a flag. The repaint is raised from Update, however many scores arrived
            // during the frame.
            m_needRepaint = true;
            OnScored?.Invoke(result);
        }

        public void DisplayScoringStatsOnGui()
        {
            m_scoringEditor.DisplayActualOnGui();
        }


        private void Update()
        {
            if (m_needRepaint)
            {
                OnRepaint?.Invoke();
            }

            // Cleared every frame, so the next repaint needs a new score.
            m_needRepaint = false;
        }

        private bool m_isDisplayingStats;

        public void DisplayStats()
        {
            if (m_current != null)
                m_current.OnScored += OnScore;
            m_scoringEditor.Enable();

            m_isDisplayingStats = true;
        }

        public void UndisplayStats()
        {
            if (m_current != null)
                m_current.OnScored -= OnScore;
            m_scoringEditor.Disable();

            m_isDisplayingStats = false;
        }
    }

    [Serializable]
    public class ScoringEditor
    {
        /// <summary>
        /// Ring buffer length. Sample 203 goes to slot 3 and overwrites sample 3.
        /// </summary>
        private const int SAMPLES = 200;

        private readonly TimeSpan[] times = new TimeSpan[SAMPLES];
        private readonly TimeSpan[] toScore = new TimeSpan[SAMPLES];
        private readonly TimeSpan[] toSort = new TimeSpan[SAMPLES];
        private readonly TimeSpan[] toConverge = new TimeSpan[SAMPLES];

        /// <summary>
        /// Stays default until the first result arrives. That first result only sets the time, so
        /// interval samples start with the second result.
        /// </summary>
        private DateTime lastScoreTime;
        private int samples;

        private ScoringDebugBehavior Target;
        private Vector2 scrollPosition;
        private Sort lastScore;
        private bool displayNodes;

        private static GUIStyle StyleGreen;
        private static GUIStyle StyleRed;


        public ScoringEditor(ScoringDebugBehavior scoringDebugBehavior)
        {
            Target = scoringDebugBehavior;
        }

        public void Enable()
        {
            if (Target != null)
                Target.OnScored += OnScored;

            // Static styles, rebuilt on each Enable and shared by every editor.
            StyleRed = new GUIStyle { normal = { textColor = Color.red }, fontStyle = FontStyle.Bold };
            StyleGreen = new GUIStyle { normal = { textColor = Color.green }, fontStyle = FontStyle.Bold };
        }

        public void Disable()
        {
            if (Target != null)
                Target.OnScored -= OnScored;
        }

        private void OnScored(Sort result)
        {
            if (lastScoreTime != default)
            {
                times[samples % SAMPLES] = DateTime.Now - lastScoreTime;
                toScore[samples % SAMPLES] = result.scoreTime;
                toSort[samples % SAMPLES] = result.sortTime;
                toConverge[samples % SAMPLES] = result.convergeTime;
            }

            samples++;
            lastScoreTime = DateTime.Now;
            lastScore = result;
        }

        public void DisplayActualOnGui()
        {
            // Averages the first n slots and shows the newest sample at (samples - 1) % SAMPLES.
            // For example, samples = 205 reads slot 4.
            void Display(int samplesToLookat1, TimeSpan[] timeSpans1, string t)
            {
                var average = new TimeSpan();
                for (var i = 0; i < samplesToLookat1; i++)
                    average += timeSpans1[i];

                average = average.Divide(samplesToLookat1);
                GUILayout.Label($"average {t} time : {average.TotalMilliseconds}ms");
                GUILayout.Label($"last {t} time : {timeSpans1[(samples - 1) % SAMPLES].TotalMilliseconds}ms");
            }

            // Capped at SAMPLES once the buffers have wrapped.
            var samplesToLookat = Math.Min(samples, SAMPLES);

            var manager = Target;
            PointCloudScoring current = null;
            if (manager)
                current = manager.Current;

            var sort = lastScore;
            // With fewer than three results, no result, or no scoring, this shows a placeholder
            // and reserves 500 pixels of height.
            if (sort is null || current is null || samplesToLookat < 3)
            {
                Debug.Log($"[DisplayOnGui] : sort = {sort}; current = {current}; samplesToLookat = {samplesToLookat}");
                GUILayout.Label("nothing to display");
                GUILayout.Space(500);
                return;
            }

            Display(samplesToLookat, toScore, "score");
            Display(samplesToLookat, toSort, "sort");
            Display(samplesToLookat, toConverge, "converge");
            Display(samplesToLookat, times, "TOTAL");

            var nodesScored = sort.NodesScored;
            var nodesDisplayed = sort.NodesDisplayed;
            var nodesToDisplay = sort.NodesToDisplay;
            var pointsDisplayed = sort.UsedBudget;
            var pointsLoaded = sort.PointsLoaded;
            GUILayout.Label(
                $"{nodesDisplayed} nodes displayed out of {nodesToDisplay} nodes to display, out of {nodesScored} nodes scored");
            GUILayout.Label($"{pointsDisplayed:# ### ### ###} points displayed");
            GUILayout.Label($"{pointsLoaded:# ### ### ###} points loaded");

            // Grace-period counts come from the global point cloud manager, not from the Sort.
            var m = GlobalManager.Instance.PointcloudManager;
            GUILayout.Label($"{m.NodesInGracePeriod} nodes in GracePeriod");
            GUILayout.Label($"({m.InGraceVisible} visible nodes and {m.InGraceHidden} hidden)");
            GUILayout.Label($"{m.PointsInGracePeriod:# ### ### ###} points in GracePeriod");

            scrollPosition = GUILayout.BeginScrollView(scrollPosition, false, true);

            var threshold = sort.CutoffScore;
            var scores = sort.GetScores();

            var style = new GUIStyle { normal = { textColor = Color.white }, fontStyle = FontStyle.Bold };
            displayNodes = GUILayout.Toggle(displayNodes, "display nodes");
            // Lists at most the first 100 entries, which are in score order after sorting.
            if (displayNodes)
                foreach (var score in scores.Take(100))
                {
                    var str = $"node [{score.index}]({score.nodeIndex} {current.NameNode(score.index)}) : {score.score}";
                    // Maps the range cutoff..1 onto 0..1 for the red-to-green color. A threshold
                    // of 0.2 and a score of 0.6 give 0.5, halfway. Color.Lerp clamps, so scores
                    // below the cutoff show red.
                    var mapped = (score.score - threshold) / (1 - threshold);
                    style.normal.textColor = score.isToDisplay ? Color.Lerp(Color.red, Color.green, mapped) : Color.gray;
                    style.fontStyle = score.isToDisplay ? FontStyle.Bold : FontStyle.Normal;
                    GUILayout.Box(str, style);
                }

            GUILayout.EndScrollView();
            // Green once the Sort has no loads or unloads left.
            style = sort.IsDone ? StyleGreen : StyleRed;
            GUILayout.Label(sort.IsDone ? "done" : "not done", style);
        }
    }
}
