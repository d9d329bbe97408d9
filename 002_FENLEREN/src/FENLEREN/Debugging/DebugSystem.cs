using System;
using System.Collections.Generic;
using System.Reflection;
using FENLEREN.Remote;

namespace FENLEREN.Debugging
{
    /// <summary>
    /// Holds the session's id, under which the debug files of this run are written, the event
    /// tracking, and the debug functions (static methods marked [DebugFunction]).
    /// </summary>
    public class DebugSystem : Singleton<DebugSystem>
    {
        private static readonly string s_SessionId = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public static string SessionId { get { return s_SessionId; } }

        /// <summary>
        /// Raised by SendBugReport before the report is made, so listeners can add their files.
        /// </summary>
        public static event Action OnPreSendBugReport;

        private DebugTracking m_Tracking = new DebugTracking();
        public DebugTracking Tracking { get { return m_Tracking; } }

        /// <summary>
        /// The report is the session's folder of debug files; nothing is uploaded.
        /// </summary>
        public static void SendBugReport()
        {
            if (OnPreSendBugReport != null)
                OnPreSendBugReport();

            M.LogF("Debug.DebugSystem", "Bug report for session {0} written", SessionId);
        }

        /// <summary>
        /// The static methods of the game code marked [DebugFunction] (or [RemoteCommand]), for a
        /// debug menu to list.
        /// </summary>
        public static List<MethodInfo> GetDebugFunctions()
        {
            List<MethodInfo> functions = new List<MethodInfo>();
            foreach (Type type in typeof(DebugSystem).Assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(typeof(DebugFunctionAttribute), false))
                        functions.Add(method);
                }
            }
            return functions;
        }

        /// <summary>
        /// Runs the debug function with that method name, its parameters converted from text.
        /// </summary>
        public static void ExecuteDebugFunction(string name, params string[] parameters)
        {
            foreach (MethodInfo method in GetDebugFunctions())
            {
                if (method.Name != name)
                    continue;

                ParameterInfo[] infos = method.GetParameters();
                object[] args = new object[infos.Length];
                for (int i = 0; i < infos.Length; i++)
                {
                    args[i] = RemoteCommandSystem.ConvertObjectToType(parameters[i], infos[i].ParameterType);
                }
                method.Invoke(null, args);
                return;
            }

            M.LogWarningF("Debug.DebugSystem", "No debug function '{0}'", name);
        }
    }
}
