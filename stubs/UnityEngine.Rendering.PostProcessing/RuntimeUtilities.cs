// Stand-in for UnityEngine.Rendering.PostProcessing.RuntimeUtilities (the Unity engine is not here): the full-screen blit; nothing is drawn.
namespace UnityEngine.Rendering.PostProcessing
{
    public static class RuntimeUtilities
    {
        public static void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false) { }
    }
}
