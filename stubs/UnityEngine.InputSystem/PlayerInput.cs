// Stand-in for UnityEngine.InputSystem.PlayerInput (the Unity engine is not here): keeps the name of the current action map.
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public string currentActionMap { get; private set; }

        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = mapNameOrId;
    }
}
