// Stand-in for UnityEngine.DepthTextureMode (the Unity engine is not here): the depth textures a camera makes.
namespace UnityEngine
{
    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }
}
