/*
 * Frame FIN bit: 0 means more fragments follow, 1 means final.
 */
namespace WebSocketSharp
{
  internal enum Fin : byte
  {
    More  = 0x0,
    Final = 0x1
  }
}
