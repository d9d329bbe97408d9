using System.IO;
using UnityEngine;

namespace FENLEREN.Debugging
{
    public static class Utils
    {
        /// <summary>
        /// Appends the text to a session's debug file, at
        /// persistentDataPath/DebugFiles/sessionId/type/file; folders are created as needed.
        /// </summary>
        public static void AppendToFile(string sessionId, string file, string content, EDebugFileTypes type)
        {
            string folder = Path.Combine(Application.persistentDataPath, "DebugFiles", sessionId, type.ToString());
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, file), content);
        }
    }
}
