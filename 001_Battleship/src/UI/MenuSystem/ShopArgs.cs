/*
 * Arguments for opening the shop, carrying the tab to start on.
 */
namespace Battleship.UI.MenuSystem
{
	public class ShopArgs : Args
	{
		public ShopMenu.ShopTab StartTab;
	}
}
