// Stand-in for UnityEngine.Mesh (the Unity engine is not here): an empty mesh asset.
namespace UnityEngine
{
    public sealed class Mesh : Object { }
}
