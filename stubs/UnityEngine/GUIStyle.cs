// Stand-in for UnityEngine.GUIStyle (the Unity engine is not here): an immediate-mode GUI style.
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public FontStyle fontStyle { get; set; }
    }
}
