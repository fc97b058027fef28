using System.Collections.Generic;
using System.Diagnostics;

namespace Script.AnalyzingTools
{
    /// <summary>
    /// Measures a 3D model load step by step. StartCounting marks the start of a step; each
    /// EndCounting counts one more occurrence of it and adds the time elapsed since that start
    /// (so one start followed by an end per item counts the items). Readers run on worker
    /// threads, hence the lock.
    /// </summary>
    public class Model3dLoaderAnalyzer
    {
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private readonly Dictionary<Analyzable, long> m_starts = new Dictionary<Analyzable, long>();
        private readonly Dictionary<Analyzable, (int count, long ticks)> m_totals = new Dictionary<Analyzable, (int count, long ticks)>();

        public void StartCounting(Analyzable step)
        {
            lock (m_starts)
            {
                m_starts[step] = m_clock.ElapsedTicks;
            }
        }

        public void EndCounting(Analyzable step)
        {
            lock (m_starts)
            {
                long elapsed = m_starts.TryGetValue(step, out long start) ? m_clock.ElapsedTicks - start : 0;
                m_totals.TryGetValue(step, out var total);
                m_totals[step] = (total.count + 1, total.ticks + elapsed);
            }
        }
    }
}
