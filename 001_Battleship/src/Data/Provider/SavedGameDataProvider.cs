/*
 * Implements the game-data provider contract, but Get returns null, so it supplies no game.
 */
namespace Battleship.Data.Provider
{
	public class SavedGameDataProvider : IGameDataProvider
	{
		public Game Get()
		{
			return null;
		}
	}
}
