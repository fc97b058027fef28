// Stand-in for UnityEngine.MeshTopology (the Unity engine is not here): how mesh indices form primitives.
namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles,
        Quads,
        Lines,
        LineStrip,
        Points
    }
}
