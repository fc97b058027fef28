// Stand-in for UnityEngine.Profiling.CustomSampler (the Unity engine is not here): a profiler sampler that records nothing.
namespace UnityEngine.Profiling
{
    public class CustomSampler
    {
    }
}
