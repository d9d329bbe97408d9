/*
 * Shop row for a deal. Init sorts the id into Pack, Bundle or Featured by substring, sets a fixed
 * discount text, loads an item image for every type except Featured, and refreshes. CheckOwned
 * uses the raw id as the purchase key, with no prefix. UpdateState works like the arena row, and
 * also hides the discount badge in both owned states.
 */
using Battleship.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	public class BestDealsShopEntry : ShopEntry<BestDealsShopEntry>
	{
		public enum Type
		{
			Bundle,
			Pack,
			Featured,
		}

		[SerializeField] protected Image m_ItemImage;
		[SerializeField] protected TextMeshProUGUI m_DescriptionLabel;
		[SerializeField] protected TextMeshProUGUI m_DiscountLabel;

		private Type m_BundleType;

		public Type BundleType
		{
			get
			{
				return m_BundleType;
			}
		}

		public override void Init(string id, System.Action<BestDealsShopEntry> cb)
		{
			base.Init(id, cb);

			m_DescriptionLabel.text = Utils.GetTranslation($"Shop/Text/{id}Title");

			// The checks run in order: "pack", then "bundle", then "deal". An id containing both
			// "pack" and "bundle" becomes Pack with "-30%". If none match, m_BundleType keeps its
			// current value (Bundle on a new instance, the first enum member) and the discount
			// text is not set.
			if (id.Contains("pack"))
			{
				m_BundleType = Type.Pack;
				m_DiscountLabel.text = "-30%";
			}
			else if (id.Contains("bundle"))
			{
				m_BundleType = Type.Bundle;
				m_DiscountLabel.text = "-20%";
			}
			else if (id.Contains("deal"))
			{
				m_BundleType = Type.Featured;
				m_DiscountLabel.text = "-40%";
			}

			// Featured entries load no item image here. FeaturedDetails loads their picture as
			// "<id>_detail" instead.
			if (m_BundleType != Type.Featured)
				m_ItemImage.sprite = ResourceManager.LoadShopTexture(id);

			Refresh();
		}

		protected override void CheckOwned()
		{
			bool isOwned = true;

			isOwned = Utils.CheckIapOwned(m_Id);

			SetOwned(isOwned);
		}

		protected override void UpdateState()
		{
			switch (m_State)
			{
				case StateFlags.Default:
					foreach (var elem in m_SelectedElements)
						elem.gameObject.SetActive(false);

					m_ItemImage.color = Color.white;
					m_EntryFrame.color = Color.white;
					m_OwnedLabel.gameObject.SetActive(false);
					m_Button.image.sprite = m_DefaultSprite;
					// The discount badge is the label's parent object. It is hidden in both owned
					// states and shown otherwise.
					m_DiscountLabel.transform.parent.gameObject.SetActive(true);
					break;

				case StateFlags.Selected:
					foreach (var elem in m_SelectedElements)
						elem.gameObject.SetActive(true);

					m_ItemImage.color = Color.white;
					m_EntryFrame.color = Color.white;
					m_OwnedLabel.gameObject.SetActive(false);
					m_Button.image.sprite = m_SelectedSprite;
					m_DiscountLabel.transform.parent.gameObject.SetActive(true);
					break;

				case StateFlags.Owned:
					foreach (var elem in m_SelectedElements)
						elem.gameObject.SetActive(false);

					m_ItemImage.color = Color.gray;
					m_EntryFrame.color = Color.gray;
					m_OwnedLabel.gameObject.SetActive(true);
					m_Button.image.sprite = m_OwnedSprite;
					m_DiscountLabel.transform.parent.gameObject.SetActive(false);
					break;

				case StateFlags.Owned | StateFlags.Selected:
					foreach (var elem in m_SelectedElements)
						elem.gameObject.SetActive(true);

					m_ItemImage.color = Color.gray;
					m_EntryFrame.color = Color.gray;
					m_OwnedLabel.gameObject.SetActive(true);
					m_Button.image.sprite = m_SelectedSprite;
					m_DiscountLabel.transform.parent.gameObject.SetActive(false);
					break;
			}
		}
	}
}
