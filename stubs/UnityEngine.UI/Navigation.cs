// Stand-in for UnityEngine.UI.Navigation (the Unity UI package is not here): how keyboard or pad
// navigation leaves a Selectable; kept as set, as nothing navigates here.
namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
    }
}
