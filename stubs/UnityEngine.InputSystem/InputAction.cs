// Stand-in for UnityEngine.InputSystem.InputAction (the Unity engine is not here): an action; no device
// drives it. Its callbacks get a CallbackContext with the phase and value.
namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        // No device drives the action, so it is never pressed or released.
        public bool WasReleasedThisFrame() => false;

        public struct CallbackContext
        {
            private readonly object m_value;

            public CallbackContext(InputActionPhase phase, object value, InputAction action = null)
            {
                this.phase = phase;
                m_value = value;
                this.action = action;
            }

            public InputActionPhase phase { get; }
            public InputAction action { get; }
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => m_value is TValue v ? v : default;
        }
    }
}
