/*
 * Kinds of handler that carry moves for a remote player.
 */
namespace Battleship.GameLogic.Player
{
	public enum ERemotePlayerHandlers
	{
		Gamesparks = 0,
		Socket
	}
}
