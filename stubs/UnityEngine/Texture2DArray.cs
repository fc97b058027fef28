// Stand-in for UnityEngine.Texture2DArray (the Unity engine is not here): an array of equal-sized textures; no GPU copy.
namespace UnityEngine
{
    public class Texture2DArray : Texture
    {
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; }
    }
}
