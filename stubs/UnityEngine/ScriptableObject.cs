// Stand-in for UnityEngine.ScriptableObject (the Unity engine is not here): a data object, created
// with CreateInstance, which sends it Awake and OnEnable.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.OtherObjects.Add(instance);
            foreach (var message in new[] { "Awake", "OnEnable" })
                type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(instance, null);
            return instance;
        }
    }
}
