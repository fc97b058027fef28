// Stand-in for UnityEngine.TextureWrapMode (the Unity engine is not here): texture wrap modes.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror
    }
}
