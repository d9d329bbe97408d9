/*
 * Lets a player choose one attackable cell on the opponent's grid for a surgical strike. Enter
 * highlights each cell that passes the attackability test and preselects the first. Update
 * retargets on clicks over other attackable cells, and Accept submits the action and calls Exit
 * once the game returns no error. After Exit, the next Update returns true, which ends the state.
 */
using System;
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
	public class HSurgicalStrikeState : PlayerState
	{
		List<IGridAttachment> m_HighlightedCells = new List<IGridAttachment>();

		IGridView m_GridView;

		Cell m_SelectedCell;
		IGridCellAttachment m_PreviewSurgicalStrike;
		IGridCellGroupAttachment m_Highlights;
		bool m_Exit;
		bool m_IsPointerActive;

		public HSurgicalStrikeState (Game game, GamePlayer player) : base(game, player)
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
				// The same attackability test, with the same arguments, gates both these
				// highlights and later clicks, so the two stay in agreement.
				if (cell.IsAttackable (false, true)) {
					validCoords.Add (cell.id);
				}
			}
			// Tells the preview whether the acting player is the local one.
			bool allyGrid = m_Player.playerId == m_Game.GetLocalPlayer ().playerId;
			m_PreviewSurgicalStrike = m_GridView.attachmentFactory.CreateSurgicalStrikePreview (new Coord(), allyGrid);
			m_PreviewSurgicalStrike.SetVisible (false);
			m_Highlights = m_GridView.attachmentFactory.CreateCellGroupHighlight (validCoords.ToArray ());

			if (validCoords.Count > 0) {
				ICellView view = m_GridView.GetCellByCoordinate (validCoords [0]);
				// The selection is null on entry, whether fresh or after Exit, so any found cell
				// is taken and shown.
				if (view != null && view.data != m_SelectedCell) {
					m_SelectedCell = view.data;
					m_PreviewSurgicalStrike.SetLocation (m_SelectedCell.id);
					m_PreviewSurgicalStrike.SetVisible (true);
				}
			}
		}

		public override bool Update ()
		{
			if (m_Exit) {
				return true;
			}

			GameController gameController = Singleton<GameController>.Instance;
			
			// Input counts only while the latest press began over a cell.
			if (gameController.IsClickDown ()) {
				m_IsPointerActive = gameController.IsOverCell ();
			}
			
			if (!m_IsPointerActive) {
				return m_Exit;
			}
			
			if (gameController.IsClick()) {
				ICellView cellView = m_GridView.GetCellByPosition (gameController.GetCellScreenPosition());
				Cell cell = cellView == null ? null : cellView.data;
				bool selectedCellChanged = false;
				// A click on a non-attackable cell or off the grid leaves the previous target in
				// place.
				if (cell != null && cell.IsAttackable (false, true)) {
					selectedCellChanged = cell != m_SelectedCell;
					m_SelectedCell = cell;
				}
				if (m_SelectedCell != null) {
					if (selectedCellChanged || m_Exit) {
						m_PreviewSurgicalStrike.SetLocation (m_SelectedCell.id);
						m_PreviewSurgicalStrike.SetVisible (true);
						Singleton<AudioSystem>.Instance.PlayAudioFile (EAudioFile.SoundButtonGeneralPress, true);
					}
				}
			}
			
			return m_Exit;
		}

		public override void Accept ()
		{
			Ability ability = m_Player.FindAbility (ActionSurgicalStrike.TYPE_ID);
			
			// Dereferences the selection, so it must only be reached when IsAcceptAvailable is
			// true.
			ActionSurgicalStrike action = new ActionSurgicalStrike (m_Player.playerId, ability, m_SelectedCell.id);
			// On an error code nothing is torn down, and the player may pick again.
			if (m_Game.ExecuteAction (action, true) == EActionErrorCode.None) {
				Singleton<AnalyticsSystem>.Instance.LogEvent (new AnalyticsEvent ("AbilityUsed").AddParameter ("Type", "SurgicalStrike").AddParameter ("Commander", m_Player.commanderId));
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
		/// Deactivates and drops every attachment, then sets the exit flag that Update reports.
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

			if (m_PreviewSurgicalStrike != null) {
				m_PreviewSurgicalStrike.Deactivate();
				m_PreviewSurgicalStrike = null;
			}

			m_SelectedCell = null;
			m_Exit = true;
		}

		public override string GetInstructions ()
		{
			string color = "#5cabff";
			if (m_Game.GetLocalPlayer () != m_Player) {
				color = "#FF8013";
			}
			return string.Format (Utils.GetTranslation ("General/Ability/SurgicalStrike/Description"), color);
		}
	}
}
