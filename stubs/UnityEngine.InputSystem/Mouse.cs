// Stand-in for UnityEngine.InputSystem.Mouse (the Unity engine is not here): a mouse device keeping its
// position and left button; the desktop's mouse, there from the start, is the current one until
// another is added.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();

        /// <summary>Moves the pointer: the position control takes the new value.</summary>
        public void WarpCursorPosition(Vector2 position) => this.position.value = position;
    }
}
