/*
 * Builds a flat ellipse mesh in the XY plane. GetPoints samples a fixed ring of points around the
 * ellipse. Build appends that ring to the shared vertex list and triangulates it through
 * RvAlgoPolygonParameters, shifting the indices to where the ring starts. With doubleFace a second
 * copy of the ring is appended, and its triangle list is reversed so the same outline gets a face
 * with the opposite winding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Script.Geometry
{
    public class RvAlgoEllipseParameters
    {
        /// <summary>
        /// Number of samples on the ring, one every 15 degrees.
        /// </summary>
        private const int NUM_SIDE_POINTS = 24;
        private readonly List<Vector3> m_vertices = new List<Vector3>();
        public List<Vector3> GetVertices()
        {
            return m_vertices;
        }
        
        private readonly List<int> m_triangles = new List<int>();
        public List<int> GetTriangles()
        {
            return m_triangles;
        }
        
        private RvPrimIndexedMesh m_primIndexedMesh = null;

        public RvAlgoEllipseParameters(float radiusX, float radiusY, bool doubleFace = false, bool reverse = false)
        {
            Build(radiusX, radiusY);

            if (doubleFace)
            {
                Build(radiusX, radiusY, true);    
            }
        }

        private List<System.Numerics.Vector2> GetPoints(float rx, float ry)
        {
            List<System.Numerics.Vector2> points = new List<System.Numerics.Vector2>();
            // Horizontal points
            for (int i = 0; i < NUM_SIDE_POINTS; i++)
            {
                // The angle starts at 0, so the first point is (rx, 0), and it goes
                // counter-clockwise from there. Multiplying by rx and ry stretches a unit circle
                // into the ellipse.
                double angle = 2 * Math.PI * i / NUM_SIDE_POINTS;
                points.Add(new System.Numerics.Vector2((float)(rx * Math.Cos(angle)), (float)(ry * Math.Sin(angle))));
            }

            return points;
        }

        private void Build(float rx, float ry, bool reverse = false)
        {
            // Crée les points
            List<System.Numerics.Vector2> points = GetPoints(rx, ry);

            // Build polygone mesh
            int npoints = points.Count;
            // Taken before this pass adds its points, so on the second pass it equals the first
            // ring's count (24) and the new triangle indices start at 24.
            int baseIndex = m_vertices.Count;
            for (int i = 0; i < npoints; i++)
            {
                System.Numerics.Vector2 p = points[i];
                m_vertices.Add(new Vector3(p.X, p.Y, 0f));
            }

            // Triangulates only this pass's ring; indices are offset to its position in m_vertices.
            List<int> tris = new RvAlgoPolygonParameters(m_vertices.GetRange(baseIndex, npoints), false).triangulate();
            // Reversing the whole flat index list keeps index triples together, provided it holds
            // whole triples, and flips each one's order, which inverts the winding.
            if (reverse) tris.Reverse();
            m_triangles.AddRange(tris.Select(t => t + baseIndex));
        }
    }
}
