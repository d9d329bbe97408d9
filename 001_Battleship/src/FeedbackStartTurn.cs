/*
 * Assembles the start-of-turn sequence for the given player. It runs an optional fade-out of the
 * gameplay menu, then switches the grid and both banners. It shows or hides the human interface,
 * shows the turn banner and fades the menu back in. On the human's Commanders turn, an energy
 * reward step is handed to the turn banner and also added next to the grid sequence. Solo
 * Commanders turns after turn zero then add FTUE lessons after the main feedback.
 */
namespace Battleship
{
	using System;
	using Battleship.Audio;
	using Battleship.Data;
	using Battleship.Data.Action;
	using Battleship.UI.MenuSystem;
	using UnityEngine;
	using Battleship.UI;
	using Battleship.View;
	using Battleship.FTUE;

	/// <summary>
	/// Start of turn feedback
	/// </summary>
	public class FeedbackStartTurn : FeedbackQueue
	{
		private Game m_Game;
		private Menu m_GameplayMenuInstance;

		public FeedbackStartTurn (Game game, GamePlayer player, bool menuFadeOut)
		{
			m_Game = game;

			// get modals
			m_GameplayMenuInstance = MenuManager.Instance.GetMenu<GameplayMenu>();

			string playerId = player.playerId;
			string opponentId = this.m_Game.GetOpponentForPlayer(playerId).playerId;

			FeedbackList mainFeedback = new FeedbackList();

			FeedbackQueue gridsFeedback = new FeedbackQueue();

			// fade out the menu at the start of the turn
			if (menuFadeOut) {
				gridsFeedback.Add (new FeedbackMenuFade (m_GameplayMenuInstance, 1.0f, 0.0f, 0.25f));
			}

			// switch grid and player banners
			gridsFeedback.Add(new FeedbackSwitchGrid(m_Game, opponentId,false,true,false));
			// The banner state is true for the acting player and false for its opponent.
			gridsFeedback.Add (new FeedbackSwitchPlayerBanner(m_Game, playerId, true));
			gridsFeedback.Add (new FeedbackSwitchPlayerBanner(m_Game, opponentId, false));

			// show player interface if it's his turn. If not, hide it.
			gridsFeedback.Add (new FeedbackShowPlayerInterface(game, game.GetHumanPlayerId() == player.playerId));

			FeedbackRewardEnergyTurn energyFeedback = null;
			// This is a reference comparison with the human player; the reward uses the player's
			// energy at construction time.
			if (game.GameModifiers.GameMode == EGameMode.Commanders && game.GetHumanPlayer() == player) {
				energyFeedback = new FeedbackRewardEnergyTurn(player.Energy);
			}

			// Local multiplayer prefixes the banner with the current player's display name; other
			// variations pass an empty prefix.
			string matchCounterPrefix = m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer ? m_Game.GetCurrentPlayer().playerdisplayName : "";

			// show turn banner
			FeedbackTurnBanner bannerFeedback = new FeedbackTurnBanner(
				m_Game.currentPlayerTurn == m_Game.GetLocalPlayer().playerId,
				matchCounterPrefix,
				energyFeedback,
				game.GameModifiers.GameMode,
				game.ClientType
			);

			gridsFeedback.Add (bannerFeedback);


			// fade in at the end
			gridsFeedback.Add (new FeedbackMenuFade (m_GameplayMenuInstance, 0.0f, 1.0f, 0.25f));


			mainFeedback.Add (gridsFeedback);

			// rewards
			if (energyFeedback != null)
			{
				mainFeedback.Add(energyFeedback);
			}

			Add (mainFeedback);

			// Play FTUE at the start of the turn. 
			if (game.currentPlayerTurn == game.GetHumanPlayerId () &&
				game.GameModifiers.Variation == EVariation.Solo &&
				m_Game.currentTurn > 0 &&
				m_Game.GameModifiers.GameMode == EGameMode.Commanders) 
			{
				// FTUE
				Add(new FeedbackFTUELesson(EFTUEIds.Abilities));
				Add(new FeedbackFTUELesson(EFTUEIds.Energy));
				// The UniqueAbility lesson is added only when the player's energy covers the cost
				// of the first ability of fleet entry 4.
				Ability ability = player.fleet[4].abilities[0]; 
				if (player.Energy >= player.GetCostForAbility (ability))
					Add (new FeedbackFTUELesson (EFTUEIds.UniqueAbility));
			}
		}
	}
}
