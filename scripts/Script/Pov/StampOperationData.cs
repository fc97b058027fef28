/*
 * Groups the inputs of one stamp operation: the raw bytes, a high-resolution flag, an id, a byte
 * index and a project station.
 */
using Script.Pov.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Script.Util;
using Sirenix.OdinInspector;
using UnityEngine.Rendering;
using Input = UnityEngine.Input;
using Time = UnityEngine.Time;
using Script.UserMovement;
using Script.PointCloudDisplay;
using SVector3 = System.Numerics.Vector3;
using SQuaternion = System.Numerics.Quaternion;

namespace Script.Pov
{
    internal struct StampOperationData
    {
        /// <summary>
        /// Copying this struct copies only the array reference, so every copy shares the same
        /// bytes.
        /// </summary>
        internal byte[] data;
        internal bool isHighRes;
        internal long id;
        /// <summary>
        /// As a byte, the index ranges from 0 to 255.
        /// </summary>
        public byte index;
        public ProjectStation station;
    }
}
