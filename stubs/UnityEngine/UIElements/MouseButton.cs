// Stand-in for UnityEngine.UIElements.MouseButton (the Unity engine is not here): the mouse buttons.
namespace UnityEngine.UIElements
{
    public enum MouseButton
    {
        LeftMouse,
        RightMouse,
        MiddleMouse
    }
}
