/*
 * Empty base type for menu arguments, passed to Open and read in Setup.
 */
namespace Battleship.UI.MenuSystem
{
	public abstract class Args
	{
		
	}
}
