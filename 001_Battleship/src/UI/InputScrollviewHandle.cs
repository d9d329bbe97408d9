/*
 * Holds serialized settings for a scroll view handle glyph: an input action name, an icon
 * variation and a switch for changing the scrollbar background. Its Awake performs no work.
 */
using UnityEngine;
using UnityEngine.UI;


using Battleship.Data;
using Battleship.Style;

namespace Battleship.UI
{
	public class InputScrollviewHandle : MonoBehaviour 
	{
		#region PUBLIC_VARS
		[SerializeField]
		protected string m_RewiredAction;

		[SerializeField]
		protected string m_IconVariation;

		[SerializeField]
		private bool m_EnableScrollbarBackgroundChange = true;
		#endregion

		#region PRIVATE_VARS
		private ScrollRect m_ParentScrollRect;
		private Sprite m_Glyph;

		private Sprite m_DefaultHandle;
		private Sprite m_DefaultScrollbarBackground;
		private Sprite m_ScrollbarBackground;
		private Image[] m_Arrows;

		private bool m_IsTarget;

		private Vector2 m_DefaultSizeDelta;
		private float m_DefaultScrollbarSize;
		#endregion

		#region MONOBEHAVIOUR_METHODS
		void Awake () 
		{
		}
		#endregion
	}
}
