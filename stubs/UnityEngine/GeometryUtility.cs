// Stand-in for UnityEngine.GeometryUtility (the Unity engine is not here): frustum planes and box tests, as geometry.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>The six planes (left, right, bottom, top, near, far) of a world-to-clip matrix, normals inward.</summary>
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Vector4 r0 = worldToProjectionMatrix.GetRow(0), r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2), r3 = worldToProjectionMatrix.GetRow(3);
            Vector4[] rows = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            var planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                var normal = new Vector3(rows[i].x, rows[i].y, rows[i].z);
                float length = normal.magnitude;
                planes[i] = new Plane(normal / length, rows[i].w / length);
            }
            return planes;
        }

        /// <summary>True when the box is not wholly behind any of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var plane in planes)
            {
                Vector3 n = plane.normal;
                var farthest = new Vector3(n.x >= 0 ? bounds.max.x : bounds.min.x, n.y >= 0 ? bounds.max.y : bounds.min.y, n.z >= 0 ? bounds.max.z : bounds.min.z);
                if (plane.GetDistanceToPoint(farthest) < 0) return false;
            }
            return true;
        }
    }
}
