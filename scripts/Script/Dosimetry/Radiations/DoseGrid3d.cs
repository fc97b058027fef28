using System;
using UnityEngine;

namespace Script.Dosimetry.Radiations
{
    /// <summary>
    /// Computes the eight neighbouring cell indexes around a dosimeter position, named by x, y, z
    /// offset.
    /// </summary>
    public class DoseGrid3d
    {
        public static CiiIndexes ComputeCiiIndexes(Vector3 dosimeterLocalPos)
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
                C000 = xFloor + yFloor + zFloor
            };
            cp.C100 = cp.C000 + 1;

            cp.C010 = xFloor + yCeil + zFloor;
            cp.C110 = cp.C010 + 1;

            cp.C001 = xFloor + yFloor + zCeil;
            cp.C101 = cp.C001 + 1;

            cp.C011 = xFloor + yCeil + zCeil;
            cp.C111 = cp.C011 + 1;

            return cp;
        }


    }
}   // namespace Script.Dosimetry.Radiations
