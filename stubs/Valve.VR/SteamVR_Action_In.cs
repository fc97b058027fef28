// Stand-in for the common part of the SteamVR input actions (SteamVR, a VR device runtime that is not here):
// a named action of an action set whose per-device state is kept here. No device drives it: the state
// changes only through the setters the code (or a test) calls.
using System.Collections.Generic;
using System.IO;

namespace Valve.VR
{
    public abstract class SteamVR_Action_In<TState> : ISteamVR_Action_In_Source where TState : new()
    {
        private readonly Dictionary<SteamVR_Input_Sources, TState> m_states = new Dictionary<SteamVR_Input_Sources, TState>();

        protected SteamVR_Action_In() : this("/actions/default/in/action") { }
        protected SteamVR_Action_In(string path) { fullPath = path; }

        public string fullPath { get; set; }
        public SteamVR_ActionSet actionSet { get; set; }
        public bool active { get; set; } = true;
        public bool activeBinding { get; set; }
        public SteamVR_Input_Sources activeDevice { get; protected set; } = SteamVR_Input_Sources.Any;

        public string GetPath() => fullPath;
        public string GetShortName() => Path.GetFileName(fullPath);
        public SteamVR_Input_Sources GetActiveDevice(SteamVR_Input_Sources inputSource) => activeDevice;

        protected TState StateOf(SteamVR_Input_Sources source)
        {
            if (!m_states.TryGetValue(source, out TState state)) m_states[source] = state = new TState();
            return state;
        }

        protected IEnumerable<TState> AllStates => m_states.Values;
    }
}
