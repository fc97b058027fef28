// Stand-in for UnityEngine.Application (the Unity engine is not here): the paths the host sets
// (by default folders beside the running program), the product name, quitting, and whether the
// machine has a network (asked of .NET).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data", "StreamingAssets");
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = AppDomain.CurrentDomain.FriendlyName;
        public static void Quit() => EngineLoop.RequestQuit();

        public static NetworkReachability internetReachability
            => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()
                ? NetworkReachability.ReachableViaLocalAreaNetwork
                : NetworkReachability.NotReachable;
    }
}
