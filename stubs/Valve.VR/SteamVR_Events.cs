// Stand-in for Valve.VR.SteamVR_Events (SteamVR's event hub, a device runtime that is not here): the render
// model loaded event; no model is ever loaded, so nothing raises it by itself.
using UnityEngine.Events;

namespace Valve.VR
{
    public static class SteamVR_Events
    {
        /// <summary>A listener bound to an event: enabling it subscribes, disabling unsubscribes.</summary>
        public class Action<T0, T1>
        {
            private readonly Event<T0, T1> m_event;
            private readonly UnityAction<T0, T1> m_action;
            private bool m_enabled;

            public Action(Event<T0, T1> ev, UnityAction<T0, T1> action) { m_event = ev; m_action = action; }

            public bool enabled
            {
                get => m_enabled;
                set { if (value == m_enabled) return; m_enabled = value; if (value) m_event.AddListener(m_action); else m_event.RemoveListener(m_action); }
            }
        }

        public class Event<T0, T1> : UnityEvent<T0, T1> { }

        public class Event<T> : UnityEvent<T>
        {
            public void Send(T arg0) => Invoke(arg0);
        }

        public static readonly Event<SteamVR_RenderModel, bool> RenderModelLoaded = new Event<SteamVR_RenderModel, bool>();

        public static Action<SteamVR_RenderModel, bool> RenderModelLoadedAction(UnityAction<SteamVR_RenderModel, bool> action)
            => new Action<SteamVR_RenderModel, bool>(RenderModelLoaded, action);
    }
}
