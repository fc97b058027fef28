// Stand-in for UnityEngine.Texture (the Unity engine is not here): a size, no pixels on a GPU.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
}
