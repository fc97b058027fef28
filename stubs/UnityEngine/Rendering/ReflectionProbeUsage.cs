// Stand-in for UnityEngine.Rendering.ReflectionProbeUsage (the Unity engine is not here): how a renderer uses reflection probes.
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage
    {
        Off,
        BlendProbes,
        BlendProbesAndSkybox
    }
}
