namespace WebSocketSharp
{
  /// <summary>
  /// Indicates the method of compression.
  /// </summary>
  public enum CompressionMethod : byte
  {
    /// <summary>
    /// Not specifies the method of compression.
    /// </summary>
    None,
    /// <summary>
    /// Specifies DEFLATE.
    /// </summary>
    Deflate
  }
}
