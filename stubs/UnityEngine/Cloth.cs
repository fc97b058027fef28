// Stand-in for UnityEngine.Cloth (the Unity engine is not here): the cloth simulation component keeps its colliders; nothing is simulated.
namespace UnityEngine
{
    public class Cloth : Component
    {
        public CapsuleCollider[] capsuleColliders { get; set; } = new CapsuleCollider[0];
    }
}
