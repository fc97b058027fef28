// Stand-in for UnityEngine.InputSystem.Controls.Vector2Control (the Unity engine is not here): a 2D control such as a pointer position.
namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl<Vector2>
    {
    }
}
