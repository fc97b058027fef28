// Stand-in for ChartAndGraph.GraphChart (chart asset, not here): a graph whose data source keeps the
// points of each category. Nothing is drawn.
using UnityEngine;

namespace ChartAndGraph
{
    public class GraphChart : MonoBehaviour
    {
        public GraphData DataSource { get; } = new GraphData();
    }
}
