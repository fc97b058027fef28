// Stand-in for UnityEngine.Rendering.MeshUpdateFlags (the Unity engine is not here): what a mesh data update skips.
namespace UnityEngine.Rendering
{
    [System.Flags]
    public enum MeshUpdateFlags
    {
        Default = 0,
        DontValidateIndices = 1,
        DontResetBoneBounds = 2,
        DontNotifyMeshUsers = 4,
        DontRecalculateBounds = 8
    }
}
