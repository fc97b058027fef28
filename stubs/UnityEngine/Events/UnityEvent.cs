// Stand-in for UnityEngine.Events.UnityEvent and its generic forms (the Unity engine is not here).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        /// <summary>A listener the scene file holds, as the scene loads it.</summary>
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);
        public void Invoke() { foreach (UnityAction listener in Listeners) listener(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        /// <summary>
        /// Unity's own UnityEvent has no method for adding a persistent listener (the editor does
        /// that through UnityEventTools); this stub puts one on the event.
        /// </summary>
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> listener in Listeners) listener(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void AddPersistentListener(UnityAction<T0, T1> call) => AddPersistent(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> listener in Listeners) listener(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> listener in Listeners) listener(arg0, arg1, arg2); }
    }
}
