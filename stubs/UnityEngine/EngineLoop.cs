// The engine's player loop, standing in for what Unity itself does (the Unity engine is not here):
// it keeps the live objects, sends the script messages, steps coroutines, Invokes and `await`
// continuations, culls (OnBecameVisible/OnBecameInvisible) and carries out Destroy at the end of the frame. The host (host/) and the tests
// drive it frame by frame with RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object target, float time)> s_destroyQueue = new List<(Object, float)>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<InvokeCall> s_invokes = new List<InvokeCall>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly HashSet<Renderer> s_seen = new HashSet<Renderer>();
        private static UnitySynchronizationContext s_context;
        private static float s_fixedAccumulator;

        internal static readonly List<Object> OtherObjects = new List<Object>();
        internal static IReadOnlyList<GameObject> GameObjects => s_gameObjects;

        public static bool QuitRequested { get; private set; }

        private sealed class InvokeCall { public MonoBehaviour Owner; public string Method; public float Time; public float Repeat; }

        /// <summary>Installs the frame loop's SynchronizationContext on the calling (main) thread.</summary>
        public static void Init()
        {
            // One context for the loop's life: what was posted to it before stays queued for the next frame.
            s_context ??= new UnitySynchronizationContext();
            if (System.Threading.SynchronizationContext.Current != s_context)
                System.Threading.SynchronizationContext.SetSynchronizationContext(s_context);
        }

        /// <summary>Raised by Reset while the old objects still live: a host or test ends what they run off the frame loop.</summary>
        public static event System.Action BeforeReset;

        /// <summary>Raised when a behaviour is destroyed: a host or test ends what it runs off the frame loop.</summary>
        public static event System.Action<MonoBehaviour> BehaviourDestroyed;

        /// <summary>Forgets every object, coroutine and timer and sets the clock back to zero. The forgotten
        /// objects are gone as with a new scene: they compare equal to null, so no singleton outlives it.</summary>
        public static void Reset()
        {
            BeforeReset?.Invoke();
            // Unlike a scene unload in Unity, no OnDisable or OnDestroy is sent to these
            // behaviours: they and their objects are only marked destroyed, so cleanup code in
            // those messages does not run on Reset.
            foreach (GameObject go in s_gameObjects)
            {
                foreach (Component component in go.GetComponents<Component>()) component.m_destroyed = true;
                go.m_destroyed = true;
            }
            s_gameObjects.Clear(); s_behaviours.Clear(); s_destroyQueue.Clear(); s_coroutines.Clear(); s_invokes.Clear();
            OtherObjects.Clear(); s_seen.Clear();
            QuitRequested = false;
            s_fixedAccumulator = 0;
            Time.Reset();
            s_context = null;
            Init();
        }

        /// <summary>One frame: Start, FixedUpdate, Update, coroutines and continuations, animators, LateUpdate,
        /// culling, end of frame, destroys.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Init();
            Time.Advance(deltaTime);
            StartPending();
            s_fixedAccumulator += Time.deltaTime;
            while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                SendToAll("FixedUpdate");
                StepCoroutines(Coroutine.Wait.FixedUpdate);
            }
            SendToAll("Update");
            s_context.ExecuteTasks();
            RunInvokes();
            StepCoroutines(Coroutine.Wait.NextFrame);
            Animator.UpdateAll();
            SendToAll("LateUpdate");
            SendVisibility();
            StepCoroutines(Coroutine.Wait.EndOfFrame);
            RunDestroys();
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count && !QuitRequested; i++) RunFrame(deltaTime);
        }

        /// <summary>Calls the static [RuntimeInitializeOnLoadMethod] methods of the assembly: those
        /// marked to run before the scene loads, or the others.</summary>
        public static void RunInitializeOnLoadMethods(Assembly assembly, bool beforeSceneLoad)
        {
            // Every load type other than AfterSceneLoad runs in this one pass, in the order
            // reflection lists the methods. Unity instead runs SubsystemRegistration,
            // AfterAssembliesLoaded, BeforeSplashScreen and BeforeSceneLoad as separate stages, in
            // that order.
            var methods = assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(m => m.attribute != null && (m.attribute.loadType != RuntimeInitializeLoadType.AfterSceneLoad) == beforeSceneLoad);
            foreach (var (method, _) in methods.ToList())
            {
                try { method.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        internal static void RequestQuit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            SendToAll("OnApplicationQuit", onlyActive: false);
        }

        // ---- registry -------------------------------------------------------------------------

        internal static void Register(GameObject go) => s_gameObjects.Add(go);
        internal static int RootIndex(Transform t) => s_gameObjects.Where(g => g.transform.parent == null).ToList().IndexOf(t.gameObject);

        private static bool s_loadingScene;

        /// <summary>Loads a scene as the engine does: every object the build makes is there before the
        /// first Awake, then each active behaviour wakes (Awake, OnEnable) in the order it was added, and
        /// sceneLoaded is raised for the active scene before any Start.</summary>
        public static void LoadScene(Action build)
        {
            int first = s_behaviours.Count;
            s_loadingScene = true;
            try { build(); }
            finally { s_loadingScene = false; }
            foreach (var behaviour in s_behaviours.Skip(first).ToList())
                if (!behaviour.m_destroyed && behaviour.gameObject.activeInHierarchy) Activate(behaviour);
            SceneManagement.SceneManager.Loaded(SceneManagement.SceneManager.GetActiveScene());
        }

        internal static void Added(Component component)
        {
            if (!(component is MonoBehaviour behaviour)) return;
            s_behaviours.Add(behaviour);
            if (s_loadingScene) return;
            if (behaviour.gameObject.activeInHierarchy) Activate(behaviour);
        }

        /// <summary>A cloned script is run by the loop (Start, Update…) like an added one; its
        /// Awake comes once the whole clone is there.</summary>
        internal static void Cloned(Component component)
        {
            if (component is MonoBehaviour behaviour) s_behaviours.Add(behaviour);
        }

        private static void Activate(MonoBehaviour behaviour)
        {
            if (!behaviour.m_awoken)
            {
                behaviour.m_awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.m_enabled && !behaviour.m_onEnableSent && !behaviour.m_destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.m_onEnableSent = true;
                Send(behaviour, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour behaviour, bool stopCoroutines)
        {
            if (stopCoroutines) StopCoroutine(behaviour, null, null);
            if (!behaviour.m_onEnableSent) return;
            behaviour.m_onEnableSent = false;
            Send(behaviour, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (s_loadingScene) return;
            bool isActive = go.activeInHierarchy;
            if (isActive == wasActive) return;
            foreach (var behaviour in Hierarchy(go).SelectMany(g => g.m_components).OfType<MonoBehaviour>().ToList())
            {
                if (isActive && behaviour.gameObject.activeInHierarchy) Activate(behaviour);
                else if (!isActive) Deactivate(behaviour, true);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour behaviour) || !b.gameObject.activeInHierarchy || !behaviour.m_awoken) return;
            if (b.m_enabled) Activate(behaviour);
            else Deactivate(behaviour, false);
        }

        private static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.m_children.ToList())
                foreach (var g in Hierarchy(child.gameObject)) yield return g;
        }

        // ---- destroy --------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay) => s_destroyQueue.Add((obj, delay > 0 ? Time.time + delay : -1f));

        private static void RunDestroys()
        {
            var due = s_destroyQueue.Where(d => d.time <= Time.time).ToList();
            s_destroyQueue.RemoveAll(d => d.time <= Time.time);
            foreach (var (target, _) in due)
                if (target) target.DestroyNow();
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed) return;
            var all = Hierarchy(go).ToList();
            foreach (var behaviour in all.SelectMany(g => g.m_components).OfType<MonoBehaviour>()) Deactivate(behaviour, true);
            foreach (var g in all)
            {
                foreach (var c in g.m_components)
                {
                    if (c is MonoBehaviour b && b.m_awoken) Send(b, "OnDestroy");
                    Forget(c);
                }
                g.m_destroyed = true;
                s_gameObjects.Remove(g);
            }
            go.transform.SetParentRaw(null);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            if (c.m_destroyed) return;
            if (c is MonoBehaviour b)
            {
                Deactivate(b, true);
                if (b.m_awoken) Send(b, "OnDestroy");
            }
            Forget(c);
            c.gameObject.m_components.Remove(c);
        }

        private static void Forget(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour b)
            {
                BehaviourDestroyed?.Invoke(b);
                s_behaviours.Remove(b);
                s_invokes.RemoveAll(i => i.Owner == b);
                s_coroutines.RemoveAll(co => co.Owner == b);
            }
        }

        // ---- messages -------------------------------------------------------------------------

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out var found)) return found;
            MethodInfo method = null;
            for (var t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                          .Where(m => m.Name == name).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            return s_methods[(type, name)] = method;
        }

        /// <summary>Calls the script's message method if it has one; an exception is logged, as the engine does.</summary>
        private static void Send(MonoBehaviour behaviour, string message)
        {
            var method = FindMethod(behaviour.GetType(), message);
            if (method == null || method.GetParameters().Length > 0) return;
            try
            {
                var result = method.Invoke(behaviour, null);
                if (result is IEnumerator routine && message == "Start") StartCoroutine(behaviour, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        private static void StartPending()
        {
            List<MonoBehaviour> pending;
            while ((pending = s_behaviours.Where(b => !b.m_started && b.isActiveAndEnabled).ToList()).Count > 0)
                foreach (var behaviour in pending)
                {
                    behaviour.m_started = true;
                    if (behaviour.isActiveAndEnabled) Send(behaviour, "Start");
                }
        }

        private static void SendToAll(string message, bool onlyActive = true)
        {
            foreach (var behaviour in s_behaviours.ToList())
                if (!behaviour.m_destroyed && (!onlyActive || (behaviour.m_started && behaviour.isActiveAndEnabled)))
                    Send(behaviour, message);
        }

        /// <summary>Culls as the engine does before rendering: a renderer is seen while it is enabled on an active object
        /// and its world bounds meet the view frustum of an enabled camera whose culling mask holds its layer. On a change,
        /// OnBecameVisible or OnBecameInvisible goes to the behaviours on its object; only objects with a behaviour taking
        /// one of them are looked at.</summary>
        private static void SendVisibility()
        {
            var objects = s_behaviours.Where(b => !b.m_destroyed && (FindMethod(b.GetType(), "OnBecameVisible") != null || FindMethod(b.GetType(), "OnBecameInvisible") != null))
                                      .Select(b => b.gameObject).Distinct().ToList();
            (Camera camera, Plane[] planes)[] cameras = null;
            foreach (var go in objects)
            {
                var renderer = go.GetComponent<Renderer>();
                if (renderer == null) continue;
                bool seen = false;
                if (renderer.enabled && go.activeInHierarchy)
                {
                    // Only enabled Camera components count here. In the Unity editor, a Scene view
                    // camera can also make a renderer visible.
                    cameras ??= Object.FindObjectsOfType<Camera>().Where(c => c.enabled)
                                      .Select(c => (c, GeometryUtility.CalculateFrustumPlanes(c.projectionMatrix * c.worldToCameraMatrix))).ToArray();
                    Bounds bounds = renderer.bounds;
                    seen = cameras.Any(c => (c.camera.cullingMask & (1 << go.layer)) != 0 && GeometryUtility.TestPlanesAABB(c.planes, bounds));
                }
                if (seen == s_seen.Contains(renderer)) continue;
                if (seen) s_seen.Add(renderer); else s_seen.Remove(renderer);
                foreach (var behaviour in go.GetComponents<MonoBehaviour>()) Send(behaviour, seen ? "OnBecameVisible" : "OnBecameInvisible");
            }
            s_seen.RemoveWhere(r => r.m_destroyed);
        }

        // ---- Invoke ---------------------------------------------------------------------------

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
            => s_invokes.Add(new InvokeCall { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method) => s_invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));

        private static void RunInvokes()
        {
            foreach (var call in s_invokes.Where(i => i.Time <= Time.time).ToList())
            {
                if (call.Repeat > 0) call.Time += call.Repeat;
                else s_invokes.Remove(call);
                // A method name with no match, or whose fewest-parameter overload takes arguments,
                // is skipped silently by Send. Unity logs an error that the invoked method
                // couldn't be called.
                if (call.Owner) Send(call.Owner, call.Method);
            }
        }

        // ---- coroutines -----------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            s_coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine coroutine, IEnumerator routine, string methodName = null)
        {
            foreach (var co in s_coroutines.Where(c => c.Owner == owner && (coroutine == null || c == coroutine) && (routine == null || c.Routine == routine) && (methodName == null || c.MethodName == methodName)).ToList())
            {
                co.Done = true;
                s_coroutines.Remove(co);
            }
        }

        private static void StepCoroutines(Coroutine.Wait phase)
        {
            foreach (var co in s_coroutines.ToList())
            {
                if (co.Done || co.LastStepFrame == Time.frameCount && phase == Coroutine.Wait.NextFrame) continue;
                bool ready = co.WaitKind switch
                {
                    Coroutine.Wait.Seconds => phase == Coroutine.Wait.NextFrame && Time.time >= co.ResumeAt,
                    Coroutine.Wait.Realtime => phase == Coroutine.Wait.NextFrame && Time.realtimeSinceStartup >= co.ResumeAt,
                    Coroutine.Wait.Coroutine => phase == Coroutine.Wait.NextFrame && co.WaitFor.Done,
                    _ => co.WaitKind == phase,
                };
                if (ready) Step(co);
            }
        }

        /// <summary>Runs the coroutine to its next yield and reads what it waits for.</summary>
        private static void Step(Coroutine co)
        {
            co.LastStepFrame = Time.frameCount;
            while (!co.Done)
            {
                var top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; co.Stack.Clear(); }
                if (!moved)
                {
                    if (co.Stack.Count > 0) co.Stack.Pop();
                    if (co.Stack.Count == 0) { co.Done = true; s_coroutines.Remove(co); }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: co.Stack.Push(nested); continue;
                    case Coroutine other: co.WaitKind = Coroutine.Wait.Coroutine; co.WaitFor = other; return;
                    case WaitForSeconds seconds: co.WaitKind = Coroutine.Wait.Seconds; co.ResumeAt = Time.time + seconds.m_Seconds; return;
                    case WaitForSecondsRealtime real: co.WaitKind = Coroutine.Wait.Realtime; co.ResumeAt = Time.realtimeSinceStartup + real.waitTime; return;
                    case WaitForEndOfFrame _: co.WaitKind = Coroutine.Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: co.WaitKind = Coroutine.Wait.FixedUpdate; return;
                    default: co.WaitKind = Coroutine.Wait.NextFrame; return;
                }
            }
        }
    }
}
