// Stand-in for UnityEngine.Rendering.RenderTargetIdentifier (the Unity engine is not here): names a render target.
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        public RenderTargetIdentifier(Texture texture) { this.texture = texture; }

        public Texture texture { get; }
    }
}
