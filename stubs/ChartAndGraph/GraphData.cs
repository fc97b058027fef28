// Stand-in for ChartAndGraph's graph data source (chart asset, not here): the points of each
// category and the view size. Nothing is drawn, so a batch has no redraw to defer.
using System.Collections.Generic;

namespace ChartAndGraph
{
    public class GraphData
    {
        private readonly Dictionary<string, List<(double x, double y)>> m_categories = new Dictionary<string, List<(double x, double y)>>();

        public bool AutomaticHorizontalView { get; set; } = true;
        public bool AutomaticVerticallView { get; set; } = true;
        public double HorizontalViewSize { get; set; }
        public double VerticalViewSize { get; set; }

        public IReadOnlyList<(double x, double y)> GetPoints(string category) =>
            m_categories.TryGetValue(category, out var points) ? points : new List<(double x, double y)>();

        public void StartBatch() { }
        public void EndBatch() { }

        public void ClearCategory(string category)
        {
            if (m_categories.TryGetValue(category, out var points))
                points.Clear();
        }

        public void AddPointToCategory(string category, double x, double y)
        {
            if (!m_categories.TryGetValue(category, out var points))
                m_categories[category] = points = new List<(double x, double y)>();
            points.Add((x, y));
        }
    }
}
