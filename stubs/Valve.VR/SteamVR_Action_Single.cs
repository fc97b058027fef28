// Stand-in for Valve.VR.SteamVR_Action_Single (SteamVR, a VR device runtime that is not here): an analog
// action (e.g. grip pressure) whose value per device (and the previous one) is kept here; no device updates it.
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Action_Single : SteamVR_Action_In<SteamVR_Action_Single.SourceState>
    {
        public delegate void AxisHandler(SteamVR_Action_Single fromAction, SteamVR_Input_Sources fromSource, float newAxis, float newDelta);

        public class SourceState
        {
            public float axis;
            public float lastAxis;
            public AxisHandler OnUpdate;
        }

        public SourceState this[SteamVR_Input_Sources inputSource] => StateOf(inputSource);

        public float axis => GetAxis(SteamVR_Input_Sources.Any);
        public float GetAxis(SteamVR_Input_Sources inputSource) => StateOf(inputSource).axis;

        public void AddOnUpdateListener(AxisHandler functionToCall, SteamVR_Input_Sources inputSource) => StateOf(inputSource).OnUpdate += functionToCall;
    }
}
