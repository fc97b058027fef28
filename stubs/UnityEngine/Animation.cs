// Stand-in for UnityEngine.Animation (the Unity engine is not here): the legacy animation component
// keeps its clips and the one to play; nothing is animated.
using System.Linq;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public AnimationClip[] clips { get; set; } = new AnimationClip[0];
        public AnimationClip clip { get; set; }
        public bool isPlaying { get; private set; }

        public AnimationClip GetClip(string name) => clips.FirstOrDefault(c => c != null && c.name == name);
        public bool Play() { isPlaying = clip != null; return isPlaying; }
    }
}
