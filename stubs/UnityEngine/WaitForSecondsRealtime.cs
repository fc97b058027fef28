// Stand-in for UnityEngine.WaitForSecondsRealtime (the Unity engine is not here): resumes after unscaled real time.
namespace UnityEngine
{
    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }
}
