// Stand-in for UnityEngine.EventType (the Unity engine is not here): the kinds of GUI events.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown,
        MouseUp,
        KeyDown,
        KeyUp,
        Repaint,
        Layout
    }
}
