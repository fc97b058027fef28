// Stand-in for UnityEngine.InputSystem.LowLevel.InputState (the Unity engine is not here): sets a control's value.
namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
        public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct => control.value = value;
    }
}
