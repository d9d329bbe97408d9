/*
 * Detail panel for the selected arena. UpdateDetails stores the entry and fills the name,
 * background, grid thumbnails and purchase button. OnPuchaseButtonPressed buys the product of the
 * last stored entry, so UpdateDetails must have run before the button is pressed.
 */
using FENLEREN;
using FENLEREN.Purchasing;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.UI.Elements;
using Battleship.Data;
using Battleship.Data.Descriptor;

namespace Battleship.UI
{
	public class ArenaShopEntryDetails : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI m_ArenaNameLabel;
		[SerializeField] private TextMeshProUGUI m_ArenaDescription;

		[SerializeField] private Image m_ArenaBg;
		[SerializeField] private GridPreview m_ClassicArenaPlaceholder;
		[SerializeField] private GridPreview m_EnhancedArenaPlaceholder;

		[SerializeField] private Button m_PurchaseButton;

		private ArenaShopEntry m_Entry;

		public void UpdateDetails(ArenaShopEntry entry)
		{
			m_Entry = entry;

			m_ArenaNameLabel.text = Utils.GetTranslation($"General/Arena/{entry.ArenaId}");

			m_ArenaDescription.text = $"Arena";

			m_ArenaBg.sprite = ResourceManager.LoadArenaBackgroundTexture(entry.ArenaId, entry.ArenaId, "frontend");
			
			ArenaDesc arenaDesc = DataStore.LoadArenaDesc(entry.ArenaId);

			m_ClassicArenaPlaceholder.transform.GetComponent<Image>().sprite = ResourceManager.LoadShopTexture($"ThumbGridClassic");
			// The enhanced grid thumbnail name uses the id from the loaded ArenaDesc, not the
			// entry id, while the classic thumbnail is the same for every arena.
			m_EnhancedArenaPlaceholder.transform.GetComponent<Image>().sprite = ResourceManager.LoadShopTexture($"ThumbGrid{arenaDesc.id}");

			var productMetadata = IAPController.Instance.GetProductMetadata($"arena_{entry.ArenaId.ToLower()}");

			// The price text is read from the first child of the purchase button, so that child
			// must carry a TextMeshProUGUI.
			var label = m_PurchaseButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
			
			// Price
			label.text = entry.IsOwned ? Utils.GetTranslation("Shop/Button/Owned") : IAPController.Instance.GetLocalizedPriceString(productMetadata);

			// Color and Scale
			label.color = entry.IsOwned ? (Color)new Color32(134, 239, 84, 255) : (Color)new Color32(255, 255, 255, 255);
			label.transform.localScale = entry.IsOwned ? Vector3.one * 1.2f : Vector3.one;

			// Interactability
			m_PurchaseButton.interactable = !entry.IsOwned;
		}

		public void OnPuchaseButtonPressed()
		{
			IAPController.Instance.Purchase($"arena_{m_Entry.ArenaId.ToLower()}");
		}
	}
}
