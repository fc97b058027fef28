// Stand-in for UnityEngine.Animations.Rigging.WeightedTransform (the Unity engine is not here): a transform and its weight.
namespace UnityEngine.Animations.Rigging
{
    public struct WeightedTransform
    {
        public Transform transform;
        public float weight;

        public WeightedTransform(Transform transform, float weight) { this.transform = transform; this.weight = weight; }
    }
}
