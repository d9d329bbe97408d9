/*
 * Argument object holding a popup's header and body text.
 */
namespace Battleship.UI.MenuSystem
{
	public class PopupArgs : Args
	{
		public string header;
		public string body;

		public PopupArgs(string h, string b)
		{
			header = h;
			body = b;
		}
	}

}
