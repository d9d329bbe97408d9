using FENLEREN.Player;
using FENLEREN.Tree;
using UnityEngine;
using UnityEngine.UI;
using FENLEREN.Player.States;
using TMPro;

namespace Battleship.UI.MenuSystem
{
	/// <summary>
	/// Uses the base popup unchanged: it shows the header and body, and the dismiss button hides
	/// it.
	/// </summary>
	public class ConfirmDialog : Popup<ConfirmDialog>
	{
    }
}
