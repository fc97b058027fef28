// Stand-in for UnityEngine.PhysicMaterial (the Unity engine is not here): a physics surface material: friction and bounce are kept.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
    }
}
