// Stand-in for UnityEngine.TextMesh (the Unity engine is not here): a 3D text that keeps its text and layout; draws nothing.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text { get; set; }
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
    }
}
