// Stand-in for UnityEngine.InputSystem.InputDeviceChange (the Unity engine is not here): what happened to an input device.
namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled
    }
}
