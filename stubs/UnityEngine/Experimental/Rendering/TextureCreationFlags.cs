// Stand-in for UnityEngine.Experimental.Rendering.TextureCreationFlags (the Unity engine is not here): texture creation options.
namespace UnityEngine.Experimental.Rendering
{
    [System.Flags] public enum TextureCreationFlags
    {
        None = 0,
        MipChain = 1
    }
}
