/*
 * Plays a triggered mine. The view switches to the action player's grid with mine-triggered
 * refresh, and each mine location shows its attack visual. Any damage removes hit points from the
 * opponent of the attacked side, and the view then switches back. While this runs, the human's
 * ability buttons, end-turn button and action panel are disabled if it is their turn, and OnEnd
 * enables them again.
 */
namespace Battleship
{
	using Battleship.Audio;
	using Battleship.Data;
	using Battleship.Data.Action;
	using Battleship.FTUE;
	using Battleship.GameLogic.Player;
	using Battleship.UI;
	using Battleship.View;
	using FENLEREN;
	using FENLEREN.Debugging;
	using UnityEngine;

	public class FeedbackTriggerMine : FeedbackList
	{
		private Game m_Game;
		private ActionTriggerMine m_Action;

		public FeedbackTriggerMine (Game game, ActionTriggerMine action, int playerEnergyBeforeAction)
		{
			//	playerId: is the player that has just attacked
			//	opponentId: is the player that is being attacked

			m_Game = game;
			m_Action = action;

			string playerId = action.playerId;
			string opponentId = game.GetOpponentForPlayer (playerId).playerId;
			string currentPlayerId = game.GetCurrentPlayer ().playerId;

			M.Log ("FeedbackTriggerMine", playerId + " " + opponentId + " " + currentPlayerId);

			// This is the grid of the action's player, where the mine locations are checked.
			Grid opponentGrid = game.GetPlayerById (action.playerId).grid;


			FeedbackQueue torpedo = new FeedbackQueue ();
			torpedo.Add (new FeedbackSwitchGrid (game, playerId, false, true,true));

			if (m_Game.ClientType != EClientType.LocalMultiplayerClient) {
				torpedo.Add (new FeedbackSoundEffect (EAudioFile.SoundOpponentsGridSwitching));
			}

			torpedo.Add (new FeedbackWait (1f));


			int totalDmg = 0;
			// The running energy starts from the action player's energy before the action and
			// rises by one for each HIT location. Each cell's visual receives that running value.
			int opponentEnergyUpdated = playerEnergyBeforeAction;

			for (int i = 0; i < action.m_Locations.Length; ++i) {
				if (opponentGrid [m_Action.m_Locations [i]].state == Cell.State.HIT) {
					opponentEnergyUpdated++;
					totalDmg++;
				}

				// Reaction and shot banner are queued just before the last location's visual and
				// carry the attacked side's id.
				if (i == action.m_Locations.Length - 1) {
					torpedo.Add (new FeedbackReaction (m_Game, (totalDmg > 0), 0.25f, 1f));
					torpedo.Add (new FeedbackShotBanner (m_Game, (totalDmg > 0), 0.25f, opponentId));
	
				}

				torpedo.Add (new FeedbackCellAttacked (game, opponentId, m_Action.m_Locations [i], m_Action.m_PreviousCellStates [i], opponentEnergyUpdated, null));
			}

			if (totalDmg > 0) {
				torpedo.Add (new FeedbackLoseHitPoints (m_Game, game.GetOpponentForPlayer (opponentId), totalDmg));
			}

			torpedo.Add (new FeedbackWait (1f));
			torpedo.Add (new FeedbackSwitchGrid (game, opponentId, false, true));

			Add (torpedo);
		}

		public override void OnEnd ()
		{
			M.Log ("FeedbackTriggerMine", "OnEnd");

			GamePlayer localPlayer = m_Game.GetHumanPlayer ();

			// Controls are restored only when the human is the current player and has logic.
			// OnStart uses the same test, so disabling and enabling stay paired unless the current
			// player changes in between.
			if (localPlayer == m_Game.GetCurrentPlayer () && localPlayer.Logic != null) {
				UIPlayerInterface pInterface = localPlayer.Logic.GetUIPlayerInterface ();
				pInterface.SetAbilityButtonsState (true);
				pInterface.ForceEndTurnButtonState (true);
				pInterface.SetActionPanelState (true);
			}

			base.OnEnd ();
		}

		public override void OnStart ()
		{
			GamePlayer localPlayer = m_Game.GetHumanPlayer ();

			if (localPlayer == m_Game.GetCurrentPlayer () && localPlayer.Logic != null) {
				UIPlayerInterface pInterface = localPlayer.Logic.GetUIPlayerInterface ();
				pInterface.SetAbilityButtonsState (false);
				pInterface.ForceEndTurnButtonState (false);
				pInterface.SetActionPanelState (false);
			}

			base.OnStart ();
		}
	}
}
