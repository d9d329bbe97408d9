using System.Collections.Generic;
using UnityEngine;

namespace FENLEREN.Debugging
{
    /// <summary>
    /// The framework's logger: every line is written to Unity's log as "[tag] message", so it
    /// follows Debug.unityLogger.logEnabled, and to the log handlers given to Init, which get it
    /// even when Unity's log is off.
    /// </summary>
    public static class M
    {
        private static string s_LogHost;
        private static List<ILogHandler> s_LogHandlers = new List<ILogHandler>();

        /// <summary>
        /// The remote log host is only kept; no connection is made to it.
        /// </summary>
        public static void Init(string host, List<ILogHandler> logHandlers = null)
        {
            s_LogHost = host;
            s_LogHandlers = logHandlers ?? new List<ILogHandler>();
        }

        public static void Log(string tag, string message)
        {
            Debug.Log(_Format(tag, message));
            _ToHandlers(_Format(tag, message), LogType.Log);
        }

        public static void LogWarning(string tag, string message)
        {
            Debug.LogWarning(_Format(tag, message));
            _ToHandlers(_Format(tag, message), LogType.Warning);
        }

        public static void LogError(string tag, string message)
        {
            Debug.LogError(_Format(tag, message));
            _ToHandlers(_Format(tag, message), LogType.Error);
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
            _ToHandlers(_Format(tag, string.Format(format, args)), LogType.Error);
        }

        private static void _ToHandlers(string line, LogType type)
        {
            foreach (ILogHandler handler in s_LogHandlers)
                handler.Log(line, "", type);
        }

        private static string _Format(string tag, string message)
        {
            return "[" + tag + "] " + message;
        }
    }
}
