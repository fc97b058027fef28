// Stand-in for UnityEngine.Rendering.VertexAttributeFormat (the Unity engine is not here): vertex attribute data formats.
namespace UnityEngine.Rendering
{
    public enum VertexAttributeFormat
    {
        Float32,
        Float16,
        UNorm8
    }
}
