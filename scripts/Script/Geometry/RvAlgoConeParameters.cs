using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Script.Geometry
{
    /**
     * Creates a set of points, celled vertices, for the specified diameters, height and shears.
     * The algorithm does not create normals ; a conversion step creates them at a further stage.
     * The cone is represented horizontally (the cone is a cylinder if diameters are the same), and it is not rotated.
     * It is designed to create a tube representing pipelines.
     * This class does not use shears parameters yet.
     */
    public class RvAlgoConeParameters
    {
        // input values
        public float m_diameterTop;
        public float m_diameterBottom;
        public float m_xOffset; // top diameter offset
        public float m_zOffset; // top diameter offset
        public float m_height;

        // inputs parameters (optional)
        public float m_xTopShear;
        public float m_yTopShear;
        public float m_xBottomShear;
        public float m_yBottomShear;
        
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
        
        public RvAlgoConeParameters(float diameterTop, float diameterBottom, float xOffset, float yOffset, float height,
            float xTopShear, float yTopShear, float xBottomShear, float yBottomShear)
        {
            m_diameterTop = diameterTop;
            m_diameterBottom = diameterBottom;
            m_xOffset = xOffset;
            m_zOffset = yOffset;
            m_height = height;
            m_xTopShear = xTopShear;
            m_yTopShear = yTopShear;
            m_xBottomShear = xBottomShear;
            m_yBottomShear = yBottomShear;

            if (m_xTopShear != 0f || m_yTopShear != 0f || m_xBottomShear != 0f || m_yBottomShear != 0f)
            {
                Debug.LogError($"[{nameof(RvAlgoConeParameters)}] shears parameters are set (m_xTopShear: {m_xTopShear}, m_yTopShear: {m_yTopShear}, m_xBottomShear: {m_xBottomShear}, m_yBottomShear: {m_yBottomShear}) but are not yet implemented.]");    
            }
            
            BuildCone();
        }
        
        private void BuildCone()
        {
            // Both disks use the same number of sides so the side walls can join vertex to vertex.
            // When one diameter is zero, sides stays null and that disk becomes a point.
            int? sides = null; // null : will determine an optimal number of faces for rendering the circle
            if (m_diameterBottom > 0f && m_diameterTop > 0f)
            {
                // Passes the larger diameter where a radius is expected, which gives at least as
                // many sides as the true radius would.
                sides = RvAlgoCircleParameters.GetOptimalSidesForCircle(Mathf.Max(m_diameterBottom, m_diameterTop));
            }
            
            // Always position vertices relatively to the center of the cone
            float minus = m_height * 0.5f;
            
            // create bottom disk horizontally
            RvAlgoCircleParameters firstFace = new RvAlgoCircleParameters(m_diameterBottom, false, false, 0f, -minus, 0f, sides);
            // The bottom disk is centred on the origin and the top disk sits at the offset. Each
            // lies half the height from the centre.
            var firstFaceVertices = firstFace.GetVertices();
            m_vertices.AddRange(firstFaceVertices);
            m_triangles.AddRange(firstFace.GetTriangles());

            // create top disk horizontally
            RvAlgoCircleParameters secondFace = new RvAlgoCircleParameters(m_diameterTop, false, true, m_xOffset, minus, m_zOffset, sides);
            var secondFaceVertices = secondFace.GetVertices();
            m_vertices.AddRange(secondFaceVertices);
            // The top disk's vertices come after the bottom disk's, so its indices are shifted by
            // the bottom vertex count.
            m_triangles.AddRange(secondFace.GetTriangles(firstFaceVertices.Count));

            // The side triangles index into the combined m_vertices list, bottom disk first and
            // then top disk.
            m_triangles.AddRange(RvAlgoPolygon.GetExtrudedPolygonSideTriangles(firstFaceVertices, secondFaceVertices, m_vertices));
        }
    }
}
