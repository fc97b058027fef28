// Stand-in for UnityEngine.WaitUntil (the Unity engine is not here): waits until the predicate is true.
namespace UnityEngine
{
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly System.Func<bool> m_predicate;
        public WaitUntil(System.Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }
}
