// Stand-in for UnityEngine.Texture2D (the Unity engine is not here): a texture: its pixels are kept in memory.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
    }
}
