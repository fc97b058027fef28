// Stand-in for UnityEngine.RenderTexture (the Unity engine is not here): a render target's size; nothing is drawn.
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth) { }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth) { }
        public bool Create() => true;
        public void Release() { }
    }
}
