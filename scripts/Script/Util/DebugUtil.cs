/*
 * Logging helpers that add a level tag in front of each message, plus a routine that destroys
 * every object found in the scene.
 */
using System;
using UnityEngine;

namespace Script.Util
{
    public static class DebugUtil
    {

        public const string ERROR_HEADER = "[ERROR]";
        public const string WARNING_HEADER = "[WARNING]";
        public const string LOG_HEADER = "[LOG]";

        /// <summary>
        /// The tag is joined to the message with no space, e.g. "[ERROR]boom". Exception logs only
        /// the exception and ignores message; Assert and any other type log nothing.
        /// </summary>
        public static void Log(LogType logType, string message, Exception exception=null)
        {
            switch (logType)
            {
                case LogType.Error:
                    message = ERROR_HEADER + message;
                    Debug.LogError(message);
                    break;
                case LogType.Warning:
                    message = WARNING_HEADER + message;
                    Debug.LogWarning(message);
                    break;
                case LogType.Log:
                    message = LOG_HEADER + message;
                    Debug.Log(message);
                    break;
                case LogType.Exception:
                    Debug.LogException(exception);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// The null check is needed because destroying a parent first also destroys its children,
        /// which are still in the array.
        /// </summary>
        public static void ClearScene()
        {
            foreach (var comp in MonoBehaviour.FindObjectsOfType<Transform>())
            {
                if (comp != null)
                {
                    UnityEngine.Object.DestroyImmediate(comp.gameObject);
                }
            }
        }
    }
}
