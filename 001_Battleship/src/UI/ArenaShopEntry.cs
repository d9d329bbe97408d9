/*
 * Shop row for one arena. Init stores the arena id, sets the translated name label and the
 * thumbnail sprite, then calls the inherited Refresh. CheckOwned turns the id into a purchase key
 * and passes the ownership result to SetOwned. UpdateState maps the current state flags to the
 * frame tint, the owned label, the selected elements and the button sprite.
 */
using Battleship.Data;
using FENLEREN;
using FENLEREN.Purchasing;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	public class ArenaShopEntry : ShopEntry<ArenaShopEntry>
	{
		[SerializeField] private Image m_Arena;
		[SerializeField] private TextMeshProUGUI m_ArenaNameLabel;
		
		private string m_ArenaId;
		
		public string ArenaId
		{
			get
			{
				return m_ArenaId;
			}
		}

		public override void Init(string id, System.Action<ArenaShopEntry> cb)
		{
			base.Init(id, cb);

			m_ArenaId = id;
			m_ArenaNameLabel.text = Utils.GetTranslation($"General/Arena/{m_ArenaId}");
			
			m_Arena.sprite = ResourceManager.LoadArenaTexture($"BgThumb{m_ArenaId}", m_ArenaId, "frontend");

			Refresh();
		}

		/// <summary>
		/// The key is "arena_" plus the lowercased id, so id "Desert" gives "arena_desert". The
		/// container and the details panel build the same key.
		/// </summary>
		protected override void CheckOwned()
		{
			bool isOwned = true;

			isOwned = Utils.CheckIapOwned($"arena_{m_ArenaId.ToLower()}");

			SetOwned(isOwned);
		}
		
		/// <summary>
		/// m_State is a flag set, and the Owned and Selected flags combine. Owned|Selected shows
		/// the selected elements and the gray tint but uses the selected sprite, not the owned one.
		/// Any other combination matches no case and leaves the visuals as they were.
		/// </summary>
		protected override void UpdateState()
		{
			switch (m_State)
			{
				case StateFlags.Default:
					foreach (var elem in m_SelectedElements)
						elem.gameObject.SetActive(false);

					m_Arena.color = Color.white;
					m_EntryFrame.color = Color.white;
					
					m_OwnedLabel.gameObject.SetActive(false);
					m_Button.image.sprite = m_DefaultSprite;
					break;

				case StateFlags.Selected:
					foreach (var elem in m_SelectedElements)
						elem.gameObject.SetActive(true);

					m_Arena.color = Color.white;
					m_EntryFrame.color = Color.white;
					
					m_OwnedLabel.gameObject.SetActive(false);
					m_Button.image.sprite = m_SelectedSprite;
					break;

				case StateFlags.Owned:
					foreach (var elem in m_SelectedElements)
						elem.gameObject.SetActive(false);

					m_Arena.color = Color.gray;
					m_EntryFrame.color = Color.gray;
					
					m_OwnedLabel.gameObject.SetActive(true);
					m_Button.image.sprite = m_OwnedSprite;
					break;

				case StateFlags.Owned | StateFlags.Selected:
					foreach (var elem in m_SelectedElements)
						elem.gameObject.SetActive(true);

					m_Arena.color = Color.gray;
					m_EntryFrame.color = Color.gray;
					
					m_OwnedLabel.gameObject.SetActive(true);
					m_Button.image.sprite = m_SelectedSprite;
					break;
			}
		}
	}
}
