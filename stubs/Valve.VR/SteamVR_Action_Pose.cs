// Stand-in for Valve.VR.SteamVR_Action_Pose (SteamVR, a VR device runtime that is not here): the tracked
// pose of a device; with no tracking, a pose keeps the values it was given.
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

            /// <summary>Reads the device again: nothing is tracked here, so only the frame of the update is noted.</summary>
            public void UpdateValue() { updatedFrame = Time.frameCount; }
        }

        public SourceState this[SteamVR_Input_Sources inputSource] => StateOf(inputSource);
    }
}
