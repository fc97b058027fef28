// Stand-in for UnityEngine.MaterialPropertyBlock (the Unity engine is not here): per-renderer property
// values, kept by id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

        public bool isEmpty => m_values.Count == 0;
        public void Clear() => m_values.Clear();
        public void SetColor(int nameID, Color value) => m_values[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => m_values.TryGetValue(nameID, out var v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
        public void SetFloat(int nameID, float value) => m_values[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetVector(string name, Vector4 value) => m_values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => m_values[nameID] = value;
        /// <summary>
        /// The block keeps a reference to the caller's array, so later writes to that array show up
        /// here. Unity instead copies the values into the block when this is called.
        /// </summary>
        public void SetVectorArray(string name, Vector4[] values) => m_values[Shader.PropertyToID(name)] = values;
        public void SetVectorArray(int nameID, Vector4[] values) => m_values[nameID] = values;
        public void SetMatrix(int nameID, Matrix4x4 value) => m_values[nameID] = value;
        public void SetTexture(int nameID, Texture value) => m_values[nameID] = value;
    }
}
