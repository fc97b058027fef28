// Stand-in for UnityEngine.AnimatorClipInfo (the Unity engine is not here): a clip playing in a layer and its weight.
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip, float weight) { this.clip = clip; this.weight = weight; }

        public AnimationClip clip { get; }
        public float weight { get; }
    }
}
