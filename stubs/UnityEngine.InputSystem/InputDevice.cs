// Stand-in for UnityEngine.InputSystem.InputDevice (the Unity engine is not here): a device known to the input system, named by its layout.
namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        public virtual string layout => GetType().Name;
        public bool enabled { get; internal set; } = true;
    }
}
