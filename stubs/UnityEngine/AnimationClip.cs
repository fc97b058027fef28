// Stand-in for UnityEngine.AnimationClip (the Unity engine is not here): an animation asset: a name and a length; no keys are played.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }
}
