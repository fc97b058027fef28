// Stand-in for UnityEngine.Object (the Unity engine is not here): the base of every engine object.
// A destroyed object compares equal to null and tests false; Destroy takes effect at the end of the
// frame, DestroyImmediate at once; Instantiate clones a GameObject hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextInstanceId = 1;
        private readonly int m_instanceId = System.Threading.Interlocked.Increment(ref s_nextInstanceId);
        private string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value; }
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroys at the end of the current frame, or after t seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored here, so any object is destroyed at once, whereas Unity
        /// refuses to destroy assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { m_destroyed = true; }

        /// <summary>
        /// In Unity this keeps the object alive across scene loads. In this stub it has no effect.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();

        public static Object FindObjectOfType(Type type, bool includeInactive = false) => FindObjectsOfType(type, includeInactive).FirstOrDefault();

        /// <summary>Components on (active, unless asked) objects and live non-component objects of the type.</summary>
        private static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            if (type == typeof(GameObject))
                return EngineLoop.GameObjects.Where(g => includeInactive || g.activeInHierarchy).ToArray<Object>();
            foreach (var go in EngineLoop.GameObjects)
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (var o in EngineLoop.OtherObjects)
                if (!o.m_destroyed && type.IsInstanceOfType(o)) result.Add(o);
            return result.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Clone(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, true, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);

        private static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component sc ? sc.gameObject : original as GameObject;
            if (original is Material material)
            {
                // A material: a copy of its shader and properties, as the engine makes it.
                return new Material(material) { name = original.name + "(Clone)" };
            }
            if (original is Mesh mesh) return mesh.Copy();
            if (source == null)
            {
                // A plain asset object (ScriptableObject, TextAsset…): a copy of its serialized fields.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerializedFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                EngineLoop.OtherObjects.Add(copy);
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopySerializedFields(from, pair.Value, map);
                    if (!(from is MonoBehaviour)) CopyEngineState(from, pair.Value, map);
                }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent == null || worldSpace) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
            clone.ActivateAfterClone();
            return original is Component oc ? map[oc] : clone;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            if (source.transform is RectTransform rect) ((RectTransform)go.AddComponent(typeof(RectTransform))).CopyLayoutFrom(rect);
            go.m_activeSelf = source.m_activeSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = go.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
                EngineLoop.Cloned(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform)
            {
                var childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParentRaw(go.transform);
            }
            return go;
        }

        /// <summary>Copies what the engine serializes: public fields and [SerializeField] ones (of the
        /// scripts, and of the stand-ins' scripts: UI, libraries), with
        /// references into the cloned hierarchy pointed at their copies; lists, events and the scripts' serializable values are the clone's own.</summary>
        private static void CopySerializedFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Object) && (type.Assembly != typeof(Object).Assembly || type.IsSubclassOf(typeof(MonoBehaviour))); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // Unity copies only types it can serialize, but here every public or
                    // [SerializeField] field is set. A Dictionary or other type Unity doesn't
                    // serialize comes back from Remap as the same instance, shared by original and
                    // clone, where Unity would leave the clone's field at its initial value.
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        /// <summary>The engine's own components (renderers, colliders, filters…) are cloned with
        /// all their state: materials, sizes, points, meshes.</summary>
        private static void CopyEngineState(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(Component) && type != typeof(Behaviour); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = Remap(f.GetValue(from), map);
                    if (value is Array array && ReferenceEquals(value, f.GetValue(from))) value = array.Clone();
                    f.SetValue(to, value);
                }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o when map.TryGetValue(o, out var mapped): return mapped;
                case Events.UnityEventBase unityEvent: return unityEvent.CopyFor(o => map.TryGetValue(o, out var copied) ? copied : o);
                case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++) newArray.SetValue(Remap(newArray.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
                case not null when value.GetType().IsSerializable && !value.GetType().IsPrimitive && !value.GetType().IsEnum && !(value is Delegate)
                                   && value.GetType().Assembly != typeof(Object).Assembly && value.GetType().Assembly != typeof(object).Assembly:
                    // A script's [Serializable] class or struct is serialized by value: the clone's is its own copy.
                    object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                    foreach (var f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                            f.SetValue(copy, Remap(f.GetValue(value), map));
                    return copy;
                // Whatever no case above matches is returned as the same reference. An int[] or
                // string[] field therefore ends up shared by original and clone, whereas Unity's
                // serialized copy gives the clone its own array.
                default: return value;
            }
        }
    }
}
