/*
 * Featured-deal panel. UpdateDetails hides the discount badge once the deal is owned and loads the
 * detail image only while none is set. Show toggles the container.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	[System.Serializable]
	public class FeaturedDetails
	{
		[SerializeField] private Transform m_Container;
		[SerializeField] private Image m_FeaturedImage;
		[SerializeField] private TextMeshProUGUI m_DiscountLabel;

		public Transform Container
		{
			get
			{
				return m_Container;
			}
		}

		public void UpdateDetails(BestDealsShopEntry entry)
		{
			m_DiscountLabel.transform.parent.gameObject.SetActive(!entry.IsOwned);

			// The image and the "40%" text are set only while no sprite is present, so later calls
			// keep the first entry's picture.
			if (m_FeaturedImage.sprite == null)
			{
				m_DiscountLabel.text = $"40%";
				m_FeaturedImage.sprite = ResourceManager.LoadShopTexture($"{entry.Id}_detail");
			}
		}

		public void Show(bool state)
		{
			m_Container.gameObject.SetActive(state);
		}
	}
}
