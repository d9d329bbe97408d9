/*
 * Couples the commander entry container with its details view. Init hands the container the
 * commander ids and the details view's UpdateDetails as a callback, so the container can push
 * updates into the details view. UpdateContent refreshes the entries, and SetEvents switches the
 * container's event handling on or off.
 */
using System;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
	[Serializable]
	public class CommanderShopPanel
	{			
		[SerializeField] private CommanderShopEntryContainer m_CommanderShopEntryContainer = default;
		[SerializeField] private CommanderShopEntryDetails m_CommanderShopEntryDetails = default;

		public CommanderShopEntryContainer CommanderShopEntryContainer
		{
			get { return m_CommanderShopEntryContainer; }
		}

		public CommanderShopEntryDetails CommanderShopEntryDetails
		{
			get { return m_CommanderShopEntryDetails; }
		}
		
		public void Init(string[] ids)
		{
			m_CommanderShopEntryContainer.Init(ids, m_CommanderShopEntryDetails.UpdateDetails);
		}

		public void UpdateContent()
		{
			m_CommanderShopEntryContainer.RefreshEntries();
		}

		public void SetEvents(bool active)
		{
			m_CommanderShopEntryContainer.SetEvents(active);
		}
	}
}
