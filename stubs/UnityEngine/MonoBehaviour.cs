// Stand-in for UnityEngine.MonoBehaviour (the Unity engine is not here): the base of the scripts.
// The engine loop (EngineLoop) sends it Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate,
// OnDisable and OnDestroy, and steps its coroutines and Invokes.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var method = EngineLoop.FindMethod(GetType(), methodName);
            var coroutine = StartCoroutine((IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value }));
            if (coroutine != null) coroutine.MethodName = methodName;
            return coroutine;
        }
        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutine(this, null, null, methodName);
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(this, routine, null);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, null, routine);
        public void StopAllCoroutines() => EngineLoop.StopCoroutine(this, null, null);

        public void Invoke(string methodName, float time) => EngineLoop.Invoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.Invoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
