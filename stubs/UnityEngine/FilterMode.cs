// Stand-in for UnityEngine.FilterMode (the Unity engine is not here): texture filtering modes.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }
}
