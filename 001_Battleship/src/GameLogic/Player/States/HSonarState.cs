/*
 * Lets a player pick one revealed cell on the opponent's grid as the target of a sonar ability.
 * Enter highlights every eligible cell and preselects the first, so Accept is available at once
 * whenever one exists. Update moves the selection on clicks that land on eligible cells, and
 * Accept sends the action and calls Exit on success. Exit releases the preview and highlights and
 * sets the flag that makes the next Update report completion.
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
	public class HSonarState : PlayerState
	{
		List<IGridAttachment> m_HighlightedCells = new List<IGridAttachment>();

		Battleship.View.Grid.IGridView m_GridView;

		Cell m_SelectedCell;
		IGridCellAttachment m_PreviewSonar;
		IGridCellGroupAttachment m_Highlights;
		bool m_Exit;
		bool m_IsPointerActive;

		public HSonarState (Game game, GamePlayer player) : base(game, player)
		{
		}

		public override void Enter ()
		{
			base.Enter ();

			m_Exit = false;
			m_IsPointerActive = false;

			Battleship.Data.Grid grid = m_Game.GetOpponentForPlayer (m_Player.playerId).grid;

			m_GridView = m_Game.GetOpponentForPlayer (m_Player.playerId).UIGridView;

			List<Coord> validCoords = new List<Coord> ();
			for (int i = 0; i < grid.cellList.Length; i++) {
				Cell cell = grid.cellList [i];
				if (_IsValidCell(cell)) {
					validCoords.Add (cell.id);
				}
			}

			// The preview is told whether the acting player is the local one.
			bool allyGrid = m_Player.playerId == m_Game.GetLocalPlayer ().playerId;
			m_PreviewSonar = m_GridView.attachmentFactory.CreateSonarPreview (new Coord(), allyGrid);
			m_PreviewSonar.SetVisible (false);
			m_Highlights = m_GridView.attachmentFactory.CreateCellGroupHighlight (validCoords.ToArray ());

			// Preselects the first eligible cell in grid order; with none, the selection stays
			// null and Accept is unavailable.
			if (validCoords.Count > 0) {
				ICellView view = m_GridView.GetCellByCoordinate (validCoords [0]);
				if (view != null) {
					m_SelectedCell = view.data;
					m_PreviewSonar.SetLocation (validCoords[0]);
					m_PreviewSonar.SetVisible (true);
				}
			}
		}

		bool _IsValidCell (Cell cell)
		{
			// Only cells already revealed as a miss, a near miss or an exploded mine can be
			// probed.
			return cell.state == Cell.State.MISS || cell.state == Cell.State.NEAR_MISS || cell.state == Cell.State.EXPLODED_MINE;
		}

		public override bool Update ()
		{
			if (m_Exit) {
				return true;
			}

			GameController gameController = Singleton<GameController>.Instance;
			
			// A press that starts off a cell disables selection until the next press over a cell.
			if (gameController.IsClickDown ()) {
				m_IsPointerActive = gameController.IsOverCell ();
			}
			
			if (!m_IsPointerActive) {
				return m_Exit;
			}
			
			if (gameController.IsClick()) {
				bool selectedCellChanged = false;
				ICellView cellView = m_GridView.GetCellByPosition (gameController.GetCellScreenPosition());
				// Only select a new cell if it is somewhere on the grid
				if (cellView != null && _IsValidCell (cellView.data)) {
					// Clicks on ineligible cells keep the current selection; the preview moves and
					// the sound plays only when the selection actually changes.
					selectedCellChanged = cellView.data != m_SelectedCell;
					m_SelectedCell = cellView.data;
				}
				if (m_SelectedCell != null) {
					if (selectedCellChanged) {
						m_PreviewSonar.SetLocation (m_SelectedCell.id);
						m_PreviewSonar.SetVisible (true);
						Singleton<AudioSystem>.Instance.PlayAudioFile (EAudioFile.SoundButtonGeneralPress, true);
					}
				}
			}
			
			return m_Exit;
		}

		public override void Accept ()
		{
			Ability ability = m_Player.FindAbility (ActionSonar.TYPE_ID);
			
			// Uses the selected cell without a null check, so it depends on IsAcceptAvailable
			// having reported true.
			ActionSonar action = new ActionSonar (m_Player.playerId, ability, m_SelectedCell.id);
			if (m_Game.ExecuteAction (action, true) == EActionErrorCode.None) {
				Singleton<AnalyticsSystem>.Instance.LogEvent (new AnalyticsEvent ("AbilityUsed").AddParameter ("Type", "Sonar").AddParameter ("Commander", m_Player.commanderId));
				Exit ();
			}
		}

		public override bool IsAcceptAvailable ()
		{
			return m_SelectedCell != null;
		}

		public override bool IsCancelAvailable ()
		{
			return true;
		}

		public override void Cancel ()
		{
			Exit ();
		}

		/// <summary>
		/// The null checks let Exit run again after an earlier Exit without touching attachments
		/// that are already released.
		/// </summary>
		public override void Exit ()
		{
			for (int i = 0; i < m_HighlightedCells.Count; i++) {
				m_HighlightedCells [i].Deactivate ();
			}
			m_HighlightedCells.Clear ();
			if (m_Highlights != null) {
				m_Highlights.Deactivate ();
				m_Highlights = null;
			}
			if (m_PreviewSonar != null) {
				m_PreviewSonar.Deactivate ();
			}
			
			m_PreviewSonar = null;
			m_SelectedCell = null;
			m_Exit = true;
		}

		public override string GetInstructions ()
		{
			string color = "#5cabff";
			if (m_Game.GetLocalPlayer () != m_Player) {
				color = "#FF8013";
			}
			return string.Format (Utils.GetTranslation ("General/Ability/Sonar/Description"), color);
		}
	}
}
