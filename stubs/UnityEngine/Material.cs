// Stand-in for UnityEngine.Material (the Unity engine is not here): a material that keeps its shader,
// keywords and property values (colour, textures, floats, vectors, matrices); nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private static readonly int s_color = Shader.PropertyToID("_Color");
        private static readonly int s_mainTex = Shader.PropertyToID("_MainTex");

        private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        private readonly Dictionary<int, Vector2> m_textureScales = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector2> m_textureOffsets = new Dictionary<int, Vector2>();
        private readonly HashSet<string> m_keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            enableInstancing = source.enableInstancing;
            foreach (var pair in source.m_values) m_values[pair.Key] = pair.Value;
            foreach (var pair in source.m_textureScales) m_textureScales[pair.Key] = pair.Value;
            foreach (var pair in source.m_textureOffsets) m_textureOffsets[pair.Key] = pair.Value;
            m_keywords.UnionWith(source.m_keywords);
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }

        public Color color { get => GetColor(s_color); set => SetColor(s_color, value); }
        public Texture mainTexture { get => GetTexture(s_mainTex); set => SetTexture(s_mainTex, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(s_mainTex); set => SetTextureScale(s_mainTex, value); }

        /// <summary>The shaders are not here: a material has the properties given a value, and its colour and main texture.</summary>
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => nameID == s_color || nameID == s_mainTex || m_values.ContainsKey(nameID);

        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);

        private T Get<T>(int id, T fallback) => m_values.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        /// <summary>
        /// An unset colour reads as white here, while Unity answers with the default that the
        /// shader declares.
        /// </summary>
        public Color GetColor(int nameID) => Get(nameID, Color.white);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_values[nameID] = value;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        /// <summary>
        /// The value is kept as a float, as SetInt also does, while Unity's SetInteger sets a true
        /// integer property.
        /// </summary>
        public void SetInteger(int nameID, int value) => SetFloat(nameID, value);

        public void SetVector(int nameID, Vector4 value) => m_values[nameID] = value;
        /// <summary>
        /// Any later array replaces the stored one at its own length, while Unity fixes the array
        /// size on the first call.
        /// </summary>
        public void SetVectorArray(int nameID, Vector4[] values) => m_values[nameID] = values;
        public void SetVectorArray(int nameID, List<Vector4> values) => m_values[nameID] = values.ToArray();
        public void SetMatrix(int nameID, Matrix4x4 value) => m_values[nameID] = value;
        public void SetMatrixArray(int nameID, Matrix4x4[] values) => m_values[nameID] = values;
        public void SetMatrixArray(int nameID, List<Matrix4x4> values) => m_values[nameID] = values.ToArray();
        public void SetBuffer(string name, ComputeBuffer value) => m_values[Shader.PropertyToID(name)] = value;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_values[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get<Texture>(nameID, null);

        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public void SetTextureScale(int nameID, Vector2 value) => m_textureScales[nameID] = value;
        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));
        public Vector2 GetTextureScale(int nameID) => m_textureScales.TryGetValue(nameID, out var v) ? v : Vector2.one;
        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public void SetTextureOffset(int nameID, Vector2 value) => m_textureOffsets[nameID] = value;
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));
        public Vector2 GetTextureOffset(int nameID) => m_textureOffsets.TryGetValue(nameID, out var v) ? v : Vector2.zero;

        /// <summary>Activates a pass for immediate drawing; nothing is drawn here.</summary>
        public bool SetPass(int pass) => true;
    }
}
