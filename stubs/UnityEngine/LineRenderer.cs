// Stand-in for UnityEngine.LineRenderer (the Unity engine is not here): a line that keeps its points
// and widths (two points at the origin to begin with, as the engine's default); draws nothing. Its
// bounds hold its points.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => m_positions.Length;
            set => Array.Resize(ref m_positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
        public Vector3 GetPosition(int index) => m_positions[index];

        public void SetPositions(Vector3[] positions)
        {
            if (positions.Length > m_positions.Length) positionCount = positions.Length;
            Array.Copy(positions, m_positions, positions.Length);
        }

        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }

        public override Bounds bounds
        {
            get
            {
                if (m_positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 First(int i) => useWorldSpace ? m_positions[i] : transform.TransformPoint(m_positions[i]);
                var result = new Bounds(First(0), Vector3.zero);
                for (int i = 1; i < m_positions.Length; i++) result.Encapsulate(First(i));
                return result;
            }
        }
    }
}
