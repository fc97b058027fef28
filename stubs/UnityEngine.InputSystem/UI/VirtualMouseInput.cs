// Stand-in for UnityEngine.InputSystem.UI.VirtualMouseInput (the Unity engine is not here): the virtual
// mouse a gamepad drives: its own mouse device, made when enabled.
namespace UnityEngine.InputSystem.UI
{
    public class VirtualMouseInput : MonoBehaviour
    {
        public Mouse virtualMouse { get; private set; } = new VirtualMouse();

        private sealed class VirtualMouse : Mouse
        {
            public override string layout => "VirtualMouse";
        }
    }
}
