// Stand-in for UnityEngine.BoxCollider (the Unity engine is not here).
namespace UnityEngine
{
    public class BoxCollider : Collider { }
}
