// Stand-in for UnityEngine.Canvas (the Unity engine is not here): the root of a UI; it keeps its
// settings and draws nothing.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int targetDisplay { get; set; }
    }
}
