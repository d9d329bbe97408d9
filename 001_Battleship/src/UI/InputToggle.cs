/*
 * Places an Image over a toggle according to the toggle's state. Each frame, once both references
 * are set, the image moves to the second placeholder position when the toggle is on and the first
 * when off. Reset, run when the component is added or reset in the editor, fetches the Image and
 * hides it.
 */
using UnityEngine;
using UnityEngine.UI;



using Battleship.Data;
using Battleship.Style;

namespace Battleship.UI
{
	[RequireComponent (typeof (Image))]
	public class InputToggle : MonoBehaviour 
	{
		#region PUBLIC_VARS
		[SerializeField]
		private bool m_HideForTouch = true;

		[SerializeField]
		private string m_RewiredAction;

		[SerializeField]
		private string m_IconVariation;

		[SerializeField]
		private float m_ScaleFactor = 1f;

		[HideInInspector]
		[SerializeField]
		private Vector3[] m_PlaceholderPositions;
		#endregion

		#region PRIVATE_VARS
		private Image m_Image;
		private Sprite m_Glyph;
		private global::Battleship.UI.Toggle m_Toggle;
		#endregion


		#region MONOBEHAVIOUR_METHODS
		void Awake () 
		{
		}

		void Update () 
		{
			if(m_Toggle != null && m_Image != null)
			{
				// m_PlaceholderPositions needs at least two entries, or indexing throws while the
				// toggle is on.
				m_Image.transform.localPosition = m_PlaceholderPositions[m_Toggle.IsOn ? 1 : 0];
			}
		}

		void OnEnable () 
		{
		}

		void OnDisable () 
		{
		}
		#endregion

		#region PRIVATE_METHODS
		private void _OnTrackedObjectChanged(GameObject newTarget)
		{
		}

		void Reset ()
		{
			if(m_Image == null)
			{
		        m_Image = this.GetComponent<Image>();
			}

			m_Image.enabled = false;
		}
		#endregion
	}
}
