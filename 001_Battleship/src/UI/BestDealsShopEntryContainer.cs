/*
 * Holds bundle and pack rows in two scroll views, plus one featured entry added separately. Init
 * skips "deal_" ids, places each remaining id as a bundle or pack prefab in the matching view, and
 * subscribes to tab presses. InitFeatured returns early while m_Entries is null, so it only takes
 * effect after Init. A tab press selects the first entry of that tab's type, and a click selects
 * the entry and forwards it to the callback.
 */
using System.Collections.Generic;
using Battleship.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI
{
	public class BestDealsShopEntryContainer : ShopEntryContainer<BestDealsShopEntry>
	{
		[SerializeField] private BundleShopEntry m_BundleShopEntryPrefab;
		[SerializeField] private PackShopEntry m_PackShopEntryPrefab;
		[SerializeField] private ScrollRect m_BundleScrollView;
		[SerializeField] private ScrollRect m_PackScrollView;
		[SerializeField] private DealsTabControl m_DealsTabControl;

		private BestDealsShopEntry m_FeaturedEntry;

		public void SelectFeatured()
		{
			_OnEntryClicked(m_FeaturedEntry);
		}

		public void InitFeatured(BestDealsShopEntry featuredEntry, string id)
		{
			if (m_Entries == null)
				return;

			featuredEntry.Init(id, _OnEntryClicked);

			m_Entries.Add(featuredEntry);

			m_FeaturedEntry = featuredEntry;
		}

		public override void Init(string[] ids, System.Action<BestDealsShopEntry> cb)
		{
			base.Init(ids, cb);

			m_OnShopEntryPressedCallback = cb;

			m_Entries = new List<BestDealsShopEntry>();

			for (int i = 0; i < ids.Length; ++i)
			{
				// "deal_" ids get no row here; the featured entry is added through InitFeatured.
				if (ids[i].Contains("deal_"))
					continue;

				bool isBundle = ids[i].Contains("bundle");

				// m_Container is reassigned for each id, so after the loop it refers to the
				// content of the last id's scroll view.
				m_Container = isBundle ? m_BundleScrollView.content : m_PackScrollView.content;

				// The cast gives both branches of the conditional one type, so one Instantiate
				// call serves both prefabs.
				var prefab = isBundle ? (BestDealsShopEntry)m_BundleShopEntryPrefab : m_PackShopEntryPrefab;

				var entry = Instantiate(prefab, m_Container);
				entry.Init(ids[i], _OnEntryClicked);

				m_Entries.Add(entry);
			}

			m_DealsTabControl.OnTabPressed += _OnTabChanged;
		}

		private void _OnTabChanged(DealsTabControlEntry entry)
		{
			// Any tab other than Bundles maps to PackShopEntry. GetType matches exact runtime
			// types only, so an entry of a subclass or of the base type is never picked. If no
			// entry matches, nothing is selected.
			System.Type entryType = null;

			switch (entry.TabType)
			{
				case DealsTabControlEntry.Type.Packs:
					entryType = typeof(PackShopEntry);
					break;
					
				case DealsTabControlEntry.Type.Bundles:
					entryType = typeof(BundleShopEntry);
					break;

				default:
					entryType = typeof(PackShopEntry);
					break;
			}

			foreach (var shopEntry in m_Entries)
            {
                if (shopEntry.GetType() == entryType)
                {
                    SelectEntry(shopEntry, true);
                    break;
                }
            }
		}
		
		public void ResetTab(DealsTabControlEntry.Type t)
		{
			m_DealsTabControl.SelectTab(t);
		}

		private void _OnEntryClicked(BestDealsShopEntry obj)
		{
			SelectEntry(obj, false);

			if (m_OnShopEntryPressedCallback != null)
				m_OnShopEntryPressedCallback(obj);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Removes the tab handler added in Init.
			m_DealsTabControl.OnTabPressed -= _OnTabChanged;
		}
	}
}
