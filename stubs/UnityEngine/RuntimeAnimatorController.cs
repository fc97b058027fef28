// Stand-in for UnityEngine.RuntimeAnimatorController (the Unity engine is not here): an animator controller asset, with its clips.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
