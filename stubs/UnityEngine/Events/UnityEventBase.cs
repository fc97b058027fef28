// Stand-in for UnityEngine.Events.UnityEventBase (the Unity engine is not here): a list of
// listeners called in the order they were added; a listener added or removed while the event is
// raised takes effect from the next call. The persistent listeners (those the scene file holds, set
// by the host or a test as the scene loads) are counted apart, called first, and kept by RemoveAllListeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_listeners = new List<Delegate>();
        private readonly List<Delegate> m_persistentListeners = new List<Delegate>();

        protected void Add(Delegate listener) { if (listener != null) m_listeners.Add(listener); }
        protected void Remove(Delegate listener) { int i = m_listeners.LastIndexOf(listener); if (i >= 0) m_listeners.RemoveAt(i); }
        protected void AddPersistent(Delegate listener) { if (listener != null) m_persistentListeners.Add(listener); }
        protected Delegate[] Listeners => m_persistentListeners.Concat(m_listeners).ToArray();

        public void RemoveAllListeners() => m_listeners.Clear();
        public int GetPersistentEventCount() => m_persistentListeners.Count;
    }
}
