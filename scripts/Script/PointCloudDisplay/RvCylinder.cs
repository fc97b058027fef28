// ReSharper disable CheckNamespace
// ReSharper disable IdentifierTypo

using System.Collections.Generic;
using UnityEngine;

namespace Script.PointCloudDisplay
{
    /// <summary>
    /// Cylinder around an axis segment. m_base is the bottom cap centre, and the axis runs m_height
    /// along m_direction from it.
    /// </summary>
    public class RvCylinder : RvVolume
    {
        private readonly Vector3 m_base;
        private readonly Vector3 m_direction;
        private readonly float m_radius;
        private readonly float m_height;

        private RvBox m_alignedRvBox;

        public RvCylinder(Vector3 position, float radius, Vector3 direction, float height)
        {
            // The given position is the centre, so the base sits half the height back. Position
            // (0,5,0), direction up and height 4 give base (0,3,0) and an axis reaching y = 7.
            m_base = position - direction.normalized * height / 2;

            m_direction = direction.normalized;
            m_radius = radius;
            m_height = height;

            CalculateBoundingBox();
        }

        /// <summary>
        /// Same classification as RvCube. Testing enclosure before overlap does not change the
        /// result, since both tests return Partially.
        /// </summary>
        public override IntersectState Contains(RvBox box)
        {
            if (m_alignedRvBox.Contains(box))
            {
                foreach (var coord in box.getCorners())
                {
                    if (!Contains(coord))
                    {
                        return IntersectState.Partially;
                    }
                }

                return IntersectState.Included;
            }

            // check if el cuadrado encierra al cilindro
            if (box.Contains(m_alignedRvBox))
            {
                return IntersectState.Partially;
            }

            // check interseccion
            if (m_alignedRvBox.ToBounds(false).Intersects(box.ToBounds(false)))
            {
                return IntersectState.Partially;
            }

            return IntersectState.Excluded;
        }

        private Vector3 ProjectPointOnCylinderAxis(Vector3 point)
        {
            var lineScalar = Vector3.Dot(point - m_base, m_direction);
            // Clamping to [0, m_height] keeps the result on the axis segment, so points beyond
            // either cap project onto that cap's centre.
            return m_base + Mathf.Clamp(lineScalar, 0f, m_height) * m_direction;
        }

        private bool SegmentIntersectsBounds(Vector3 start, Vector3 end, Bounds bounds)
        {
            var ray = new Ray(start, (end - start).normalized);
            var distance = Vector3.Distance(start, end);
            // IntersectRay reports the distance along the ray to where it meets the bounds.
            // Comparing that distance with the segment length rejects hits past the end point.
            return bounds.IntersectRay(ray, out var intersectionPoint) && intersectionPoint <= distance;
        }

        /// <summary>
        /// A point is inside when its projection falls between the caps and it lies within the
        /// radius of that projection. With base at the origin, axis up, height 4 and radius 1,
        /// (0.5,2,0) projects to (0,2,0) at distance 0.5, so it is inside.
        /// </summary>
        public override bool Contains(Vector3 p)
        {
            var normalizedDirection = m_direction.normalized;

            var lineScalar = Vector3.Dot(p - m_base, normalizedDirection);

            // Check if projected point is within cylinder's height
            if (lineScalar < 0 || lineScalar > m_height)
            {
                return false;
            }

            // Calculate projected point onto cylinder's axis
            var projectedPoint = m_base + lineScalar * normalizedDirection;

            // Check if point is within radius from projected point
            return Vector3.Distance(p, projectedPoint) <= m_radius;
        }

        public override bool Equals(IRvRegion other)
        {
            var cylinder = other as RvCylinder;
            return cylinder != null
                   && m_base == cylinder.m_base
                   && m_direction == cylinder.m_direction
                   && Mathf.Approximately(m_height, cylinder.m_height)
                   && Mathf.Approximately(m_radius, cylinder.m_radius);
        }

        private void CalculateBoundingBox()
        {
            // Despite its name, top is the cylinder's centre (base plus half the height). The box
            // spans ±half height along the axis and ±radius across it, with FromToRotation turning
            // world up onto the axis.
            var top = m_base + m_direction * m_height / 2;

            var rotation = Quaternion.FromToRotation(Vector3.up, m_direction);

            var lz = (rotation * Vector3.forward).normalized * m_radius;
            var lx = (rotation * Vector3.right).normalized * m_radius;
            var ly = (rotation * Vector3.up).normalized * (m_height * 0.5f);

            m_alignedRvBox = new RvBox();
            m_alignedRvBox.add(new List<Vector3>
            {
                top - ly - lx - lz,
                top + ly - lx - lz,
                top + ly + lx - lz,

                top - ly + lx - lz,
                top - ly - lx + lz,

                top + ly - lx + lz,
                top + ly + lx + lz,
                top - ly + lx + lz
            });
        }

        public override RvBox GetBoundingBox()
        {
            if (m_alignedRvBox == null)
            {
                CalculateBoundingBox();
            }

            return m_alignedRvBox;
        }
    }
}
