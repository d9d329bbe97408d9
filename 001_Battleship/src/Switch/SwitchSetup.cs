/*
 * An empty Unity component with no fields or behaviour.
 */
using UnityEngine;

namespace Battleship.Switch
{
	public class SwitchSetup : MonoBehaviour
	{
	}
}
