/*
 * Banner for a sunk ship. Init gives the label its own copy of its font material with the outline
 * color set, then sets the translated text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	public class ShipSunkBanner : Banner
	{
		[SerializeField] private Image[] m_Lines;
		[SerializeField] private Color m_Color;

		public Image[] Lines
		{
			get
			{
				return m_Lines;
			}
		}
	
		public void Init()
		{
			// Copying the material means the outline color change does not affect other text that
			// shares the original material.
			var mat = new Material(m_Label.fontMaterial);
			mat.SetColor("_OutlineColor", m_Color);

			m_Label.fontMaterial = mat;

			m_Label.text = Utils.GetTranslation($"Battle/Text/Sunk");
		}

		private void OnEnable()
		{
		}

		private void OnSteamResizeDone()
		{
			var anim = GetComponent<Animator>();
			anim.enabled = false;
		}
	}
}
