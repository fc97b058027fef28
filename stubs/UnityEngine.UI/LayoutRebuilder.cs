// Stand-in for UnityEngine.UI.LayoutRebuilder (the Unity UI package is not here): nothing is laid
// out automatically here, so a rebuild has nothing to do.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
