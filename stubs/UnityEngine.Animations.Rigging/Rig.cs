// Stand-in for UnityEngine.Animations.Rigging.Rig (the Unity engine is not here): an animation rig that keeps its weight.
namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
    }
}
