/*
 * Abstract base for banner components that exposes their serialized label and background image to
 * other code.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	public abstract class Banner : MonoBehaviour
	{
		[SerializeField] protected TextMeshProUGUI m_Label;
		[SerializeField] protected Image m_BannerImage;

		public Image BannerBackground
		{
			get { return m_BannerImage; }
		}

		public TextMeshProUGUI Label
		{
			get { return m_Label; }
		}
	}
}
