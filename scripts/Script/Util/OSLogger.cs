/*
 * Declares logging delegate types and a Logger interface covering plain, warning and error
 * messages, their format-string variants, and exception logging.
 */
using System;
using UnityEngine;

namespace Script.Util
{
    public delegate void Log(string msg);

    public delegate void LogException(string msg, System.Exception exception);
    /// <summary>
    /// Because of params, a call such as LogFormat("{0} of {1}", 3, 5) passes its arguments as an
    /// object array of length two.
    /// </summary>
    public delegate void LogFormat(string msg, params object[] args);
    public interface Logger
    {
        void LogException(string message, Exception exception);
        void Log(string message);
        void LogError(string message);
        void LogWarning(string message);
        void LogFormat(string format, params object[] args);
        void LogErrorFormat(string format, params object[] args);
        void LogWarningFormat(string format, params object[] args);
    }
}
