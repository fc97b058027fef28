// Stand-in for UnityEngine.GameObject (the Unity engine is not here): a named object holding a
// Transform and components. AddComponent runs Awake and OnEnable at once on an active object;
// Find takes names or paths ("Data/Pointcloud") and sees active objects only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        private Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is taken as a tag here, while Unity throws when a tag that is not defined in
        /// the project is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_destroyed && m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            EngineLoop.ActiveChanged(this, before);
        }

        /// <summary>Clones are built without messages; they run once the whole hierarchy is there.</summary>
        internal void ActivateAfterClone() => EngineLoop.ActiveChanged(this, false);

        internal Component CreateComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            m_components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return type.IsInstanceOfType(m_transform) ? m_transform : ReplaceTransform(type);
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            var component = CreateComponent(type);
            EngineLoop.Added(component);
            return component;
        }

        /// <summary>A RectTransform takes the plain Transform's place, keeping its parent, children and local values.</summary>
        private Transform ReplaceTransform(Type type)
        {
            var old = m_transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = this;
            t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            t.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            foreach (var child in old.m_children) { child.m_parent = t; t.m_children.Add(child); }
            m_components[m_components.IndexOf(old)] = t;
            m_transform = t;
            return t;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && !o); }
        public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        /// <summary>Depth first from this object, which is always searched (a component added to an
        /// inactive object finds its own renderer this way); inactive children are skipped unless
        /// asked for.</summary>
        private Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var result = new List<Component>(GetComponents(type));
            foreach (Transform child in transform) Collect(child.gameObject, type, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect(GameObject go, Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents(type));
            foreach (Transform child in go.transform) Collect(child.gameObject, type, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => GetComponentsInParent(type, includeInactive).FirstOrDefault();

        private Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents(type));
            return result.ToArray();
        }

        /// <summary>A name, or a path of names separated by '/'; a leading '/' names a root object.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (var root in EngineLoop.GameObjects.Where(g => g.transform.parent == null && g.name == parts[0]))
                {
                    Transform found = root.transform;
                    for (int i = 1; i < parts.Length && found != null; i++) found = found.Find(parts[i]);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return EngineLoop.GameObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// A tag that is not defined simply matches nothing in this stub, while Unity throws for an
        /// undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => EngineLoop.GameObjects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        /// <summary>A primitive with its mesh, renderer (with the default material) and collider, as the engine builds it.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The primitive's mesh is empty here, named after the primitive but with no vertices
            // or triangles, unlike Unity's built-in geometry.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                // Plane and Quad fall to this case and get a BoxCollider in this stub, while Unity
                // gives them a MeshCollider.
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        /// <summary>Calls the method of that name on every script of this object (even a disabled one),
        /// with the value when it takes one; a missing receiver is an error unless told otherwise.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>SendMessage to this object and every active object below it.</summary>
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var go in GetComponentsInChildren<Transform>().Select(t => t.gameObject).ToList()) received |= go.Deliver(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        private bool Deliver(string methodName, object value)
        {
            if (!activeInHierarchy) return false;
            bool received = false;
            foreach (var behaviour in m_components.OfType<MonoBehaviour>().Where(b => !b.m_destroyed).ToList())
            {
                var method = EngineLoop.FindMethod(behaviour.GetType(), methodName);
                if (method == null) continue;
                received = true;
                try
                {
                    // A message method that is a coroutine is started as one, as the engine does.
                    if (method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value }) is IEnumerator routine)
                        behaviour.StartCoroutine(routine);
                }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            return received;
        }

        internal override void DestroyNow() => EngineLoop.DestroyGameObject(this);
    }
}
