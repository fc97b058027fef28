/*
 * Logger that forwards each call to Unity's Debug methods with a fixed prefix placed before the
 * message or format string.
 */
using UnityEngine;

namespace Script.Util
{
    public class PrefixedLogger: Logger {
        readonly string m_prefix;

        public PrefixedLogger(string prefix) {
            m_prefix = prefix;
        }

        public void LogException(string message, System.Exception exception) {
            // The exception is wrapped so the prefixed message travels with it, and the original
            // exception is passed along as the second argument.
            Debug.LogException(new WrappedException(m_prefix + message, exception));
        }

        public void Log(string message) {
            Debug.Log(m_prefix + message);
        }

        public void LogError(string message) {
            Debug.LogError(m_prefix + message);
        }

        public void LogWarning(string message) {
            Debug.LogWarning(m_prefix + message);
        }

        /// <summary>
        /// The prefix is joined to the format string, so any braces inside the prefix are parsed as
        /// placeholders too.
        /// </summary>
        public void LogFormat(string format, params object[] args) {
            Debug.LogFormat(m_prefix + format, args);
        }

        public void LogErrorFormat(string format, params object[] args) {
            Debug.LogErrorFormat(m_prefix + format, args);
        }

        public void LogWarningFormat(string format, params object[] args) {
            Debug.LogWarningFormat(m_prefix + format, args);
        }
    }
}
