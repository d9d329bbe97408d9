/*
 * A source from which a Game object can be fetched.
 */
namespace Battleship.Data.Provider
{
	public interface IGameDataProvider
	{
		Game Get(); 
	}
}
