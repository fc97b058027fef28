// Stand-in for UnityEngine.RenderMode (the Unity engine is not here): how a Canvas is placed.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
}
