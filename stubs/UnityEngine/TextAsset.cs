// Stand-in for UnityEngine.TextAsset (the Unity engine is not here): a text or binary file asset,
// as Resources.Load<TextAsset> returns it; holds the file's text and raw bytes.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string m_text;
        private readonly byte[] m_bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_text = text ?? "";
            m_bytes = Encoding.UTF8.GetBytes(m_text);
        }

        internal TextAsset(string text, byte[] bytes)
        {
            m_text = text ?? "";
            m_bytes = bytes ?? new byte[0];
        }

        public string text => m_text;

        public byte[] bytes => m_bytes;

        public override string ToString() => text;
    }
}
