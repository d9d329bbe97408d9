/*
 * Handles a plain single shot at the opponent's grid. A press that starts over a cell arms the
 * pointer, and the release fires at the cell under the controller's cell screen position. Update
 * reports completion only when the game accepts the shot. The icon and instruction text are hidden
 * whenever the shot-limit rule says the player may not fire.
 */
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.GameLogic.Rules;
using Battleship.UI;
using Battleship.View;
using Battleship.View.Grid;
using FENLEREN;
using FENLEREN.Debugging;
using UnityEngine;

namespace Battleship.GameLogic.Player.States
{
	public class HSingleShotState : PlayerState
	{
		bool m_IsPointerActive;
		bool m_CanFire;

		static bool s_RequireMouseOverCell = true;

		[DebugFunction("Toggles whether single shot requires mouse to be over selected cell when firing")]
		public static void ToogleSingleShotMouseOverCellRequired ()
		{
			s_RequireMouseOverCell = !s_RequireMouseOverCell;
		}

		Sprite m_Icon;

		public HSingleShotState (Game game, GamePlayer player) : base(game, player)
		{
			// The icon name depends on whether this state belongs to the local player or to the
			// opponent.
			string name = "IconPlayerSS";
			if (game.GetLocalPlayer ().playerId != player.playerId) {
				name = "IconOpponentSS";
			}
			
			m_Icon = ResourceManager.LoadAbilityTexture (name, "SS", "ingame");
		}
		
		void _CheckCanFire ()
		{
			HasNotReachedShotLimitOrPreviousWasHitTransitionRule check = new HasNotReachedShotLimitOrPreviousWasHitTransitionRule ();
			// True only while the game has not ended and the shot-limit rule passes.
			m_CanFire = !m_Game.m_Ended && check.Check (m_Game, m_Player);
		}

		public override void Enter ()
		{
			base.Enter ();
			m_IsPointerActive = false;
		}

		bool _IsValidCell (Cell cell)
		{
			return cell.IsAttackable (false, true);
		}

		public override bool Update ()
		{
			bool complete = false;

			GameController gameController = Singleton<GameController>.Instance;
			
			// The press decides for the whole gesture whether input counts: if it starts off a
			// cell, the pointer stays inactive and later releases are ignored.
			if (gameController.IsClickDown ()) {
				m_IsPointerActive = gameController.IsOverCell ();
			}
			
			if (!m_IsPointerActive) {
				return false;
			}

			if (gameController.IsClickUp ()) {
				ICellView cellView = m_Game.GetOpponentForPlayer (m_Player.playerId).UIGridView.GetCellByPosition (gameController.GetCellScreenPosition());
				if (cellView != null && cellView.data != null) {
					Coord coord = cellView.data.id;
					ActionSingleShot action = new ActionSingleShot (m_Player.playerId, coord);
					// A rejected shot leaves complete false, so the state keeps waiting for input.
					if (m_Game.ExecuteAction (action, true) == EActionErrorCode.None) {
						_CheckCanFire ();
						complete = true;
					}
				}
			}

			return complete;
		}

		public override void Exit ()
		{
			m_IsPointerActive = false;
		}

		public override Sprite GetIcon ()
		{
			HasNotReachedShotLimitOrPreviousWasHitTransitionRule check = new HasNotReachedShotLimitOrPreviousWasHitTransitionRule ();
			if (check.Check (m_Game, m_Player)) {
				return m_Icon;
			}
			else {
				// We can't fire! Don't show the icon!
				return null;
			}
		}

		public override string GetInstructions ()
		{
			HasNotReachedShotLimitOrPreviousWasHitTransitionRule check = new HasNotReachedShotLimitOrPreviousWasHitTransitionRule ();
			if (check.Check (m_Game, m_Player)) {
				string prefix = "";
				// The colour is passed as the first format argument of the translated text, and
				// the opponent gets a different colour from the local player.
				string color = "#5cabff";
				if (m_Game.GetLocalPlayer () != m_Player) {
					color = "#FF8013";
				}

				return string.Format(Utils.GetTranslation (prefix + "Battle/SingleShot/Description"), color);
			}
			else {
				// We can't fire! Don't show the instructions!
				return "";
			}
		}
	}
}
