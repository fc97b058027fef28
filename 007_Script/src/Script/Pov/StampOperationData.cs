using Script.Pov.IO;
using Michsky.UI.ModernUIPack;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Script.UI.Panels;
using Script.Util;
using Script.UI.Popups;
using Sirenix.OdinInspector;
using GalmeNo.Shared.DIP;
using UnityEngine.Rendering;
using Input = UnityEngine.Input;
using Time = UnityEngine.Time;
using Script.Pov.Viewing;
using Script.UserMovement;
using Script.PointCloudDisplay;
using Script.Util.Extensions;
using SVector3 = System.Numerics.Vector3;
using SQuaternion = System.Numerics.Quaternion;

namespace Script.Pov
{
    /// <summary>
    /// Carries one stamp operation; data may be null, and isHighRes tells which resolution the
    /// bytes hold.
    /// </summary>
    internal struct StampOperationData
    {
        internal byte[] data;
        internal bool isHighRes;
        internal long id;
        public byte index;
        public ProjectStation station;
    }
}
