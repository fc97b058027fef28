using System;
using System.Collections.Generic;

namespace Script.Geometry
{
    /// <summary>
    /// Triangulation of a simple polygon (convex or not) by ear clipping.
    /// </summary>
    public static class RvAlgoPolygonTriangulation
    {
        /// <summary>
        /// coords holds the polygon's vertices in order, dimension numbers a vertex (the first two
        /// are used). The result lists three vertex indices a triangle, wound like the polygon.
        /// Triangles whose centre falls inside one of triangleHoles (six coordinates a triangle)
        /// are left out; null means no hole. An empty list means the polygon could not be
        /// triangulated (fewer than three vertices, or self-crossing).
        /// </summary>
        public static List<int> triangulatePolygonWithTriangleHoles(double[] coords, double[] triangleHoles, int dimension)
        {
            int count = coords.Length / dimension;
            List<int> result = new List<int>();
            if (count < 3) return result;

            double X(int i) => coords[i * dimension];
            double Y(int i) => coords[i * dimension + 1];

            double area = 0;
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                area += X(i) * Y(j) - X(j) * Y(i);
            }
            double orientation = Math.Sign(area);

            List<int> remaining = new List<int>();
            for (int i = 0; i < count; i++) remaining.Add(i);

            int guard = 0;
            while (remaining.Count > 3 && guard < count * count)
            {
                guard++;
                bool clipped = false;
                for (int k = 0; k < remaining.Count; k++)
                {
                    int a = remaining[(k - 1 + remaining.Count) % remaining.Count];
                    int b = remaining[k];
                    int c = remaining[(k + 1) % remaining.Count];
                    double cross = (X(b) - X(a)) * (Y(c) - Y(a)) - (Y(b) - Y(a)) * (X(c) - X(a));
                    if (cross * orientation <= 0) continue;
                    bool empty = true;
                    foreach (int p in remaining)
                    {
                        if (p == a || p == b || p == c) continue;
                        if (InTriangle(X(p), Y(p), X(a), Y(a), X(b), Y(b), X(c), Y(c))) { empty = false; break; }
                    }
                    if (!empty) continue;
                    AddTriangle(result, a, b, c, coords, dimension, triangleHoles);
                    remaining.RemoveAt(k);
                    clipped = true;
                    break;
                }
                if (!clipped) return new List<int>();
            }
            if (remaining.Count == 3) AddTriangle(result, remaining[0], remaining[1], remaining[2], coords, dimension, triangleHoles);
            return result;
        }

        private static void AddTriangle(List<int> result, int a, int b, int c, double[] coords, int dimension, double[] holes)
        {
            double cx = (coords[a * dimension] + coords[b * dimension] + coords[c * dimension]) / 3;
            double cy = (coords[a * dimension + 1] + coords[b * dimension + 1] + coords[c * dimension + 1]) / 3;
            for (int h = 0; holes != null && h + 5 < holes.Length; h += 6)
            {
                if (InTriangle(cx, cy, holes[h], holes[h + 1], holes[h + 2], holes[h + 3], holes[h + 4], holes[h + 5])) return;
            }
            result.Add(a);
            result.Add(b);
            result.Add(c);
        }

        private static bool InTriangle(double px, double py, double ax, double ay, double bx, double by, double cx, double cy)
        {
            double d1 = (px - bx) * (ay - by) - (ax - bx) * (py - by);
            double d2 = (px - cx) * (by - cy) - (bx - cx) * (py - cy);
            double d3 = (px - ax) * (cy - ay) - (cx - ax) * (py - ay);
            bool negative = d1 < 0 || d2 < 0 || d3 < 0;
            bool positive = d1 > 0 || d2 > 0 || d3 > 0;
            return !(negative && positive);
        }
    }
}
