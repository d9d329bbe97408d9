/*
 * Spins an image around its Z axis on every physics step, m_Speed degrees per step, clockwise or
 * counterclockwise as set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	public class LoadingIcon : MonoBehaviour
	{
		[SerializeField]
		private Orientation m_Orientation;

		[SerializeField]
		private float m_Speed;

		[SerializeField]
		private Image m_Icon;

		private void FixedUpdate()
		{
			// Clockwise means a negative angle around Z in Unity's UI. Speed is per fixed step,
			// not per second.
			if (m_Icon != null)
				m_Icon.transform.Rotate(Vector3.forward * m_Speed * ((m_Orientation == Orientation.Clockwise) ? -1 : 1));
		}

		public enum Orientation { Clockwise, Counterclockwise }
	}
}
