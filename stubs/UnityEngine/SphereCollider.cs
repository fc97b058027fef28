// Stand-in for UnityEngine.SphereCollider (the Unity engine is not here).
namespace UnityEngine
{
    public class SphereCollider : Collider { }
}
