// Stand-in for UnityEngine.AnimatorOverrideController (the Unity engine is not here): an animator
// controller whose clips are replaced by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get => m_overrides.TryGetValue(name, out var clip) ? clip : null;
            set => m_overrides[name] = value;
        }
    }
}
