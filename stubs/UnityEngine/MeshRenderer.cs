// Stand-in for UnityEngine.MeshRenderer (the Unity engine is not here).
namespace UnityEngine
{
    public class MeshRenderer : Renderer { }
}
