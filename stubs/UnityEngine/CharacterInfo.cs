// Stand-in for UnityEngine.CharacterInfo (the Unity engine is not here): the metrics of one glyph of
// a Font.
namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int index;
        public int size;
        public int advance;
    }
}
