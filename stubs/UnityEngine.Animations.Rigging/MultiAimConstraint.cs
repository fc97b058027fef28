// Stand-in for UnityEngine.Animations.Rigging.MultiAimConstraint (the Unity engine is not here): an aim constraint that keeps its data; nothing is solved.
namespace UnityEngine.Animations.Rigging
{
    public class MultiAimConstraint : MonoBehaviour
    {
        private MultiAimConstraintData m_data;

        public ref MultiAimConstraintData data => ref m_data;

        public void Reset() => m_data = default;
    }
}
