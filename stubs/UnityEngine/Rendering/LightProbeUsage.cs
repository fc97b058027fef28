// Stand-in for UnityEngine.Rendering.LightProbeUsage (the Unity engine is not here): how a renderer uses light probes.
namespace UnityEngine.Rendering
{
    public enum LightProbeUsage
    {
        Off,
        BlendProbes
    }
}
