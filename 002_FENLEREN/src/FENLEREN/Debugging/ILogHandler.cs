/*
 * Contract for a log sink that receives messages with stack traces, enable toggles and Update
 * calls.
 */
using UnityEngine;

namespace FENLEREN.Debugging
{
    public interface ILogHandler
    {
        void Log(string log, string stack, LogType type);
        void Log(string log, string stack, string type);
        void OnEnabled(string handler, bool enabled);
        void Update();
    }
}
