// Stand-in for UnityEngine.Screen (the Unity engine is not here): a window size and mode the host may set. A window
// put full screen keeps the full-screen mode it already has.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = !value ? FullScreenMode.Windowed : fullScreen ? fullScreenMode : FullScreenMode.FullScreenWindow;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
