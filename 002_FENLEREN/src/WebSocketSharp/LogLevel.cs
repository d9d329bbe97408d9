namespace WebSocketSharp
{
  /// <summary>
  /// Levels rise by severity from 0 to 5, so a minimum level can be compared numerically against
  /// each message's level.
  /// </summary>
  public enum LogLevel
  {
    /// <summary>
    /// Indicates a level meaning a kind of trace log message.
    /// </summary>
    Trace = 0,

    /// <summary>
    /// Indicates a level meaning a kind of debug log message.
    /// </summary>
    Debug = 1,

    /// <summary>
    /// Indicates a level meaning a kind of informational log message.
    /// </summary>
    Info = 2,

    /// <summary>
    /// Indicates a level meaning a kind of warning log message.
    /// </summary>
    Warn = 3,

    /// <summary>
    /// Indicates a level meaning a kind of error log message.
    /// </summary>
    Error = 4,

    /// <summary>
    /// Indicates a level meaning a kind of critical error log message.
    /// </summary>
    Fatal = 5
  }
}
