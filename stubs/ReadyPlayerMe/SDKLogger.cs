// Stand-in for ReadyPlayerMe.SDKLogger (the Ready Player Me avatar SDK is not here): the SDK's log, to the console.
using UnityEngine;

namespace ReadyPlayerMe
{
    public static class SDKLogger
    {
        public static void Log(string tag, object message) => Debug.Log($"[{tag}] {message}");
    }
}
