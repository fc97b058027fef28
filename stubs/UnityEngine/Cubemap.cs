// Stand-in for UnityEngine.Cubemap (the Unity engine is not here): a cube texture of a given face size.
namespace UnityEngine
{
    public class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { this.width = width; height = width; }

        public void Apply() { }
    }
}
