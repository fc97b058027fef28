// Stand-in for UnityEngine.Rendering.VertexAttribute (the Unity engine is not here): the attributes of a vertex.
namespace UnityEngine.Rendering
{
    public enum VertexAttribute
    {
        Position,
        Normal,
        Tangent,
        Color,
        TexCoord0
    }
}
