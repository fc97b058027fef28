// ReSharper disable CheckNamespace
// ReSharper disable ArrangeNamespaceBody
// ReSharper disable IdentifierTypo

using System.Collections.Generic;
using UnityEngine;

namespace Script.PointCloudDisplay
{
    /// <summary>
    /// Oriented box volume. m_matrix maps world points into a local space where the box is the unit
    /// cube centred on the origin, so its inverse places the box in the world. m_alignedRvBox is
    /// the axis-aligned box around its eight world corners.
    /// </summary>
    public class RvCube : RvVolume
    {
        private Matrix4x4 m_matrix;
        private RvBox m_alignedRvBox;

        public RvCube(Matrix4x4 matrix)
        {
            m_matrix = matrix;
            CalculateBoundingBox();
        }

        /// <summary>
        /// The aligned box is a superset of the oriented cube, so its checks only narrow things
        /// down. If it encloses the tested box, all eight corners are tested and all inside gives
        /// Included. Otherwise, overlap of the two boxes, or the tested box enclosing the aligned
        /// box, gives Partially, and anything else is Excluded.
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

            if (m_alignedRvBox.ToBounds(false).Intersects(box.ToBounds(false)))
            {
                return IntersectState.Partially;
            }

            if (box.Contains(m_alignedRvBox))
            {
                return IntersectState.Partially;
            }

            return IntersectState.Excluded;
        }

        public override bool Contains(Vector3 p)
        {
            // Each local coordinate must lie within ±0.5. For example, a matrix that only scales x
            // by 0.25 maps world x = 2 to 0.5, which is on the face.
            var local = m_matrix.MultiplyPoint(p);
            return Mathf.Abs(local.x) <= 0.5f && Mathf.Abs(local.y) <= 0.5f && Mathf.Abs(local.z) <= 0.5f;
        }

        private void CalculateBoundingBox()
        {
            // The half-axes come from the inverse, which takes the unit cube into the world. Each
            // local axis is rotated and scaled to half the cube's extent, and the eight signed
            // sums around the centre are the corners.
            var position = m_matrix.inverse.GetPosition();
            var rotation = m_matrix.inverse.ExtractRotation();
            var scale = m_matrix.inverse.ExtractScale();

            var lz = (rotation * Vector3.forward).normalized * (scale.z * 0.5f);
            var lx = (rotation * Vector3.right).normalized * (scale.x * 0.5f);
            var ly = (rotation * Vector3.up).normalized * (scale.y * 0.5f);

            m_alignedRvBox = new RvBox();
            m_alignedRvBox.add(new List<Vector3>
            {
                position - ly - lx - lz,
                position + ly - lx - lz,
                position + ly + lx - lz,

                position - ly + lx - lz,
                position - ly - lx + lz,

                position + ly - lx + lz,
                position + ly + lx + lz,
                position - ly + lx + lz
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

        public override bool Equals(IRvRegion other)
        {
            var cube = other as RvCube;
            return cube != null &&
                   ReferenceEquals(m_alignedRvBox, cube.m_alignedRvBox) &&
                   m_matrix.rotation == cube.m_matrix.rotation &&
                   m_matrix.ExtractPosition() == cube.m_matrix.ExtractPosition() &&
                   m_matrix.ExtractScale() == cube.m_matrix.ExtractScale();
        }
    }
}
