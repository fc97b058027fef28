using System;
using UnityEngine;

namespace Script.Dosimetry.Radiations
{
    /// <summary>
    /// Computes the eight neighbouring cell indexes around a dosimeter position, named by x, y, z
    /// offset. gridSizeX and gridSizeY count the grid's cells along x and y; x varies fastest in the
    /// linear index, then y, then z.
    /// </summary>
    public class DoseGrid3d
    {
        public static CiiIndexes ComputeCiiIndexes(Vector3 dosimeterLocalPos, int gridSizeX, int gridSizeY)
        {
            // get neighborhood positions
            int xFloor = (int)Math.Floor(dosimeterLocalPos.x);
            int yFloor = (int)Math.Floor(dosimeterLocalPos.y);
            int yCeil = (int)Math.Ceiling(dosimeterLocalPos.y);
            int zFloor = (int)Math.Floor(dosimeterLocalPos.z);
            int zCeil = (int)Math.Ceiling(dosimeterLocalPos.z);

            // lexicographic order
            var cp = new CiiIndexes
            {
                C000 = xFloor + yFloor * gridSizeX + zFloor * gridSizeX * gridSizeY
            };
            cp.C100 = cp.C000 + 1;

            cp.C010 = xFloor + yCeil * gridSizeX + zFloor * gridSizeX * gridSizeY;
            cp.C110 = cp.C010 + 1;

            cp.C001 = xFloor + yFloor * gridSizeX + zCeil * gridSizeX * gridSizeY;
            cp.C101 = cp.C001 + 1;

            cp.C011 = xFloor + yCeil * gridSizeX + zCeil * gridSizeX * gridSizeY;
            cp.C111 = cp.C011 + 1;

            return cp;
        }


    }
}   // namespace Script.Dosimetry.Radiations
