/*
 * Pairs an arena entry container with a details view. Init gives the container the ids and the
 * details view's UpdateDetails as a callback, so the container drives the details. Refresh and
 * event toggling are forwarded to the container.
 */
using System;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
	[Serializable]
	public class ArenaShopPanel
	{
		[SerializeField] private ArenaShopEntryContainer m_ArenaShopEntryContainer = default;
		[SerializeField] private ArenaShopEntryDetails m_ArenaShopEntryDetails = default;

		public ArenaShopEntryContainer ArenaShopEntryContainer
		{
			get { return m_ArenaShopEntryContainer; }
		}

		public ArenaShopEntryDetails ArenaShopEntryDetails
		{
			get { return m_ArenaShopEntryDetails; }
		}		

		public void Init(string[] ids)
		{
			m_ArenaShopEntryContainer.Init(ids, m_ArenaShopEntryDetails.UpdateDetails);
		}

		public void UpdateContent()
		{
			m_ArenaShopEntryContainer.RefreshEntries();
		}

		public void SetEvents(bool active)
		{
			m_ArenaShopEntryContainer.SetEvents(active);
		}
	}
}
