/*
 * Lets the player choose cells on their own grid to shield, then submits them together as one
 * shield action. Enter caps the number of shields, highlights eligible cells and creates one
 * hidden preview per selection slot. Update toggles cells into and out of those slots on mouse
 * release, and Accept sends the filled slots and calls Exit on success. Slot i of the selection
 * array always pairs with preview i. Enter must run before Update or Accept, since it builds both.
 */
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.UI;
using Battleship.View;
using Battleship.View.Grid;
using FENLEREN;
using FENLEREN.Analytics;
using UnityEngine;

namespace Battleship.GameLogic.Player.States
{
	public class HShieldState : PlayerState
	{
		List<IGridAttachment> m_HighlightedCells = new List<IGridAttachment>();
		List<IGridCellAttachment> m_PreviewShield = new List<IGridCellAttachment>();

		IGridView m_GridView;

		/// <summary>
		/// One entry per shield, with null marking an empty slot; Exit replaces it with an empty
		/// array.
		/// </summary>
		Cell[] m_SelectedCells;
		bool m_Exit;
		int m_NumShields;

		Ability m_Ability;

		public HShieldState (Game game, GamePlayer player) : base(game, player)
		{
		}

		public override void Enter ()
		{
			base.Enter ();
			m_Ability = m_Player.FindAbility (ActionShield.TYPE_ID);
			m_Exit = false;

			m_GridView = m_Player.UIGridView;

			// The shield count is the ability's accuracy capped at the player's intact
			// compartments; for example, accuracy 4 with 3 intact compartments gives 3 slots.
			m_NumShields = m_Ability.accuracy;
			if (m_NumShields > m_Player.GetNumIntactCompartments (false)) {
				m_NumShields = m_Player.GetNumIntactCompartments (false);
			}
			m_SelectedCells = new Cell[m_NumShields];

			// Setup highlights
			for (int i = 0; i < m_Player.grid.cellList.Length; i++) {
				Cell cell = m_Player.grid.cellList [i];
				if (_IsValidCell(cell)) {
					IGridCellAttachment highlight = m_GridView.attachmentFactory.CreateCellHighlight (cell.id);
					m_HighlightedCells.Add (highlight);
				}
			}

			for (int i = 0; i < m_NumShields; i++) {
				IGridCellAttachment shieldHighlight = m_GridView.attachmentFactory.CreateShieldPreview (new Coord ());
				shieldHighlight.SetVisible(false);
				m_PreviewShield.Add (shieldHighlight);
			}
		}

		/// <summary>
		/// A cell may be shielded only if it holds a ship, the ship's compartment there is not hit,
		/// and the cell carries no shield or broken shield yet.
		/// </summary>
		bool _IsValidCell(Cell cell)
		{
			return cell.ship != null
				&& !cell.GetShipCompartment().IsHit()
				&& cell.state != Cell.State.SHIELD
				&& cell.state != Cell.State.BROKEN_SHIELD;
		}

		public override bool Update ()
		{
			// If the cell is already part of our selection - remove it
			// otherwise find an empty spot and use that

			if (Input.GetMouseButtonUp (0)) {
				ICellView cellView = m_GridView.GetCellByPosition (Input.mousePosition);
				Cell cell = cellView == null ? null : cellView.data;
				if (cell != null) {
					// Clicking a cell already in a slot frees that slot and hides its preview,
					// leaving a gap that the next valid click fills first.
					for (int i = 0; i < m_SelectedCells.Length; i++) {
						if (m_SelectedCells [i] == cell) {
							m_SelectedCells [i] = null;
							m_PreviewShield [i].SetVisible (false);
							return false;
						}
					}
					if (_IsValidCell (cell)) {
						// A valid new cell goes into the first empty slot; if every slot is full
						// the click is ignored.
						for (int i = 0; i < m_SelectedCells.Length; i++) {
							if (m_SelectedCells [i] == null) {
								m_SelectedCells [i] = cell;
								m_PreviewShield [i].SetLocation (cell.id);
								m_PreviewShield [i].SetVisible (true);
								return false;
							}
						}
					}
				}
			}

			// Stays false until Exit sets the flag, which ends the state.
			return m_Exit;
		}

		public override void Accept ()
		{
			// Every slot must hold a cell here, because ids are read without a null check;
			// IsAcceptAvailable reports true only when that holds.
			Coord[] coords = new Coord[m_SelectedCells.Length];
			for (int i = 0; i < coords.Length; i++) {
				coords [i] = m_SelectedCells [i].id;
			}
			
			ActionShield action = new ActionShield (m_Player.playerId, m_Ability, coords);
			// Only a successful action is logged and closes the state; on an error code the
			// selection stays for another try.
			if (m_Game.ExecuteAction (action, true) == EActionErrorCode.None) {
				Singleton<AnalyticsSystem>.Instance.LogEvent (new AnalyticsEvent ("AbilityUsed").AddParameter ("Type", "Shield").AddParameter ("Commander", m_Player.commanderId));
				Exit ();
			}
		}

		bool AllCellsSelected ()
		{
			for (int i = 0; i < m_SelectedCells.Length; i++) {
				if (m_SelectedCells [i] == null) {
					return false;
				}
			}
			return true;
		}

		public override void Cancel ()
		{
			Exit ();
		}

		public override bool IsAcceptAvailable ()
		{
			// The exit check matters because after Exit the selection is an empty array, which
			// AllCellsSelected counts as fully selected.
			return AllCellsSelected () && !m_Exit;
		}

		public override bool IsCancelAvailable ()
		{
			return true;
		}

		public override bool ShowOwnGrid ()
		{
			return true;
		}

		public override void Exit ()
		{
			for (int i = 0; i < m_HighlightedCells.Count; i++) {
				m_HighlightedCells [i].Deactivate ();
			}
			m_HighlightedCells.Clear ();

			for (int i = 0; i < m_PreviewShield.Count; i++) {
				m_PreviewShield [i].Deactivate ();
			}
			m_PreviewShield.Clear ();
			m_SelectedCells = new Cell[0];
			m_Exit = true;
		}

		public override string GetInstructions ()
		{
			return "Shield: Pick 4 cells to place a shield over - protecting each cell from 1 attack.";
		}
	}
}
