// Stand-in for UnityEngine.Application (the Unity engine is not here): the paths the host sets
// (by default folders beside the running program), quitting, and the log event.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data", "StreamingAssets");
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static string temporaryCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityHost");
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static void Quit() => EngineLoop.RequestQuit();
        public static void Quit(int exitCode) => EngineLoop.RequestQuit();

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        internal static void RaiseQuitting() => quitting?.Invoke();
    }
}
