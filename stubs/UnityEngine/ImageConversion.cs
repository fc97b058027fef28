// Stand-in for UnityEngine.ImageConversion (the Unity engine is not here): loading image files into textures.
namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
    }
}
