using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Script.Geometry
{
    /**
     * Creates a set of points, celled vertices, for the specified diameter.
     * Can also provides a list of sides triangles when te specified diameter is not null.
     * Circle is initialized from top to bottom.
     * The algorithm try to find a decent number of subdivisions to render a render quality circle
     */
    public class RvAlgoCircleParameters
    {
        /// <summary>
        /// Circle on the XZ plane at height yOffset. Vertices go from index sides-1 down to 0, and
        /// triangles fan out from vertex index 0.
        /// </summary>
        private const float MIN_DIAMETER = 0.01f; // in meters

        private readonly float m_radius;
        private readonly float m_xOffset;
        private readonly float m_yOffset;
        private readonly float m_zOffset;
        
        private readonly List<Vector3> m_vertices = new List<Vector3>();
        private readonly List<int> m_triangles = new List<int>();

        public RvAlgoCircleParameters(float diameter, bool doubleFace = false, bool reverse = false, float xOffset = 0f, float yOffset = 0f, float zOffset = 0f, int? numberOfSides = null)
        {
            m_radius = diameter / 2f;
            m_xOffset = xOffset;
            m_yOffset = yOffset;
            m_zOffset = zOffset;

            BuildCircle(reverse, numberOfSides);

            if (doubleFace)
            {
                BuildCircle(!reverse, numberOfSides);
            }
        }

        private void BuildCircle(bool reverse = false, int? numberOfSides = null)
        {
            // At a diameter of 0.01 or below, one centre vertex is added and no triangles, so
            // GetTriangles stays empty.
            if (m_radius * 2f <= MIN_DIAMETER)
            { // too small to be a circle, will be a point
                m_vertices.Add(new Vector3(m_xOffset, m_yOffset, m_zOffset));
                return;
            }
            
            int sides = numberOfSides ?? GetOptimalSidesForCircle(m_radius);

            for (int i = sides - 1; i >= 0; i --) 
            {
                // Angle for vertex i is 2π·i/sides; the division by sides is done in the lines
                // below.
                float angle = 2.0f * Mathf.PI * i;
                float xCoordinate = m_radius * Mathf.Sin(angle / sides);
                float zCoordinate = m_radius * Mathf.Cos(angle / sides);
                m_vertices.Add(new Vector3(m_xOffset + xCoordinate, m_yOffset, m_zOffset +  zCoordinate));

                //Triangles création
                if (i <= sides - 3)
                {
                    // replace triangles indexes with circle indexes
                    if (reverse) // to reverse normals
                    {
                        m_triangles.Add(i + 2);
                        m_triangles.Add(i + 1);
                        m_triangles.Add(0);
                    }
                    else 
                    {
                        m_triangles.Add(0);
                        m_triangles.Add(i + 1);
                        m_triangles.Add(i + 2);
                    }
                }
            }
        }

        /**
         * Find the optimal number of subdivision to provide a decent rendering of the circle.
         * The algorithm calculate the angle to position two points on the circle whose distance between them is
         * determined by minDistanceBetweenTwoVertices.
         * The number of sides is rounded and its minimum is set by minNumberOfSides.
         */
        public static int GetOptimalSidesForCircle(float radius)
        {
            float minDistanceBetweenTwoVertices = 0.001f; // in meter
            int minNumberOfSides = 8;
            // Uses the chord angle for a sagitta of 1 mm: the angle is acos(1 - 0.001/r). For r =
            // 0.5 that gives about 3.6°, and 180/3.6 is 50 sides. Small radii fall back to at
            // least 8 sides.
            return System.Math.Max((int)System.Math.Round(180.0 / (System.Math.Acos(1 - minDistanceBetweenTwoVertices / radius) * Mathf.Rad2Deg)),
                minNumberOfSides);
        }

        public List<Vector3> GetVertices()
        {
            return m_vertices;
        }
        
        public List<int> GetTriangles(int startIndex = 0)
        {
            // Adds the offset in place, so calling this more than once with startIndex above zero
            // offsets the indices again.
            if (startIndex > 0) // offset circle M triangle by the number of vertices, because circles points are at the end of the list of vertices
            {
                for (int i = 0; i < m_triangles.Count; i++)
                {
                    m_triangles[i] += startIndex;
                }
            }

            return m_triangles;
        }
    }
}
