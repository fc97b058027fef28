// Stand-in for UnityEngine.ParticleSystem (the Unity engine is not here): a particle system that keeps its duration; emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public MainModule main => new MainModule(this);
        public float duration { get; set; } = 5f;

        public struct MainModule
        {
            private readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public float duration => m_system.duration;
        }
    }
}
