// Stand-in for UnityEngine.Event (the Unity engine is not here): the immediate-mode GUI event being
// handled. No GUI pass runs here, so there is none unless the host or a test sets one.
namespace UnityEngine
{
    public class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public Vector2 mousePosition { get; set; }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
    }
}
