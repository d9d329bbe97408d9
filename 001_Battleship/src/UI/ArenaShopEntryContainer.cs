/*
 * Builds one ArenaShopEntry per arena id that has purchase metadata. Clicks go through
 * _OnEntryClicked, which first selects the entry in the base container and then forwards it to the
 * caller's callback.
 */
using System.Collections.Generic;
using Battleship.Data;
using FENLEREN;
using FENLEREN.Purchasing;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	public class ArenaShopEntryContainer : ShopEntryContainer<ArenaShopEntry>
	{
		[SerializeField] private ArenaShopEntry m_ArenaShopEntryPrefab;

		public override void Init(string[] ids, System.Action<ArenaShopEntry> cb)
		{
			base.Init(ids, cb);

			m_OnShopEntryPressedCallback = cb;

			m_Entries = new List<ArenaShopEntry>();

			for (int i = 0; i < ids.Length; ++i)
			{
				// An id whose "arena_<lowercased id>" product has no metadata gets no row, so
				// m_Entries can be shorter than ids.
				if (IAPController.Instance.GetProductMetadata($"arena_{ids[i].ToLower()}") == null)
						continue;
				
				var entry = Instantiate(m_ArenaShopEntryPrefab, m_Container);
				entry.Init(ids[i], _OnEntryClicked);

				m_Entries.Add(entry);
			}
		}

		private void _OnEntryClicked(ArenaShopEntry entry)
		{
			SelectEntry(entry, false);
			
			if (m_OnShopEntryPressedCallback != null)
				m_OnShopEntryPressedCallback(entry);
		}
	}
}
