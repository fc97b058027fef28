// Stand-in for UnityEngine.GUIUtility (the Unity engine is not here): the clipboard is kept in memory (no system clipboard is reached).
namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
