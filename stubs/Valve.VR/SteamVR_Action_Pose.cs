// Stand-in for Valve.VR.SteamVR_Action_Pose (SteamVR, a VR device runtime that is not here): the tracked
// pose of a device; with no tracking, a pose keeps the values it was given, and a device is connected when it is told so.
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Action_Pose : SteamVR_Action_In<SteamVR_Action_Pose.SourceState>
    {
        public class SourceState
        {
            public Vector3 localPosition;
            public Quaternion localRotation = Quaternion.identity;
            public Vector3 velocity;
            public Vector3 angularVelocity;
            public int updatedFrame = -1;
            /// <summary>Whether the device is connected: set by whoever drives the device (a test), as the runtime would.</summary>
            public bool deviceIsConnected;

            /// <summary>Reads the device again: nothing is tracked here, so only the frame of the update is noted.</summary>
            public void UpdateValue() { updatedFrame = Time.frameCount; }
        }

        public SourceState this[SteamVR_Input_Sources inputSource] => StateOf(inputSource);
    }
}
