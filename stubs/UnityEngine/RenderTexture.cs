// Stand-in for UnityEngine.RenderTexture (the Unity engine is not here): a render target's size; nothing is drawn.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public bool Create() => true;
        public void Release() { }
    }
}
