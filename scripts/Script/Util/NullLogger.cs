/*
 * Logger that discards every message, exception and format call; its only output is one notice at
 * construction naming the header whose logs are ignored.
 */
using UnityEngine;

namespace Script.Util
{
    public class NullLogger : Logger {
        readonly string m_name;

        public NullLogger(string mName) {
            m_name = mName;
            Debug.Log($"logs with header {m_name} are ignored");
        }

        public void LogException(string message, System.Exception exception) {
            
        }

        public void Log(string message) {
            
        }

        public void LogError(string message) {
            
        }

        public void LogWarning(string message) {
            
        }

        /// <summary>
        /// args are never formatted, so a malformed format string raises nothing here.
        /// </summary>
        public void LogFormat(string format, params object[] args) {
         
        }

        public void LogErrorFormat(string format, params object[] args) {
            
        }

        public void LogWarningFormat(string format, params object[] args) {
           
        }
    }
}
