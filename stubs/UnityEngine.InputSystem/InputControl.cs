// Stand-in for UnityEngine.InputSystem.InputControl (the Unity engine is not here): one control of a
// device with its current value; only InputState.Change (the host, a test, or the code) sets it.
namespace UnityEngine.InputSystem
{
    public class InputControl<TValue> where TValue : struct
    {
        public TValue value { get; internal set; }
        public TValue ReadValue() => value;
    }
}
