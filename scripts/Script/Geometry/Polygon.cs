/*
 * Keeps a growable list of integer vertices in two parallel arrays, with npoints counting the used
 * slots. When the arrays are full, addPoint grows both to a power-of-two capacity, stores the
 * point and then widens a bounding rectangle so it covers that point.
 */
using UnityEngine;

namespace Script.Geometry
{
    public class Polygon
    {
        /// <summary>
        /// Parallel to ypoints: entry i of each array forms vertex i. Only the first npoints
        /// entries are meaningful, and the arrays may be longer than that.
        /// </summary>
        public int[] xpoints;

        public int[] ypoints;

        public int npoints;

        /// <summary>
        /// Starting capacity of both arrays, and the smallest size they are grown to.
        /// </summary>
        private const int MIN_LENGTH = 4;
        private Rect bounds;

        public Polygon()
        {
            xpoints = new int[MIN_LENGTH];
            ypoints = new int[MIN_LENGTH];
        }

        public void addPoint(int x, int y)
        {
            // Growth only happens when the next slot is past the end, so capacity doubles from 4
            // to 8, then 16, and so on. Example: npoints 4 gives newLength 8.
            if (npoints >= xpoints.Length || npoints >= ypoints.Length)
            {
                var newLength = npoints * 2;
                if (newLength < MIN_LENGTH)
                    newLength = MIN_LENGTH;
                else if ((newLength & (newLength - 1)) != 0) newLength = highestOneBit(newLength);

                xpoints = ArraysCopyOf(xpoints, newLength);
                ypoints = ArraysCopyOf(ypoints, newLength);
            }

            xpoints[npoints] = x;
            ypoints[npoints] = y;
            npoints++;

            updateBounds(x, y);
        }

        /// <summary>
        /// Copies the first min(length, source.Length) elements and fills any remaining slots with
        /// default (0 for int), so it can pad or truncate.
        /// </summary>
        private T[] ArraysCopyOf<T>(T[] source, int length)
        {
            var dest = new T[length];
            for (var i = 0; i < length; i++)
            {
                if (i < source.Length)
                    dest[i] = source[i];
                else
                    dest[i] = default;
            }

            return dest;
        }

        /// <summary>
        /// Each axis is handled on its own. A coordinate below the current origin moves the origin
        /// there and adds the gap to the size; otherwise the size grows just enough to reach it.
        /// Example: x 0 and width 0, then adding x = -3 gives x -3 and width 3.
        /// </summary>
        private void updateBounds(int x, int y)
        {
            if (x < bounds.x)
            {
                bounds.width = bounds.width + (bounds.x - x);
                bounds.x = x;
            }
            else
            {
                bounds.width = System.Math.Max(bounds.width, x - bounds.x);
            }

            if (y < bounds.y)
            {
                bounds.height = bounds.height + (bounds.y - y);
                bounds.y = y;
            }
            else
            {
                bounds.height = System.Math.Max(bounds.height, y - bounds.y);
            }
        }

        /// <summary>
        /// Smears the top set bit into every lower bit, then subtracts the value shifted right by
        /// one so only that top bit remains. Example: 12 (1100) becomes 15 (1111), and 15 - 7 = 8.
        /// </summary>
        public static int highestOneBit(int i)
        {
            i |= i >> 1;
            i |= i >> 2;
            i |= i >> 4;
            i |= i >> 8;
            i |= i >> 16;
            return i - (i >> 1);
        }
    }
}
