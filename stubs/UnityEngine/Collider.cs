// Stand-in for UnityEngine.Collider (the Unity engine is not here): keeps enabled; no physics runs.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }
}
