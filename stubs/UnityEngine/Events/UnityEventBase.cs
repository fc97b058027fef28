// Stand-in for UnityEngine.Events.UnityEventBase (the Unity engine is not here): a list of
// listeners called in the order they were added; a listener added or removed while the event is
// raised takes effect from the next call. The persistent listeners (those the scene file holds, set
// by the host or a test as the scene loads) are counted apart, called first, and kept by RemoveAllListeners. A
// clone (Instantiate) gets its own event with the same listeners, those on the original's objects called on their copies.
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

        /// <summary>The event of a clone: its own lists of the same listeners, each on the copy of its object where it has one.</summary>
        internal UnityEventBase CopyFor(Func<Object, Object> copyOf)
        {
            Delegate OnCopy(Delegate listener) => listener.Target is Object target && copyOf(target) is Object copied && !ReferenceEquals(copied, target)
                ? Delegate.CreateDelegate(listener.GetType(), copied, listener.Method) : listener;
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.m_persistentListeners.AddRange(m_persistentListeners.Select(OnCopy));
            copy.m_listeners.AddRange(m_listeners.Select(OnCopy));
            return copy;
        }
        public int GetPersistentEventCount() => m_persistentListeners.Count;
    }
}
