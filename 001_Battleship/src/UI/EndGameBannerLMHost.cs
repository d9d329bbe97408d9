/*
 * Prepares a player's end-of-match banner for animation. Init writes the display name, picks blue
 * or orange art by player index and loads the commander sprite. It then resets the banner to a
 * hidden starting state. Callers grow the banner horizontally with SetBannerProgress and reach the
 * labels, commander image and glow through the properties.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Battleship.Data;

namespace Battleship.UI
{
	public class EndGameBannerLMHost : MonoBehaviour 
	{
		#region PUBLIC_MEMBERS
		[SerializeField]
		private Image m_Commander;

		[SerializeField]
		private Image m_Glow;

		[SerializeField]
		private TextMeshProUGUI[] m_BannerLabels;

		[SerializeField]
		private Transform m_Banner;

		[SerializeField]
		private Image m_BannerBgImage;

		[SerializeField]
		private Sprite m_BluePlayerBg;

		[SerializeField]
		private Sprite m_OrangePlayerBg;

		[SerializeField]
		private Material m_BluePlayerFontMaterial;

		[SerializeField]
		private Material m_OrangePlayerFontMaterial;
		#endregion

		#region PRIVATE_MEMBERS
		/// <summary>
		/// Captured by Init. SetBannerProgress keeps its y and z and replaces only x, so before
		/// Init both stay zero.
		/// </summary>
		private Vector3 m_OriginalScale;
		#endregion

		#region PROPERTIES
		public Transform Banner
		{
			get
			{
				return m_Banner;
			}
		}

		public TextMeshProUGUI[] Labels
		{
			get
			{
				return m_BannerLabels;
			}
		}

		public Image Commander
		{
			get
			{
				return m_Commander;
			}
		}

		public Image Glow
		{
			get
			{
				return m_Glow;
			}
		}
		#endregion

		public void Init(string playerDisplayName, int playerIndex, string commanderId)
		{ 
			// Setup texts
			m_BannerLabels[0].text = playerDisplayName;

			// Setup bg colour
			m_BannerBgImage.sprite = playerIndex == 0 ? m_BluePlayerBg : m_OrangePlayerBg;

			// Setup commander details
			Sprite newSprite = ResourceManager.LoadCommanderBaseTexture(string.Format("{0}_BASE", commanderId.ToUpper()), commanderId, "frontend");
			// The commander starts hidden and the glow starts at zero scale, ready to be revealed
			// by whoever drives the animation.
			m_Commander.sprite = newSprite;
			m_Glow.transform.localScale = Vector3.zero;
			m_Commander.gameObject.SetActive(false);

			m_OriginalScale = m_Banner.transform.localScale;

			// Progress 0 collapses the banner to zero width.
			this.SetBannerProgress(0);

			// Initial visual state
			for(int i = 0; i < m_BannerLabels.Length; i++)
			{
				// Index 0 gets the blue material and background; any other index gets the orange
				// ones.
				m_BannerLabels[i].fontMaterial = playerIndex == 0 ? m_BluePlayerFontMaterial : m_OrangePlayerFontMaterial;

				RectTransform rt = m_BannerLabels[i].transform as RectTransform;
				// Each label is moved to x = 0 and made fully transparent white, keeping its y
				// position.
				rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);
				m_BannerLabels[i].color = new Color(1,1,1,0);
			}
		}

		public void SetBannerProgress(float progress)
		{
			// Clamp
			float p = Mathf.Max(0, Mathf.Min(1, progress));

			// Scale
			if(m_Banner != null)
			{
				m_Banner.transform.localScale = new Vector3(p, m_OriginalScale.y, m_OriginalScale.z);
			}
		}
	}
}
