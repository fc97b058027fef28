// Stand-in for UnityEngine.Profiling.Profiler (the Unity engine is not here): no profiler records samples here.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}
