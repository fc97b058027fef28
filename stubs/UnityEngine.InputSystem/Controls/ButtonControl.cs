// Stand-in for UnityEngine.InputSystem.Controls.ButtonControl (the Unity engine is not here): a button; pressed when its value is at least half.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        public bool isPressed => value >= 0.5f;
    }
}
