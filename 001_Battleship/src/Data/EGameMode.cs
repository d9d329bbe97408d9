/*
 * Game modes; NumGameModes follows the real ones and equals their count.
 */
namespace Battleship.Data
{
	public enum EGameMode
	{
		Classic = 0,
		Commanders = 1,
		NumGameModes,
	}
}
