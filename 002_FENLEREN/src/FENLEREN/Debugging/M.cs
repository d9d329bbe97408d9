using UnityEngine;

namespace FENLEREN.Debugging
{
    /// <summary>
    /// The framework's logger: every line is written to Unity's log as "[tag] message", so it
    /// follows Debug.unityLogger.logEnabled.
    /// </summary>
    public static class M
    {
        private static string s_LogHost;

        /// <summary>
        /// The remote log host is only kept; no connection is made to it.
        /// </summary>
        public static void Init(string host)
        {
            s_LogHost = host;
        }

        public static void Log(string tag, string message)
        {
            Debug.Log(_Format(tag, message));
        }

        public static void LogWarning(string tag, string message)
        {
            Debug.LogWarning(_Format(tag, message));
        }

        public static void LogError(string tag, string message)
        {
            Debug.LogError(_Format(tag, message));
        }

        public static void LogF(string tag, string format, params object[] args)
        {
            Log(tag, string.Format(format, args));
        }

        public static void LogWarningF(string tag, string format, params object[] args)
        {
            LogWarning(tag, string.Format(format, args));
        }

        public static void LogErrorF(string tag, string format, params object[] args)
        {
            LogError(tag, string.Format(format, args));
        }

        /// <summary>
        /// The context object is passed on to Unity's log, which links the line to it.
        /// </summary>
        public static void LogErrorF(string tag, Object context, string format, params object[] args)
        {
            Debug.LogError(_Format(tag, string.Format(format, args)), context);
        }

        private static string _Format(string tag, string message)
        {
            return "[" + tag + "] " + message;
        }
    }
}
