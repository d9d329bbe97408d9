/*
 * Plays the end of a match, choosing steps by client type. A local multiplayer host fades the
 * gameplay menu and shows its own banner, and a local multiplayer client just waits. Otherwise a
 * loss waits, hides the gameplay UI, switches to the opponent's grid, reveals its ships and waits,
 * while a win only waits; both then fade the menu and show a win or loss banner. OnStart fades the
 * music and pushes the action message; OnEnd ends the game and destroys whichever banner was made.
 */
using System;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Feedback;
using Battleship.UI;
using Battleship.UI.MenuSystem;
using Battleship.View;
using UnityEngine;

using ActionEndGame = Battleship.Data.Action.ActionEndGame;

namespace Battleship
{
    public class FeedbackEndGame : FeedbackQueue
    {
        private Game m_Game;
        private Data.Action.ActionEndGame m_Action;
        /// <summary>
        /// Only one of these two banners is created, by client type, and a local multiplayer client
        /// gets neither.
        /// </summary>
        private FeedbackEndGameBanner m_FeedbackEndGameBanner;
        private FeedbackEndGameBannerLMHost m_FeedbackEndGameBannerLMHost;


        public FeedbackEndGame(Game game, Data.Action.ActionEndGame action)
        {
            m_Game = game;
            m_Action = action;
            var gameplayMenu = MenuManager.Instance.GetMenu<GameplayMenu>();

            if (game.ClientType == EClientType.LocalMultiplayerHost)
            {
                Add(new FeedbackMenuFade(gameplayMenu, 1f, 0f, 0.25f));
                m_FeedbackEndGameBannerLMHost = new FeedbackEndGameBannerLMHost(game);
                Add(m_FeedbackEndGameBannerLMHost);
                Add(new FeedbackWait(1f));
            }
            else if (game.ClientType == EClientType.LocalMultiplayerClient)
            {
                Add(new FeedbackWait(1f));
            }
            else
            {
                // The human player is used when present, else the local player; the win check
                // compares that player's id with the game's winner id.
                GamePlayer player = game.GetHumanPlayer() ?? game.GetLocalPlayer();
                bool playerWin = game.winnerId == player.playerId;
                if (!playerWin)
                {
                    // Defeat - show the opponent's grid with its ships revealed
                    Add(new FeedbackWait(2f));
                    // After the loss wait the menu fades out, the gameplay UI is stripped down to
                    // the grid, and the menu fades back in on the opponent's grid.
                    Add(new FeedbackMenuFade(gameplayMenu, 1f, 0f, 0.25f));
                    Add(new FeedbackEndGameRemoveUI(game));


                    var opponent = game.GetOpponentForPlayer(player.playerId);
                    var opponentGridId = opponent.playerId;
                    Add(new FeedbackSwitchGrid(game, opponentGridId, true, true, false));
                    Add(new FeedbackMenuFade(gameplayMenu, 0f, 1f, 0.25f));
                    Add(new FeedbackRevealShips(game, opponentGridId));
                    // Leaves 4 s to look at the revealed ships before the results banner.
                    Add(new FeedbackWait(4f));
                }
                else
                {
                    Add(new FeedbackWait(1f));
                }

                // Show Results banner
                Add(new FeedbackMenuFade(gameplayMenu, 1f, 0f, 0.25f));
                m_FeedbackEndGameBanner = new FeedbackEndGameBanner(playerWin);
                Add(m_FeedbackEndGameBanner);
            }

        }


        public override void OnStart()
        {
            float musicVol = AppController.Instance.User.gameSettings.musicVolume;
            AudioSystem.Instance.FadeMusicToValue(0, musicVol, null);
            m_Game.PushFeedbackMessageToHuman(m_Action, false);
            base.OnStart();
        }

        /// <summary>
        /// The game is ended before the banner object is destroyed, and the field is cleared so a
        /// second call skips it.
        /// </summary>
        public override void OnEnd()
        {
            GameController.Instance.EndGame();
            if (m_FeedbackEndGameBanner != null)
            {
                UnityEngine.Object.Destroy(m_FeedbackEndGameBanner.EndGameBanner.gameObject);
                m_FeedbackEndGameBanner = null;
            }
            else if (m_FeedbackEndGameBannerLMHost != null)
            {
                UnityEngine.Object.Destroy(m_FeedbackEndGameBannerLMHost.EndGameBanner.gameObject);
                m_FeedbackEndGameBannerLMHost = null;
            }
        }

        private class FeedbackEndGameRemoveUI : IFeedback
        {
            private Game m_Game;
            private bool m_Finished;

            public FeedbackEndGameRemoveUI(Game game)
            {
                m_Game = game;
            }
            public bool IsFinished()
            {
                return m_Finished;
            }

            public void OnEnd()
            {

            }
            public void OnStart()
            {
                UIPlayerInterface ui = null;
                // Ability buttons are turned off and the action panel made invisible only when a
                // human player with a UI interface exists; the menu is reduced to the grid either
                // way, and the step finishes at once.
                if (m_Game.GetHumanPlayer() != null)
                {
                    ui = m_Game.GetHumanPlayer().Logic.GetUIPlayerInterface();
                }
                if (ui != null)
                {
                    ui.SetAbilityButtonsState(false);
                    ui.actionPanelCanvasGroup.alpha = 0f;
                }
                MenuManager.Instance.GetMenu<GameplayMenu>().HideAllButGrid();

                m_Finished = true;
            }

            public void OnUpdate()
            {
            }
        }
    }
}
