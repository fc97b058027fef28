/*
 * Checks that triangulating a concave polygon covers exactly its area. A flat L shape is tilted
 * and moved off the origin, triangulated, and the triangles' summed area is compared with the L's.
 */
using System.Collections.Generic;
using Script.Geometry;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Each index triple is one triangle, and its area is half the magnitude of the cross
        /// product of two edges from its first vertex, so the list is read three indices at a time.
        /// </summary>
        private static float Area(List<Vector3> v, List<int> triangles)
        {
            float area = 0;
            for (int i = 0; i < triangles.Count; i += 3)
                area += Vector3.Cross(v[triangles[i + 1]] - v[triangles[i]], v[triangles[i + 2]] - v[triangles[i]]).magnitude / 2;
            return area;
        }

        [Fact]
        public void AConcavePolygonFaceIsCutIntoTrianglesThatCoverItExactly()
        {
            // An L in a tilted plane: 3 x 2 with a 2 x 1 notch, area 4.
            var flat = new List<Vector3> { new(0, 0, 0), new(3, 0, 0), new(3, 1, 0), new(1, 1, 0), new(1, 2, 0), new(0, 2, 0) };
            // A rotation and a translation keep lengths and areas, so the tilted, shifted L still
            // has area 3·2 − 2·1 = 4.
            var tilt = Quaternion.Euler(30, 20, 0);
            var vertices = flat.ConvertAll(p => tilt * p + new Vector3(5, 1, 2));

            List<int> triangles = RvAlgoPolygon.GetPolygonFaceTriangles(vertices);

            // Six vertices give n − 2 = 4 triangles, so 4 · 3 = 12 indices.
            Assert.Equal(4 * 3, triangles.Count);
            Assert.Equal(4f, Area(vertices, triangles), 3);
        }
    }
}
