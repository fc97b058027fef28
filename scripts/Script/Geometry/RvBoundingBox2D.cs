/*
 * Keeps the smallest axis-aligned rectangle enclosing the points passed to add, and reports its
 * corners only after a point has been added.
 */
using UnityEngine;

namespace Script.Geometry
{
    public class RvBoundingBox2D {
        Vector2 m_BBmin;
        Vector2 m_BBmax;

        public RvBoundingBox2D() {
            clear();
        }

        /// <summary>
        /// The inverted infinities make the box empty, so the first add overwrites both corners:
        /// add(3,5) gives min = max = (3,5).
        /// </summary>
        void clear() {
            m_BBmin.Set(float.PositiveInfinity, float.PositiveInfinity);
            m_BBmax.Set(float.NegativeInfinity, float.NegativeInfinity);
        }

        public Vector2? min() {
            if (!isValid())
                return null;
            return m_BBmin;
        }

        public Vector2? max() {
            if (!isValid())
                return null;
            return m_BBmax;
        }

        /// <summary>
        /// After any add with finite coordinates, all four checks pass.
        /// </summary>
        public bool isValid() {
            if (m_BBmin.x == double.PositiveInfinity) return false;
            if (m_BBmin.y == double.PositiveInfinity) return false;
            if (m_BBmax.x == double.NegativeInfinity) return false;
            if (m_BBmax.y == double.NegativeInfinity) return false;
            return true;
        }

        /// <summary>
        /// Points are compared as double but stored as float.
        /// </summary>
        public void add(double x, double y) {
            if (x < m_BBmin.x) m_BBmin.x = (float)x;
            if (y < m_BBmin.y) m_BBmin.y = (float)y;
            if (x > m_BBmax.x) m_BBmax.x = (float)x;
            if (y > m_BBmax.y) m_BBmax.y = (float)y;
        }

    }

}
