// Stand-in for UnityEngine.Shader (the Unity engine is not here): a named shader; nothing is compiled.
// Find gives one shader object per name; property names map to ids; global keywords and values are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly HashSet<string> s_globalKeywords = new HashSet<string>();
        private static readonly Dictionary<int, float> s_globalFloats = new Dictionary<int, float>();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_shaders)
            {
                if (!s_shaders.TryGetValue(name, out var shader) || !shader) s_shaders[name] = shader = new Shader { name = name };
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_propertyIds)
            {
                if (!s_propertyIds.TryGetValue(name, out int id)) s_propertyIds[name] = id = s_propertyIds.Count + 1;
                return id;
            }
        }

        public static void EnableKeyword(string keyword) { lock (s_globalKeywords) s_globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (s_globalKeywords) s_globalKeywords.Remove(keyword); }
        public static void SetGlobalFloat(int nameID, float value) { lock (s_globalFloats) s_globalFloats[nameID] = value; }
    }
}
