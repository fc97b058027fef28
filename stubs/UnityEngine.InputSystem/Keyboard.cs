// Stand-in for UnityEngine.InputSystem.Keyboard (the Unity engine is not here): a keyboard device.
namespace UnityEngine.InputSystem
{
    public class Keyboard : InputDevice
    {
    }
}
