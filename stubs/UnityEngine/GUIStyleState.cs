// Stand-in for UnityEngine.GUIStyleState (the Unity engine is not here): how a GUI style draws in one state.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }
}
