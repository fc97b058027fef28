// Stand-in for UnityEngine.Sprite (the Unity engine is not here): a sprite: a texture and a rectangle.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
