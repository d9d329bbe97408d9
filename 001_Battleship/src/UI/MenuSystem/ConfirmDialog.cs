/*
 * Declares a popup that adds nothing to the shared Popup base.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI.MenuSystem
{
	public class ConfirmDialog : Popup<ConfirmDialog>
	{
    }
}
