// Stand-in for UnityEngine.AnimatorStateInfo (the Unity engine is not here): what the Animator tells of a layer's current state.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            this.name = name;
            shortNameHash = Animator.StringToHash(name ?? "");
            this.normalizedTime = normalizedTime;
        }

        private readonly string name;
        public int shortNameHash { get; }
        public float normalizedTime { get; }
        public bool IsName(string name) => this.name == name;
    }
}
