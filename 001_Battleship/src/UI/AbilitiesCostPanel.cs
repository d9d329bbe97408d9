/*
 * Fills a container with one row per distinct ability found across an array of ship descriptors,
 * in first-seen order. One Init overload builds cost rows from an AbilityCost prefab and keeps the
 * player and cost mode for later updates. The other builds plain icon-and-name rows. Each overload
 * clears and rebuilds only its own list, so rows of the other kind stay in the container. Cost
 * rows can later be looked up by ability id or refreshed from the player's ships.
 */
using System.Collections.Generic;
using Battleship.View.Deploy;
using UnityEngine;
using UnityEngine.UI;
using Battleship.Data.Descriptor;
using Battleship.Data;
using TMPro;

namespace Battleship.UI
{
	public class AbilitiesCostPanel : MonoBehaviour
	{
		[SerializeField] private AbilityCost m_AbilityCostPrefab;
		[SerializeField] private Transform	 m_AbilityNoCostPrefab;
		[SerializeField] private Transform m_AbilityCostContainer;

		private List<AbilityCost> m_Entries;
		private List<Transform> m_EntriesNoCost;
		private ShipDesc[] m_Ships;
		private GamePlayer m_Player;
		private bool m_DynamicCost;

		/// <summary>
		/// Builds one cost row per ability id. An id repeated on several ships produces a single
		/// row, and dynamicCost picks which cost figure each row shows.
		/// </summary>
		public void Init(ShipDesc[] ships, GamePlayer player, bool dynamicCost = false)
		{
			m_Ships = ships;
			m_Player = player;
			m_DynamicCost = dynamicCost;

			List<string> ablIds = new List<string>();

			_ClearEntries();

			for (int i = 0; i < m_Ships.Length; i++)
			{
				AbilityDesc[] abilities = m_Ships[i].abilities;

				for (int j = 0; j < abilities.Length; j++)
				{
					AbilityDesc ability = abilities[j];
					if (!ablIds.Contains(ability.id))
					{
						ablIds.Add(ability.id);

						m_Entries.Add(_CreateEntry(ability));
					}
				}
			}
		}

		public void Init(ShipDesc[] ships, bool includeSpecialAbility = true)
		{
			m_Ships = ships;

			List<string> ablIds = new List<string>();

			_ClearEntriesNoCost();

			// Expects at least five ships. When includeSpecialAbility is false, the first ability
			// of the fifth ship is left out, unless that ship's id contains "_CLA", in which case
			// nothing is left out.
			AbilityDesc ablToIgnore = !ships[4].id.Contains("_CLA") ? ships[4].abilities[0] : null;

			for (int i = 0; i < m_Ships.Length; i++)
			{
				AbilityDesc[] abilities = m_Ships[i].abilities;

				for (int j = 0; j < abilities.Length; j++)
				{
					AbilityDesc ability = abilities[j];
					if (!ablIds.Contains(ability.id))
					{
						if (ablToIgnore == null || ablToIgnore.id != ability.id || includeSpecialAbility)
						{
							ablIds.Add(ability.id);

							Transform abi = GameObject.Instantiate(m_AbilityNoCostPrefab, m_AbilityCostContainer);

							Sprite sp = ResourceManager.LoadAbilityTexture(string.Format("Icon{0}", ability.id), ability.id, "ingame");
							abi.Find("AbilityIcon").GetComponent<Image>().sprite = sp;
							abi.Find("AbilityName").GetComponent<TextMeshProUGUI>().text = Utils.GetTranslation("General/Ability/" + ability.name, false);

							m_EntriesNoCost.Add(abi);
						}
					}
				}
			}
		}

		private void _OnSlotClickedEvent(UIPlayerShipSlot obj)
		{
			AbilityDesc[] obs = obj.shipDesc.abilities;

			for (int i = 0; i < obs.Length; i++)
			{
				_UpdateCostsForAbility(obs[i]);
			}
		}

		/// <summary>
		/// Returns one element per requested ability, in the same order; an id with no cost row
		/// adds null.
		/// </summary>
		public List<AbilityCost> GetAbilityCostsByIds(AbilityDesc[] abilities)
		{
			var retVal = new List<AbilityCost>();

			foreach (var ability in abilities)
			{
				var ac = m_Entries.Find((e) => e.AbilityId == ability.id);
				retVal.Add(ac);
			}

			return retVal;
		}

		private void _UpdateCostsForAbility(AbilityDesc ability)
		{
			for (int i = 0; i < m_Entries.Count; i++)
			{
				if (m_Entries[i].AbilityId == ability.id)
				{
					// The shown cost is the ability's base cost minus the number of the player's
					// ships carrying it, e.g. cost 3 with one such ship shows 2.
					int count = ability.cost - m_Player.FindShipsWithAbility(ability.id).Length;
					m_Entries[i].UpdateCost(count.ToString());
				}
			}
		}

		private AbilityCost _CreateEntry(AbilityDesc ability)
		{
			AbilityCost entry = GameObject.Instantiate(m_AbilityCostPrefab, m_AbilityCostContainer);
			entry.Init(ability.id, ability.name, null, m_DynamicCost ? ability.dynamicCost.ToString() : ability.cost.ToString());
			return entry;
		}

		/// <summary>
		/// Destroys existing rows and empties the list, or creates the list on first use, so Init
		/// always starts from an empty list.
		/// </summary>
		private void _ClearEntries()
		{
			if (m_Entries != null)
			{
				for (int i = 0; i < m_Entries.Count; i++)
				{
					Destroy(m_Entries[i].gameObject);
				}
				m_Entries.Clear();
			}
			else
			{
				m_Entries = new List<AbilityCost>();
			}
		}

		private void _ClearEntriesNoCost()
		{
			if (m_EntriesNoCost != null)
			{
				for (int i = 0; i < m_EntriesNoCost.Count; i++)
				{
					Destroy(m_EntriesNoCost[i].gameObject);
				}
				m_EntriesNoCost.Clear();
			}
			else
			{
				m_EntriesNoCost = new List<Transform>();
			}
		}
	}
}
