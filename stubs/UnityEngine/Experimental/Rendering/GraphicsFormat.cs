// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat (the Unity engine is not here): GPU pixel formats.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB = 8,
        R8G8B8A8_UNorm = 4
    }
}
