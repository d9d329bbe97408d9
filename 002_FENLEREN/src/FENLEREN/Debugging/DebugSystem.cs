using System;

namespace FENLEREN.Debugging
{
    /// <summary>
    /// Holds the session's id, under which the debug files of this run are written, and the
    /// event tracking.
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
    }
}
