// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessEvent (the Unity engine is not here): where a post-processing v2 effect runs.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent
    {
        BeforeTransparent,
        BeforeStack,
        AfterStack
    }
}
