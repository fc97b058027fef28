/*
 * Static mesh helpers for polygons given as Vector3 lists: they offset a base outline along its
 * plane normal, triangulate a face through RvAlgoPolygonParameters, and build side walls between a
 * base and a top outline. Side walls are appended to a caller-owned vertex list, and each face's
 * triangle indices are shifted by that list's current length so they stay valid for the combined
 * list. NormaleAuPolygone derives a normal from every vertex, not just three.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sirenix.Utilities;

namespace Script.Geometry
{
    public static class RvAlgoPolygon
    {
        /// <summary>
        /// Only the first three vertices define the plane; fewer than three gives Vector3.zero.
        /// </summary>
        private static Vector3 GetNormal(List<Vector3> vertices)
        {
            if (!IsValid(vertices))
                return Vector3.zero;

            Plane plane = new Plane(vertices[0],vertices[1],vertices[2]);
            return plane.normal.normalized;
        }

        public static bool IsValid(List<Vector3> vertices)
        {
            if (vertices.Count < 3)
            {
                Debug.LogError("[RvAlgoPolygon] " + "Base polygon should have more than 3 vertices.");
                return false;
            }

            return true;

        }
        
        /// <summary>
        /// Returns a new list with one top vertex per base vertex, each moved by height against the
        /// normal, or null when there are fewer than three base vertices.
        /// </summary>
        public static List<Vector3> GetExtrudedPolygonTopSideVertices(List<Vector3> baseVertices, float height)
        {
            if (!IsValid(baseVertices))
                return null;
        
            Vector3 normal = GetNormal(baseVertices);
            List<Vector3> topVertices = new List<Vector3>();
            foreach (Vector3 p in baseVertices)
            {
                topVertices.Add(p - normal * height);
            }
            return topVertices;
        }

        /// <summary>
        /// A null triangulation becomes an empty list. Offsetting lets the indices address vertices
        /// stored after startIndex others, e.g. [0,1,2] with startIndex 4 becomes [4,5,6]; reverse
        /// flips the whole list and with it each triangle's winding, giving [6,5,4].
        /// </summary>
        public static List<int> GetPolygonFaceTriangles(List<Vector3> vertices, int startIndex = 0,
            bool reverse = false)
        {
            if (!IsValid(vertices))
                return null;

            RvAlgoPolygonParameters polygonParameters = new RvAlgoPolygonParameters(vertices, false);
            List<int> result = polygonParameters.triangulate() ?? new List<int>();
            if (startIndex > 0)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    result[i] += startIndex;
                }
            }

            if (reverse)
                result.Reverse();
            
            return result;
        }

        /// <summary>
        /// For each base edge i to i+1, wrapping at the end, builds the quad top[i], top[i+1],
        /// base[i+1], base[i], or the triangle apex, base[i+1], base[i] when topVertices holds one
        /// point; every face gets its own vertex copies.
        /// </summary>
        public static List<int> GetExtrudedPolygonSideTriangles(List<Vector3> baseVertices, List<Vector3> topVertices, List<Vector3> extrudedPolygonVertices)
        {
            if (!IsValid(baseVertices))
                return null;

            int size = baseVertices.Count;

            bool isPolygonBottomSinglePoint = topVertices.Count == 1;
            
            List<int> extrudedPolygonTopSideIndices = new List<int>();
            List<Vector3> polygonVertices = new List<Vector3>();
            for (int i = 0; i < size; i++)
            {
                polygonVertices.Clear();
                if (isPolygonBottomSinglePoint)
                {
                    polygonVertices.Add(topVertices[0]);
                }
                else
                {
                    polygonVertices.Add(topVertices[i]);
                    polygonVertices.Add(topVertices[i == size - 1 ? 0 : i + 1]);
                }
                polygonVertices.Add(baseVertices[i == size - 1 ? 0 : i + 1]);
                polygonVertices.Add(baseVertices[i]);
                // The offset is read before the next line appends this face's vertices; swapping
                // the two calls would shift every index by the face size.
                extrudedPolygonTopSideIndices.AddRange(GetPolygonFaceTriangles(polygonVertices, extrudedPolygonVertices.Count));
                extrudedPolygonVertices.AddRange(polygonVertices);
            }

            return extrudedPolygonTopSideIndices;
        }

        /// <summary>
        /// Newell's method sums over each edge i to i+1, wrapping. For
        /// (0,0,0),(1,0,0),(1,1,0),(0,1,0), x and y stay 0 and z = 0+0+2+0 = 2, normalised to
        /// (0,0,1). Null for a null array or fewer than three points; a zero vector when the sums
        /// cancel.
        /// </summary>
        public static Vector3? NormaleAuPolygone(double[] coords)
        {
            int size = coords?.Length / 3 ?? 0;
            if (size < 3)
                return null;

            Vector3 normale = new Vector3();
            double x = 0, y = 0, z = 0;
            double[] p_i = new double[3];
            double[] p_j = new double[3];
            for (int i = 0; i < size; i++)
            {
                RvAlgoPolygonParameters.getPoint(coords, i, p_i);
                RvAlgoPolygonParameters.getPoint(coords, (i + 1) % size, p_j);

                x += (p_i[1] - p_j[1]) * (p_i[2] + p_j[2]);
                y += (p_i[2] - p_j[2]) * (p_i[0] + p_j[0]);
                z += (p_i[0] - p_j[0]) * (p_i[1] + p_j[1]);
            }

            normale.Set((float)x, (float)y, (float)z);
            if (normale.magnitude != 0.0f)
                normale.Normalize();
            else
                normale.Set(0f, 0f, 0f);

            return normale;
        }


    }
}
