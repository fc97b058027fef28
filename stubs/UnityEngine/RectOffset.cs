// Stand-in for UnityEngine.RectOffset (the Unity engine is not here): left, right, top and bottom
// margins.
namespace UnityEngine
{
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
