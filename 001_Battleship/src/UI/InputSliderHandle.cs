/*
 * Holds serialized input action and icon variation names for a slider handle glyph on an Image.
 * Its own Awake performs no work.
 */
using UnityEngine;
using UnityEngine.UI;


using Battleship.Data;
using Battleship.Style;

namespace Battleship.UI
{
	[RequireComponent (typeof (Image))]
	public class InputSliderHandle : MonoBehaviour 
	{
		#region PUBLIC_VARS
		[SerializeField]
		protected string m_RewiredAction;

		[SerializeField]
		protected string m_IconVariation;
		#endregion

		#region PRIVATE_VARS
		private Slider m_ParentSlider;
		private Sprite m_Glyph;

		private Sprite m_DefaultHandle;
		private Image[] m_Arrows;

		private bool m_IsTarget;

		private Vector2 m_DefaultSizeDelta;
		#endregion

		#region MONOBEHAVIOUR_METHODS
		void Awake () 
		{
		}
		#endregion
	}
}
