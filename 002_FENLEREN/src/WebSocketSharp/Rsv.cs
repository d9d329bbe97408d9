/*
 * Reserved frame bit values: off (0) or on (1).
 */
namespace WebSocketSharp
{
  internal enum Rsv : byte
  {
    Off = 0x0,
    On  = 0x1
  }
}
