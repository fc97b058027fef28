// Stand-in for UnityEngine.Renderer (the Unity engine is not here): keeps enabled; draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }
}
