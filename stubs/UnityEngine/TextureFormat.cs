// Stand-in for UnityEngine.TextureFormat (the Unity engine is not here): texture pixel formats.
namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGB24 = 3,
        RGBA32 = 4,
        R8 = 63,
        ETC_RGB4 = 34
    }
}
