// Stand-in for UnityEngine.CursorLockMode (the Unity engine is not here): how the cursor is locked.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }
}
