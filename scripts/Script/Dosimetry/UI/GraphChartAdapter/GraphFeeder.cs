/*
 * Feeds point lists into the GraphChart on the same object. Draw clears one category, adds the
 * points returned by PointsBetweenVariationsCleaner and fixes the view size, all inside one
 * StartBatch/EndBatch pair. Different categories on the same chart are left untouched.
 */
using System.Collections.Generic;
using ChartAndGraph;
using UnityEngine;
using Script.Util.VsMathematics;

namespace Script.Dosimetry.UI.GraphChartAdapter
{
    public class GraphFeeder : MonoBehaviour
    {
        private GraphChart m_graph;

        private void Awake()
        {
            m_graph = GetComponent<GraphChart>();
        }

        public void Draw(List<Vector2> values, string graphCategory, float xMax, float yMax)
        {
            // Without a GraphChart on this object, nothing is drawn.
            if (m_graph == null)return;

            m_graph.DataSource.StartBatch();
            m_graph.DataSource.ClearCategory(graphCategory);
            
            values = MathematicsUtils.PointsBetweenVariationsCleaner(values);

            for (int i = 0; i < values.Count; i++)
            {
                m_graph.DataSource.AddPointToCategory(graphCategory, values[i].x, values[i].y);
            }

            // Resizing happens inside the batch, so the new points and view size are applied
            // together at EndBatch.
            ResizeGraph(xMax, yMax);

            m_graph.DataSource.EndBatch();
        }

        private void ResizeGraph(float xMax, float yMax)
        {
            // Automatic views are turned off so that xMax and yMax alone set the visible range.
            m_graph.DataSource.AutomaticHorizontalView = false;
            m_graph.DataSource.AutomaticVerticallView = false;
            m_graph.DataSource.HorizontalViewSize = xMax;
            m_graph.DataSource.VerticalViewSize = yMax;
        }
    }
}
