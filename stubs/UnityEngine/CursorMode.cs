// Stand-in for UnityEngine.CursorMode (the Unity engine is not here): how a cursor texture is drawn.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }
}
