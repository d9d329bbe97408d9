/*
 * Lets a player aim a torpedo from a cell on the opponent's grid in one of that cell's permitted
 * directions. Enter asks GridLogic for each firable coordinate and its directions, highlights
 * those cells and selects the first with direction index 0. Update changes the cell when input
 * lands on a different firable cell. A press and then a release on the already selected cell steps
 * to the next direction, wrapping round. GetPattern turns the current cell and direction into the
 * line the preview draws, and Accept sends the cell and direction as the action.
 */
using System.Collections.Generic;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Data.Logic;
using Battleship.UI;
using Battleship.View;
using Battleship.View.Grid;
using FENLEREN;
using FENLEREN.Analytics;
using FENLEREN.Debugging;
using UnityEngine;

namespace Battleship.GameLogic.Player.States
{
	public class HTorpedoState : PlayerState
	{
		/// <summary>
		/// Index into m_SelectedCellDirections, where -1 means no direction is chosen.
		/// </summary>
		int m_SelectedDirection = -1;
		Cell m_SelectedCell;
		/// <summary>
		/// Set when a press lands on the already selected cell; a release over that same cell then
		/// cycles the direction.
		/// </summary>
		Cell m_InitialDownCell;
		Battleship.View.Grid.IGridView m_GridView;
		IGridCellGroupAttachment m_Highlights;
		bool m_Exit;
		bool m_IsPointerActive;
		Coord[] m_SelectedCellDirections;
		List<GridLogic.CoordDirectionPair> m_ValidCells;
		UIGridPreviewTorpedoAttachment m_PreviewTorpedo;

		public HTorpedoState (Game game, GamePlayer player) : base(game, player)
		{
		}

		/// <summary>
		/// Returns avaialbe directions that selected cell can shoot to or null if the cell is not firable
		/// </summary>
		public Coord[] GetValidCellDirections (Coord cellId)
		{
			// Linear search by coordinate; a null result marks a cell that cannot fire, which
			// _IsValidCell relies on.
			for (int i = 0; i < m_ValidCells.Count; i++) {
				if (m_ValidCells [i].coordinate == cellId) {
					return m_ValidCells [i].directions;
				}
			}
			return null;
		}


		public override void Enter ()
		{
			base.Enter ();
			m_Exit = false;
			m_IsPointerActive = false;

			Battleship.Data.Grid grid = m_Game.GetOpponentForPlayer (m_Player.playerId).grid;

			m_GridView = m_Game.GetOpponentForPlayer (m_Player.playerId).UIGridView;

			bool allyGrid = m_Player.playerId == m_Game.GetLocalPlayer ().playerId;
			// GetPattern runs here before any cell is chosen. With the direction at -1 its range
			// check fails first, so the missing direction array is never read and the preview
			// starts empty.
			m_PreviewTorpedo = m_GridView.attachmentFactory.CreateTorpedoPreview (GetPattern (), new Coord (), Coord.Rotation.R0, allyGrid) as UIGridPreviewTorpedoAttachment;
			m_PreviewTorpedo.SetVisible (false);

			List<Coord> validCoords = new List<Coord> ();
			// Each entry pairs a coordinate with the directions it may fire in.
			m_ValidCells = GridLogic.GetTorpedoCells (grid, true);

			for (int i = 0; i < m_ValidCells.Count; i++) {
				validCoords.Add (m_ValidCells [i].coordinate);
			}

			m_Highlights = m_GridView.attachmentFactory.CreateCellGroupHighlight (validCoords.ToArray ());
			m_SelectedDirection = -1;
			m_SelectedCellDirections = null;
			if (validCoords.Count > 0) {
				
				Coord coord = validCoords [0];
				ICellView view = m_GridView.GetCellByCoordinate (coord);
				if (view != null) {
					_SetSelectedCell (view.data);
				}
			}
			// With no valid cell, m_SelectedCell stays null and the preview is left hidden.
			if (m_SelectedCell != null) {
				m_PreviewTorpedo.Set (m_SelectedCell.id, -m_SelectedCellDirections [m_SelectedDirection], m_SelectedCellDirections.Length > 1);
			}
		}

		void _SetSelectedCell (Cell cell)
		{
			m_SelectedCell = cell;
			m_SelectedCellDirections = GetValidCellDirections (cell.id);
			// Resetting to -1 first makes the next call see a change even when the previous cell
			// also used index 0, so the preview is always rebuilt for the new cell.
			m_SelectedDirection = -1;
			_SetSelectedDirection (0);
		}

		bool _SetSelectedDirection (int direction)
		{
			if (direction != m_SelectedDirection) {
				m_SelectedDirection = direction;

				m_PreviewTorpedo.SetCoordinates (GetPattern ());
				// The preview receives the negated direction and whether this cell has more than
				// one direction.
				m_PreviewTorpedo.Set (m_SelectedCell.id, -m_SelectedCellDirections [m_SelectedDirection], m_SelectedCellDirections.Length > 1);

				m_PreviewTorpedo.SetVisible (true);
				return true;
			}
			return false;
		}

		private bool _IsValidCell (Cell cell) {
			if (cell == null) {
				return false;
			}
			return GetValidCellDirections (cell.id) != null;
		} 

		public override bool Update ()
		{
			if (m_Exit) {
				return true;
			}

			GameController gameController = Singleton<GameController>.Instance;
			
			if (gameController.IsClickDown ()) {
				m_IsPointerActive = gameController.IsOverCell ();
			}
			
			if (!m_IsPointerActive) {
				return m_Exit;
			}
			
			
			// A press on a different firable cell selects it and clears the pending press; a press
			// on the current cell only records it for direction cycling.
			if (gameController.IsClickDown()) {
				ICellView cellView = m_GridView.GetCellByPosition (gameController.GetCellScreenPosition());
				Cell cell = cellView == null ? null : cellView.data;
				if (_IsValidCell(cell)) {
					if (cell != m_SelectedCell) {
						_SetSelectedCell (cell);
						m_InitialDownCell = null;
						Singleton<AudioSystem>.Instance.PlayAudioFile (EAudioFile.SoundButtonGeneralPress, true);
					} else {
						m_InitialDownCell = cell;
					}
				}
			}

			// Cycle direction with two clicks on the same cell
			if (gameController.IsClickUp() && m_SelectedCell != null) {
				ICellView cellView = m_GridView.GetCellByPosition (gameController.GetCellScreenPosition());
				Cell cell = cellView == null ? null : cellView.data;
				if (cell != null && cell == m_InitialDownCell) {
					// Advances cyclically: with three directions, index 2 becomes 3, which is not
					// below the length, so it wraps to 0.
					int newDirectionIdx = m_SelectedDirection + 1;
					if (m_SelectedCellDirections.Length <= newDirectionIdx) {
						newDirectionIdx = 0;
					}
					// The ticker sound plays only when the index really changes, so a cell with a
					// single direction wraps back to 0 silently.
					if (_SetSelectedDirection(newDirectionIdx)) {
						Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker, true);
					}
				}
			}

			if (gameController.IsClick ()) {
				ICellView cellView = m_GridView.GetCellByPosition (gameController.GetCellScreenPosition());
				Cell cell = cellView == null ? null : cellView.data;
				if (_IsValidCell(cell) && cell != m_SelectedCell) {
					Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress, true);
					_SetSelectedCell(cell);
					m_InitialDownCell = null;
				}
			}

			return m_Exit;
		}

		private void _SetDirection1 (int directionIdx) {
			if (directionIdx != m_SelectedDirection) {
				m_SelectedDirection = directionIdx;
				m_PreviewTorpedo.SetCoordinates (GetPattern ());
				m_PreviewTorpedo.SetVisible (true);
			}
		}

		/// <summary>
		/// Walks from the selected cell along the chosen direction, starting at offset 0 so the
		/// cell itself comes first. It stops at the first coordinate for which the grid indexer
		/// returns null, or after as many steps as the grid's bound on that axis. For example, cell
		/// (2,3), direction (1,0) and bound 10 give (2,3), (3,3) and onward until a null cell.
		/// Returns an empty array when no valid direction is selected.
		/// </summary>
		public Coord[] GetPattern ()
		{
			Battleship.Data.Grid grid = m_Game.GetOpponentForPlayer (m_Player.playerId).grid;
			M.Log ("HTorpedoState", "Selected direction: " + m_SelectedDirection);

			List<Coord> res = new List<Coord> ();
			if (0 <= m_SelectedDirection && m_SelectedDirection < m_SelectedCellDirections.Length) {
				Coord dir = m_SelectedCellDirections [m_SelectedDirection];
				// A direction with a nonzero x uses bound 0; any other direction uses bound 1.
				int dirIdx = dir.x != 0 ? 0 : 1;
				Coord c = dir;
				for (int o = 0; o < grid.bounds [dirIdx]; o++) {
					Coord coord = m_SelectedCell.id + (c * (o));
					if (grid [coord] != null) {
						res.Add (coord);
					} else {
						break;
					}
				}
			}
			return res.ToArray ();
		}

		public override bool IsAcceptAvailable ()
		{
			return m_SelectedCell != null;
		}

		public override bool IsCancelAvailable ()
		{
			return !m_Exit;
		}

		public override void Accept ()
		{
			Ability ability = m_Player.FindAbility (ActionTorpedo.TYPE_ID);
			
			// Reads the chosen direction, which _SetSelectedCell sets whenever a cell is selected.
			Coord dir = m_SelectedCellDirections [m_SelectedDirection];
			
			ActionTorpedo action = new ActionTorpedo (m_Player.playerId, ability, m_SelectedCell.id, dir);
			if (m_Game.ExecuteAction (action, true) == EActionErrorCode.None) {
				Singleton<AnalyticsSystem>.Instance.LogEvent (new AnalyticsEvent ("AbilityUsed").AddParameter ("Type", "Torpedo").AddParameter ("Commander", m_Player.commanderId));
				Exit ();
			}
		}

		public override void Cancel ()
		{
			Exit ();
		}

		void _DisableHighlights ()
		{
		}

		/// <summary>
		/// Clears the selection and direction state and releases the highlights and preview; the
		/// null checks let Exit run again after an earlier Exit.
		/// </summary>
		public override void Exit ()
		{
			_DisableHighlights ();

			m_SelectedCell = null;
			m_SelectedDirection = -1;
			m_SelectedCellDirections = null;

			if (m_Highlights != null) {
				m_Highlights.Deactivate ();
				m_Highlights = null;
			}
			if (m_PreviewTorpedo != null) {
				m_PreviewTorpedo.Deactivate ();
				m_PreviewTorpedo = null;
			}
			m_Exit = true;
		}

		public override string GetInstructions ()
		{
			string color = "#5cabff";
			if (m_Game.GetLocalPlayer () != m_Player) {
				color = "#FF8013";
			}
			return string.Format (Utils.GetTranslation ("General/Ability/Torpedo/Description"), color);
		}
	}
}
