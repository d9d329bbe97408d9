/*
 * Builds a world-space grid of ship slots for a player's fleet. Create makes the host object and
 * sets the slot prefab. Init then loads the fleet descriptor, sorts a copy of its ships and
 * instantiates one slot per ship, destroying any earlier slots first. The slots read this view's
 * slot list to compute costs from other slots.
 */
using System;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Descriptor;
using UnityEngine;

namespace Battleship.View.Deploy
{
	public class PlayerDeployView : MonoBehaviour
	{
		public Transform m_ShipSlotPrefab;

		private List<PlayerShipSlot> m_Slots = new List<PlayerShipSlot>();
		private GamePlayer m_Player;
		private ShipDesc[] m_Ships = new ShipDesc[0];

		public List<PlayerShipSlot> slots
		{
			get { return m_Slots; }
		}

		public PlayerShipSlot this[int i]
		{
			get { return m_Slots[i]; }
		}

		public void Init(GamePlayer player, bool dynamicCosts)
		{
			m_Player = player;

			CreateSlots(dynamicCosts);
		}

		private PlayerShipSlot CreateSlot(int i, ShipDesc ship, bool dynamicCosts)
		{
			Transform trans = Instantiate(m_ShipSlotPrefab, transform);
			PlayerShipSlot slot = trans.gameObject.GetComponent<PlayerShipSlot>();
			slot.Init(this, ship, i, dynamicCosts);

			// Three slots per row, 2.1 units apart and 3 units down per row. The third row is
			// shifted left by one unit, and indices past it are placed in that row too, with a
			// column-0 index moving to column 3. For example, i = 4 sits at (2.1, -3), and i = 9
			// becomes row 2, column 3 at (5.3, -6).
			int row = i / 3;
			int column = i % 3;

			if (row > 2)
			{
				row = 2;
				if (column == 0)
				{
					column = 3;
				}
			}

			Vector3 offset = new Vector3(row == 2 ? -1f : 0f, 0f, 0f);
			slot.transform.localPosition = offset + new Vector3(column * 2.1f, row * -3f);

			return slot;
		}

		public void UpdateLabels()
		{
			for (int i = 0; i < m_Slots.Count; i++)
			{
				if (m_Slots[i] != null)
				{
					m_Slots[i].UpdateLabel();
				}
			}
		}

		private void SortFleet(FleetDesc fleet)
		{
			ShipDesc[] ships = fleet.allShips;
			// Sorts a copy so the fleet descriptor's own array keeps its order.
			Array.Resize(ref m_Ships, ships.Length);
			Array.Copy(ships, m_Ships, ships.Length);
			Array.Sort(m_Ships, new ShipComparer());
		}

		private void CreateSlots(bool dynamicCosts)
		{
			ClearSlots();

			var fleet = DataStore.LoadFleetDesc(m_Player.fleetDescId);

			// sorting fleet
			SortFleet(fleet);

			for (int i = 0; i < m_Ships.Length; i++)
			{
				m_Slots.Add(CreateSlot(i, m_Ships[i], dynamicCosts));
			}
		}

		private void ClearSlots()
		{
			for (int i = 0; i < m_Slots.Count; i++)
			{
				Destroy(m_Slots[i].gameObject);
			}
			m_Slots.Clear();
		}

		public static PlayerDeployView Create(Transform parent, Transform shipSlotPrefab)
		{
			var deployGO = new GameObject("PlayerDeployView");
			var vm = deployGO.AddComponent<PlayerDeployView>();
			deployGO.transform.parent = parent;
			deployGO.transform.localPosition = new Vector3(-8, 8);
			deployGO.transform.localRotation = new Quaternion();
			deployGO.transform.localScale = new Vector3(1, 1, 1);
			vm.m_ShipSlotPrefab = shipSlotPrefab;
			return vm;
		}

		private class ShipComparer : IComparer<ShipDesc>
		{
			private static String[] AbilityOrder = new String[]
			{
				"MN",
				"SR",
				"BB"
			};

			/// <summary>
			/// Rank of the ship's first ability in AbilityOrder; ships with no abilities or an
			/// unlisted first ability rank last, at AbilityOrder.Length.
			/// </summary>
			private int index(ShipDesc x)
			{
				AbilityDesc[] abilities = x.abilities;
				if (abilities.Length == 0)
				{
					return AbilityOrder.Length;
				}

				for (int j = 0; j < AbilityOrder.Length; j++)
				{
					if (AbilityOrder[j] == abilities[0].id)
					{
						return j;
					}
				}

				return AbilityOrder.Length;
			}

			/// <summary>
			/// Orders by that rank, then by ascending slot, e.g. a ship led by "SR" comes before
			/// one led by "BB".
			/// </summary>
			public int Compare(ShipDesc x, ShipDesc y)
			{
				int s = index(x);
				int s2 = index(y);

				if (s != s2)
				{
					return s - s2;
				}
				else
				{
					return x.slot - y.slot;
				}
			}
		}
	}
}
