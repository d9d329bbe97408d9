/*
 * Shop screen with three panels (deals, commanders, arenas) switched by a tab control. Setup fills
 * each panel with ids from the data store or the available bundles, and sets up the featured
 * game-pass deal. It then subscribes to tab presses and purchase results and selects the Deals
 * tab. A tab press turns off event handling on all panels, then re-enables, refreshes and selects
 * within the chosen one. OnDestroy removes the subscriptions.
 */
using System;
using Battleship.Data;
using FENLEREN;
using FENLEREN.Analytics;
using FENLEREN.Purchasing;
using FENLEREN.Debugging;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI.MenuSystem
{
	public class ShopMenu : Menu<ShopMenu>
	{
		public enum ShopTab
		{
			Default,
			Deals,
			Arenas,
			Commanders
		};

		[Header("Shop Menu Specific")]
		[SerializeField] private BestDealsShopPanel m_BestDealsShopPanel = default;
		[SerializeField] private CommanderShopPanel m_CommanderShopPanel = default;
		[SerializeField] private ArenaShopPanel m_ArenaShopPanel = default;

		[SerializeField] private ShopTabControl m_ShopTabControl = default;
		[SerializeField] private BestDealsShopEntry m_FeaturedDealEntry = default;

		private ShopArgs m_ShopArgs;

		private ShopTab m_CurrentTab;
		private object[] m_ShopEntries;

		/// <summary>
		/// Logs the ShopEnter analytics event after the menu has been opened and set up.
		/// </summary>
		public static void Show(ShopArgs args = null)
		{
			Open(args);
			Singleton<AnalyticsSystem>.Instance.LogEvent(new AnalyticsEvent("ShopEnter"));
		}

		/// <summary>
		/// Turns off the Animator on this object.
		/// </summary>
		private void OnSteamResizeDone()
		{
			GetComponent<Animator>().enabled = false;
		}

		protected override void Setup()
		{
			m_ShopArgs = m_BaseArgs as ShopArgs;
			
			m_BestDealsShopPanel.Init(Utils.ListAvailableBundles());
			m_CommanderShopPanel.Init(DataStore.ListPossibleCommanders());
			m_ArenaShopPanel.Init(DataStore.ListPossibleArenas());

			//Handle Featured Deal
			m_BestDealsShopPanel.BestDealsShopEntryContainer.InitFeatured(m_FeaturedDealEntry, "deal_gamepass");
			// The tab control is optional; without it no tab is selected and no tab handler is
			// attached.
			if (m_ShopTabControl != null)
			{
				m_ShopTabControl.OnTabPressed += OnTabButtonClicked;

				m_ShopTabControl.SelectTab(ShopTabControlEntry.Type.Deals);
			}

			// These handlers stay attached until OnDestroy removes them, so they receive purchase
			// results for as long as the menu object exists.
			Singleton<IAPController>.Instance.OnPurchaseSucceeded += _OnPurchaseSuccess;
			Singleton<IAPController>.Instance.OnPurchaseFailed += _OnPurchaseFail;
		}

		public static void Hide()
		{
			Close();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			if (m_ShopTabControl != null)
			{
				m_ShopTabControl.OnTabPressed -= OnTabButtonClicked;
			}

			Singleton<IAPController>.Instance.OnPurchaseSucceeded -= _OnPurchaseSuccess;
			Singleton<IAPController>.Instance.OnPurchaseFailed -= _OnPurchaseFail;
		}

        public void OnTabButtonClicked(ShopTabControlEntry tabEntry)
        {
            // All three panels are switched off first, so only the chosen tab's container reacts;
            // a tab type not listed below leaves every panel off.
            m_BestDealsShopPanel.SetEvents(false);
            m_ArenaShopPanel.SetEvents(false);
            m_CommanderShopPanel.SetEvents(false);

            switch (tabEntry.TabType)
            {
                case ShopTabControlEntry.Type.Deals:
                    m_BestDealsShopPanel.SetEvents(true);
                    m_BestDealsShopPanel.BestDealsShopEntryContainer.RefreshEntries();
                    // The deals tab resets to its Packs sub-tab and highlights the featured deal,
                    // while the commander and arena tabs select their first entry.
                    m_BestDealsShopPanel.BestDealsShopEntryContainer.ResetTab(DealsTabControlEntry.Type.Packs);
                    m_BestDealsShopPanel.BestDealsShopEntryContainer.SelectFeatured();
                    break;

                case ShopTabControlEntry.Type.Commanders:
                    m_CommanderShopPanel.SetEvents(true);
                    m_CommanderShopPanel.CommanderShopEntryContainer.RefreshEntries();
                    m_CommanderShopPanel.CommanderShopEntryContainer.SelectEntry(0, true);
                    break;

                case ShopTabControlEntry.Type.Arenas:
                    m_ArenaShopPanel.SetEvents(true);
                    m_ArenaShopPanel.ArenaShopEntryContainer.RefreshEntries();
                    m_ArenaShopPanel.ArenaShopEntryContainer.SelectEntry(0, true);
                    break;
            }
        }

        private void _OnPurchaseSuccess(ProductMetadata pm, bool startupCheck)
        {
			// Only the game-pass product refreshes the featured entry and the deals list; other
			// products change nothing here.
			if (pm.product_id == "deal_gamepass")
			{
				m_FeaturedDealEntry.Refresh();
				m_BestDealsShopPanel.BestDealsShopEntryContainer.RefreshEntries();
			}
		}

		private void _OnPurchaseFail(ProductMetadata pm, string reason)
		{
		}
	}
}
