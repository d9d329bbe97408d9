/*
 * One square of a game grid: its coordinate, its attack state and an optional link to a ship
 * compartment. The state is stored as a serialized string beside a non-serialized enum, and the
 * ship as fleet and compartment indices. Resolve must run after loading to rebuild the enum, the
 * grid and the ship. TestAttack predicts a shot's outcome, Attack applies it and UndoAttack
 * reverses it.
 */
using Battleship.Data.Logic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Battleship.Data
{
	[Serializable]
	public class Cell
	{
		public enum State
		{
			UNATTACKED,
			HIT,
			MISS,
			PROBE,
			MINE,
			SHIELD,
			BROKEN_SHIELD,
			EXPLODED_MINE,
			NEAR_MISS,
			DECOY,
			HIT_DECOY
		}
		public const int INDEX_NOT_ASSIGNED = -1;
		[SerializeField]
		private Coord m_Id;
		[NonSerialized]
		private State m_EState;
		[SerializeField]
		private string m_State = State.UNATTACKED.ToString();
		[SerializeField]
		private Type m_Type;
		[SerializeField]
		public int m_ShipFleetIndex = -1;
		[SerializeField]
		public int m_ShipCompartmentIndex = -1;
		[NonSerialized]
		private Grid m_Grid;
		[NonSerialized]
		private Ship m_Ship;
		public Coord id
		{
			get
			{
				return m_Id;
			}
			set
			{
				m_Id = value;
			}
		}
		public State state
		{
			get
			{
				return m_EState;
			}
			set
			{
				m_State = value.ToString();
				m_EState = value;
			}
		}
		[JsonIgnore]
		public Grid grid => m_Grid;
		[JsonIgnore]
		public Ship ship => m_Ship;
		public Cell()
		{
		}
		/// <summary>
		/// Only the string is set here; the enum keeps its default UNATTACKED until Resolve parses
		/// the string, so state reads UNATTACKED before then.
		/// </summary>
		public Cell(int x, int y, State state)
		{
			m_Id = new Coord(x, y);
			m_State = state.ToString();
		}
		public void Resolve(Grid grid)
		{
			m_EState = Utils.ParseEnum<State>(m_State);
			m_Grid = grid;
			if (m_ShipFleetIndex != -1)
			{
				m_Ship = m_Grid.player.fleet[m_ShipFleetIndex];
			}
		}
		public void SetShip(Ship ship, int shipCompartmentIndex)
		{
			m_Ship = ship;
			m_ShipFleetIndex = ship.fleetIndex;
			m_ShipCompartmentIndex = shipCompartmentIndex;
		}
		public bool HasShipOrMine()
		{
			// True for MINE, UNATTACKED and SHIELD; every other state returns false.
			if (m_EState != State.MINE && state != State.UNATTACKED)
			{
				return state == State.SHIELD;
			}
			return true;
		}
		public void RemovePeg()
		{
		}
		public void ClearShip()
		{
			m_Ship = null;
			m_ShipFleetIndex = -1;
			m_ShipCompartmentIndex = -1;
		}
		internal bool IsKnownBlank()
		{
			List<Cell> outNearbyCells;
			// True when a sonar is within one cell and any cell it reports has no intact
			// compartment within one cell of it.
			if (GridLogic.IsSonarNearby(m_Grid, m_Id, 1, out outNearbyCells))
			{
				foreach (Cell item in outNearbyCells)
				{
					if (GridLogic.GetNumIntactCompartmentsNearLocation(grid, item.id, 1) == 0)
					{
						return true;
					}
				}
			}
			return false;
		}
		public ShipCompartment GetShipCompartment()
		{
			if (m_Ship != null && m_ShipCompartmentIndex != -1)
			{
				return m_Ship.compartmentList[m_ShipCompartmentIndex];
			}
			return null;
		}
		public State TestAttack()
		{
			if (m_Ship != null)
			{
				if (state == State.SHIELD)
				{
					return State.BROKEN_SHIELD;
				}
				return State.HIT;
			}
			switch (state)
			{
			case State.MINE:
				return State.EXPLODED_MINE;
			case State.SHIELD:
				return State.BROKEN_SHIELD;
			case State.DECOY:
				return State.HIT_DECOY;
			default:
				return State.MISS;
			}
		}
		public void Attack()
		{
			state = TestAttack();
			if (state == State.HIT)
			{
				// Only a plain HIT damages the compartment; a shielded ship cell becomes
				// BROKEN_SHIELD and leaves its compartment intact.
				m_Ship.compartmentList[m_ShipCompartmentIndex].state = ShipCompartment.State.HIT;
			}
		}
		public bool IsAttackable(bool allowMisses = false, bool allowMines = true)
		{
			// Attackable states are UNATTACKED, SHIELD, BROKEN_SHIELD and DECOY, plus MINE unless
			// allowMines is false and MISS only when allowMisses is true.
			if (state != State.UNATTACKED && (state != State.MINE || !allowMines) && state != State.SHIELD && state != State.BROKEN_SHIELD && (!allowMisses || state != State.MISS))
			{
				return state == State.DECOY;
			}
			return true;
		}
		public void UndoAttack()
		{
			if (state == State.EXPLODED_MINE)
			{
				state = State.MINE;
			}
			else
			{
				state = State.UNATTACKED;
			}
			if (m_Ship != null)
			{
				m_Ship.compartmentList[m_ShipCompartmentIndex].state = ShipCompartment.State.INTACT;
			}
		}
	}
}
