// Stand-in for UnityEngine.TextAlignment (the Unity engine is not here): text alignment of a text mesh.
namespace UnityEngine
{
    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }
}
