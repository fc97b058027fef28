// Stand-in for UnityEngine.Font (the Unity engine is not here): a font asset with plain fixed-width
// metrics: every glyph advances half the requested size.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public int fontSize { get; set; } = 16;

        /// <summary>Glyphs need no texture here; they are always available.</summary>
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0)
        {
            if (size <= 0) size = fontSize;
            info = new CharacterInfo { index = ch, size = size, advance = Mathf.RoundToInt(size * 0.5f) };
            return true;
        }
    }
}
