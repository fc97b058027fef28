// Stand-in for UnityEngine.Behaviour (the Unity engine is not here): a component that can be
// enabled; changing enabled on an active object runs OnEnable / OnDisable.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_enabled && gameObject != null && gameObject.activeInHierarchy && !m_destroyed;
    }
}
