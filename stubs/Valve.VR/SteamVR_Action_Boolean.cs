// Stand-in for Valve.VR.SteamVR_Action_Boolean (SteamVR, a VR device runtime that is not here), with the
// PowerWall members of the patched copy the code calls: a button action whose pressed state per device is
// set through SetStatePowerwall (by the PowerWall inputs, or a test). A change raises the listeners of that
// device and of Any at once; as a device's input is read at the start of a frame, the readers see the new
// state from the next frame on, and "down" or "up" during that frame only.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Action_Boolean : SteamVR_Action_In<SteamVR_Action_Boolean.SourceState>
    {
        public delegate void StateDownHandler(SteamVR_Action_Boolean fromAction, SteamVR_Input_Sources fromSource);
        public delegate void StateUpHandler(SteamVR_Action_Boolean fromAction, SteamVR_Input_Sources fromSource);
        public delegate void ChangeHandler(SteamVR_Action_Boolean fromAction, SteamVR_Input_Sources fromSource, bool newState);

        public class SourceState
        {
            public bool State;
            public bool PreviousState;
            public int ChangedFrame = -1;
            public bool Current => Time.frameCount > ChangedFrame ? State : PreviousState;
            public bool PowerWallMode;
            public StateDownHandler OnDown;
            public StateUpHandler OnUp;
            public ChangeHandler OnChange;
        }

        public SteamVR_Action_Boolean() { }
        public SteamVR_Action_Boolean(string path) : base(path) { }

        public event StateDownHandler onStateDown
        {
            add => StateOf(SteamVR_Input_Sources.Any).OnDown += value;
            remove => StateOf(SteamVR_Input_Sources.Any).OnDown -= value;
        }

        public event StateUpHandler onStateUp
        {
            add => StateOf(SteamVR_Input_Sources.Any).OnUp += value;
            remove => StateOf(SteamVR_Input_Sources.Any).OnUp -= value;
        }

        public bool state => GetState(SteamVR_Input_Sources.Any);
        public bool stateDown => GetStateDown(SteamVR_Input_Sources.Any);
        public bool stateUp => GetStateUp(SteamVR_Input_Sources.Any);

        public bool GetState(SteamVR_Input_Sources inputSource) => inputSource == SteamVR_Input_Sources.Any
            ? AllStates.Any(s => s.Current)
            : StateOf(inputSource).Current;

        public bool GetStateDown(SteamVR_Input_Sources inputSource) => Changed(inputSource, true);
        public bool GetStateUp(SteamVR_Input_Sources inputSource) => Changed(inputSource, false);

        private bool Changed(SteamVR_Input_Sources inputSource, bool to)
        {
            IEnumerable<SourceState> states = inputSource == SteamVR_Input_Sources.Any ? AllStates : new[] { StateOf(inputSource) };
            return states.Any(s => s.State == to && s.PreviousState != to && s.ChangedFrame + 1 == Time.frameCount);
        }

        public void AddOnStateDownListener(StateDownHandler functionToCall, SteamVR_Input_Sources inputSource) => StateOf(inputSource).OnDown += functionToCall;
        public void RemoveOnStateDownListener(StateDownHandler functionToStopCalling, SteamVR_Input_Sources inputSource) => StateOf(inputSource).OnDown -= functionToStopCalling;
        public void AddOnChangeListener(ChangeHandler functionToCall, SteamVR_Input_Sources inputSource) => StateOf(inputSource).OnChange += functionToCall;

        /// <summary>PowerWall mode of the patched copy: the state of this device comes from the PowerWall inputs.</summary>
        public void SetPowerWallMode(SteamVR_Input_Sources inputSource, bool isPowerWallModeActive) => StateOf(inputSource).PowerWallMode = isPowerWallModeActive;

        /// <summary>Sets the pressed state of a device; a change raises that device's listeners, then Any's.</summary>
        public void SetStatePowerwall(SteamVR_Input_Sources inputSource, bool newState)
        {
            SourceState source = StateOf(inputSource);
            if (source.State == newState) return;
            bool anyBefore = AllStates.Any(s => s.State);
            source.PreviousState = source.Current;
            source.State = newState;
            source.ChangedFrame = Time.frameCount;
            activeDevice = inputSource;
            Raise(source, inputSource, newState);
            if (inputSource != SteamVR_Input_Sources.Any && anyBefore != AllStates.Any(s => s.State))
                Raise(StateOf(SteamVR_Input_Sources.Any), inputSource, newState);
        }

        private void Raise(SourceState listeners, SteamVR_Input_Sources fromSource, bool newState)
        {
            listeners.OnChange?.Invoke(this, fromSource, newState);
            if (newState) listeners.OnDown?.Invoke(this, fromSource);
            else listeners.OnUp?.Invoke(this, fromSource);
        }
    }
}
