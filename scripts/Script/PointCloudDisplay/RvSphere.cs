// ReSharper disable CheckNamespace
// ReSharper disable IdentifierTypo
using UnityEngine;

namespace Script.PointCloudDisplay
{
    public class RvSphere : RvVolume
    {
        private readonly float m_radius; //%< world units
        private readonly float m_rSquared;
        private readonly Vector3 m_center;

        public RvSphere(Vector3 center, float radius)
        {
            m_center = center;
            m_radius = radius;
            m_rSquared = radius * radius;
        }

        /// <summary>
        /// A box whose closest point to the centre lies outside cannot touch the sphere, so it is
        /// Excluded. Otherwise it is Included only when all eight corners are inside, which is
        /// enough because a sphere is convex, and Partially in every other case.
        /// </summary>
        public override IntersectState Contains(RvBox box)
        {
            if (!Intersects(box.ToBounds(false)))
            {
                return IntersectState.Excluded;
            }

            var coinsInside = 0;
            var corners = box.getCorners();
            foreach (var corner in corners)
            {
                if (Contains(corner)) { coinsInside++; }
            }

            if (coinsInside == corners.Length) { return IntersectState.Included; }

            return IntersectState.Partially;
        }

        private bool Intersects(Bounds bounds)
        {
            var closestPoint = bounds.ClosestPoint(m_center);
            return Contains(closestPoint);
        }

        /// <summary>
        /// Compares squared lengths against the precomputed m_rSquared to avoid a square root.
        /// Points on the surface count as inside.
        /// </summary>
        public override bool Contains(Vector3 p) { return (p - m_center).sqrMagnitude <= m_rSquared; }

        public override bool Equals(IRvRegion other)
        {
            var sphere = other as RvSphere;
            return sphere != null && Mathf.Approximately(m_radius, sphere.m_radius) && m_center == sphere.m_center;
        }

        public override RvBox GetBoundingBox()
        {
            // Axis-aligned cube with side twice the radius around the centre, built anew on every
            // call.
            var diagonal = Vector3.right * m_radius + Vector3.up * m_radius + Vector3.forward * m_radius;
            return new RvBox(m_center - diagonal, m_center + diagonal);
        }
    }
}
