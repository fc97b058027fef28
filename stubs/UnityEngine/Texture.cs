// Stand-in for UnityEngine.Texture (the Unity engine is not here): a size and sampling settings, no pixels on a GPU.
namespace UnityEngine
{
    public class Texture : Object
    {
        public static bool streamingTextureDiscardUnusedMips { get; set; }

        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }
}
