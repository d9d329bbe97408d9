/*
 * An input glyph image that holds serialized display options. At Awake it caches its own Image,
 * its parent's Image and all child transforms. It then destroys its whole GameObject, so the icon
 * and its children do not stay in the scene. It needs a parent, or reading the parent's Image
 * throws.
 */
using UnityEngine;
using UnityEngine.UI;


using Battleship.Data;
using Battleship.Style;

namespace Battleship.UI
{
	[RequireComponent (typeof (Image))]
	public class InputIcon : MonoBehaviour
	{
		#region PUBLIC_VARS
		[SerializeField]
		private bool m_HideForTouch = true;

		[SerializeField]
		private string m_RewiredAction;

		[SerializeField]
		private string m_IconVariation;

		[SerializeField]
		private bool m_DisableWithParent = true;

		[SerializeField]
		private bool m_ToggleChildren;
		#endregion

		#region PRIVATE_VARS
		private Image m_Image;
		private Image m_ParentImage;
		private Sprite m_Glyph;

		private bool m_CheckParentState;

		private Transform[] m_Children;

	    void Awake () 
		{
			m_Image = this.GetComponent<Image>();
			m_ParentImage = transform.parent.GetComponent<Image>();
			m_Children = this.GetComponentsInChildren<Transform>();

			// Destroy and move on.
			Destroy(this.gameObject);
		}
		#endregion
	}
}
