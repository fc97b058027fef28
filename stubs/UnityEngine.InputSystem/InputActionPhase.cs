// Stand-in for UnityEngine.InputSystem.InputActionPhase (the Unity engine is not here): the phases of an input action.
namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }
}
