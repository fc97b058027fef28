// Stand-in for UnityEngine.Screen (the Unity engine is not here): a fixed window size the host may set.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
