using System;

namespace FENLEREN.Debugging
{
    /// <summary>
    /// Writes tracked events, one line each with its UTC time, to the session's track file.
    /// </summary>
    public class DebugTracking
    {
        private const string k_TrackFile = "track.txt";

        public void LogEvent(string trackedEvent)
        {
            Utils.AppendToFile(DebugSystem.SessionId, k_TrackFile, DateTime.UtcNow.ToString("o") + " " + trackedEvent + "\n", EDebugFileTypes.TrackFile);
        }
    }
}
