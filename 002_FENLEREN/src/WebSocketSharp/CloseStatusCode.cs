namespace WebSocketSharp
{
  /// <summary>
  /// Indicates the status code for the WebSocket connection close.
  /// </summary>
  public enum CloseStatusCode : ushort
  {
    /// <summary>
    /// Equivalent to close status 1000. Indicates normal close.
    /// </summary>
    Normal              = 1000,
    /// <summary>
    /// Equivalent to close status 1001. Indicates that an endpoint is
    /// going away.
    /// </summary>
    Away                = 1001,
    /// <summary>
    /// Equivalent to close status 1002. Indicates that an endpoint is
    /// terminating the connection due to a protocol error.
    /// </summary>
    ProtocolError       = 1002,
    /// <summary>
    /// Equivalent to close status 1003. Indicates that an endpoint is
    /// terminating the connection because it has received a type of data
    /// it cannot accept.
    /// </summary>
    UnsupportedData     = 1003,
    /// <summary>
    /// Equivalent to close status 1004.
    /// </summary>
    Undefined           = 1004,
    /// <summary>
    /// Equivalent to close status 1005. Indicates that no status code was
    /// actually present.
    /// </summary>
    NoStatus            = 1005,
    /// <summary>
    /// Equivalent to close status 1006. Indicates that the connection was
    /// closed abnormally.
    /// </summary>
    Abnormal            = 1006,
    /// <summary>
    /// Equivalent to close status 1007. Indicates that an endpoint is
    /// terminating the connection because it has received a message whose
    /// data does not match the type of the message.
    /// </summary>
    InvalidData         = 1007,
    /// <summary>
    /// Equivalent to close status 1008. Indicates that an endpoint is
    /// terminating the connection because it has received a message that
    /// violates its policy.
    /// </summary>
    PolicyViolation     = 1008,
    /// <summary>
    /// Equivalent to close status 1009. Indicates that an endpoint is
    /// terminating the connection because it has received a message
    /// that is too big to process.
    /// </summary>
    TooBig              = 1009,
    /// <summary>
    /// Equivalent to close status 1010. Indicates that a client is
    /// terminating the connection because it has expected the server
    /// to negotiate one or more extension.
    /// </summary>
    MandatoryExtension  = 1010,
    /// <summary>
    /// Equivalent to close status 1011. Indicates that a server is
    /// terminating the connection because it has encountered
    /// an unexpected condition.
    /// </summary>
    ServerError         = 1011,
    /// <summary>
    /// Equivalent to close status 1015. Indicates that the connection
    /// was closed due to a failure to perform a TLS handshake.
    /// </summary>
    TlsHandshakeFailure = 1015
  }
}
