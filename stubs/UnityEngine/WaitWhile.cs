// Stand-in for UnityEngine.WaitWhile (the Unity engine is not here): waits while the predicate is true.
namespace UnityEngine
{
    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly System.Func<bool> m_predicate;
        public WaitWhile(System.Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }
}
