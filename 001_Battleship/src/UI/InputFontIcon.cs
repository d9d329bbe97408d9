/*
 * Requires a TextMeshProUGUI and a Localize component on its object.
 */
using UnityEngine;
using I2.Loc;
using TMPro;

namespace Battleship.UI
{
	[RequireComponent (typeof (TextMeshProUGUI))]
	[RequireComponent (typeof (Localize))]
	public class InputFontIcon : MonoBehaviour 
	{
	}
}
