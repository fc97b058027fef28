// Stand-in for UnityEngine.WaitForSeconds (the Unity engine is not here): resumes a coroutine after scaled time.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
}
