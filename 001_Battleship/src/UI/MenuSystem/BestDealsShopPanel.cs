/*
 * Wires the deals entry container to its details view: Init passes the ids together with the
 * details view's UpdateDetails as the container's callback. Unlike the arena and commander panels
 * it has no UpdateContent, so callers reach the container directly to refresh it.
 */
using System;
using UnityEngine;
using I2.Loc;

namespace Battleship.UI.MenuSystem
{
	[Serializable]
	public class BestDealsShopPanel
	{
		[SerializeField] private BestDealsShopEntryContainer m_BestDealsShopEntryContainer = default;
		[SerializeField] private BestDealsShopEntryDetails m_BestDealsShopEntryDetails = default;

		public BestDealsShopEntryContainer BestDealsShopEntryContainer
		{
			get { return m_BestDealsShopEntryContainer; }
		}

		public BestDealsShopEntryDetails BestDealsShopEntryDetails
		{
			get { return m_BestDealsShopEntryDetails; }
		}

		public void Init(string[] ids)
		{
			m_BestDealsShopEntryContainer.Init(ids, m_BestDealsShopEntryDetails.UpdateDetails);
		}

		public void SetEvents(bool active)
		{
			m_BestDealsShopEntryContainer.SetEvents(active);
		}
	}
}
