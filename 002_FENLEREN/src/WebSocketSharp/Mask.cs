/*
 * Frame MASK bit: payload unmasked (0) or masked (1).
 */
namespace WebSocketSharp
{
  internal enum Mask : byte
  {
    Off = 0x0,
    On  = 0x1
  }
}
