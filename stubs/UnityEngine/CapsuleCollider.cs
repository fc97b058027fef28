// Stand-in for UnityEngine.CapsuleCollider (the Unity engine is not here).
namespace UnityEngine
{
    public class CapsuleCollider : Collider { }
}
