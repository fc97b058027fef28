// Stand-in for Unity.Profiling.ProfilerMarker (the Unity engine is not here): a profiler marker that records nothing.
namespace Unity.Profiling
{
    public struct ProfilerMarker
    {
        public ProfilerMarker(string name) { }
    }
}
