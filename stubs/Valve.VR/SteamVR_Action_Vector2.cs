// Stand-in for Valve.VR.SteamVR_Action_Vector2 (SteamVR, a VR device runtime that is not here), with the
// PowerWall member of the patched copy: a 2D axis action (joystick, pad) whose value per device is set
// through SetAxisByPowerWall (by the PowerWall flysticks, or a test).
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Action_Vector2 : SteamVR_Action_In<SteamVR_Action_Vector2.SourceState>
    {
        public class SourceState
        {
            public Vector2 Axis;
        }

        public Vector2 axis => GetAxis(SteamVR_Input_Sources.Any);

        public Vector2 GetAxis(SteamVR_Input_Sources inputSource) => StateOf(inputSource).Axis;

        public void SetAxisByPowerWall(SteamVR_Input_Sources inputSource, Vector2 newAxis)
        {
            StateOf(inputSource).Axis = newAxis;
            if (inputSource != SteamVR_Input_Sources.Any) StateOf(SteamVR_Input_Sources.Any).Axis = newAxis;
            activeDevice = inputSource;
        }
    }
}
