// Stand-in for UnityEngine.GUILayoutOption (the Unity engine is not here): a layout option of the immediate-mode GUI.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
    }
}
