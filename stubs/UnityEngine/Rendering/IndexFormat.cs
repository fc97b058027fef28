// Stand-in for UnityEngine.Rendering.IndexFormat (the Unity engine is not here): mesh index sizes.
namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32
    }
}
