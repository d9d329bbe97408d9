/*
 * Drives a match one frame at a time. Update does nothing until the feedback controller reports it
 * is finished. It then refreshes the views and takes one of two paths. During a replay it
 * re-executes one recorded action. Otherwise it asks the current player's logic to update, and
 * when that logic reports true it executes an end-turn action. Rewind must run before a replay,
 * because it undoes the recorded history so the replay can re-execute it from the start.
 * Separately, non-solo games poll the GameSparks challenge at most about once per second, and the
 * callback can swap an offline remote opponent for AI logic.
 */
using System;
using UnityEngine;
using Battleship.UI.MenuSystem;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.GameSparks;
using FENLEREN.Debugging;
using Random = System.Random;

namespace Battleship.GameLogic
{
    public class GameLogic
    {
        private Data.Game m_Game;
        private bool m_Replay;
        /// <summary>
        /// Earliest UtcNow tick value at which the next GameSparks challenge update may be sent; 0
        /// lets the first Update send immediately.
        /// </summary>
        private long m_LastGSUpdate;

        /// <summary>
        /// Index of the next action to replay inside the current turn; it returns to 0 after an
        /// "ET" action.
        /// </summary>
        private int m_CurrentReplayAction; // used for replays

        public GameLogic(Data.Game game)
        {
            m_LastGSUpdate = 0;
            m_Game = game;
        }

        public void Rewind(bool replay)
        {
            // Replay is only enabled when there is at least one recorded turn, so Update never
            // enters the replay path with an empty history.
            m_Replay = replay && m_Game.history.GetNumTurns() > 0;

            if (m_Replay)
            {
                // Turns are walked from the last one back to index 0, and each turn's actions are
                // walked from last to first, so every action is undone in the exact reverse of the
                // order it was recorded; null turns, null action lists and null actions are
                // skipped.
                for (int i = m_Game.history.GetNumTurns(); i >= 0; i--)
                {
                    GameTurn turn = m_Game.history.GetGameTurn(i);

                    if (turn != null && turn.actions != null)
                    {
                        for (int j = turn.actions.Count - 1; j >= 0; j--)
                        {
                            if (turn.actions[j] != null)
                            {
                                turn.actions[j].Undo(m_Game);
                            }
                        }
                    }
                }
            }
        }

        private void _UpdateReplay()
        {
            if (FeedbackController.Instance.IsFinished())
            {
                GameTurn gt = m_Game.history.GetGameTurn(m_Game.currentTurn);

                if (gt != null)
                {
                    // Runs one recorded action per call, and only once feedback has finished, so
                    // each replayed action's feedback completes before the next one starts.
                    m_Game.ExecuteAction(gt.actions[m_CurrentReplayAction], false, true);

                    if (gt.actions[m_CurrentReplayAction].type == "ET")
                    {
                        m_CurrentReplayAction = 0; // LAST ACTION for a given turn
                    } 
                    else
                    {
                        m_CurrentReplayAction++;
                    }
                }

                // Replay ends only on a turn whose last recorded action is not "ET", or when there
                // is no turn. For example, with actions A, B and no trailing ET, running A moves
                // the index to 1, which equals Count - 1, so replay stops and IsReplay is cleared.
                if (gt == null || gt.actions.Count == 0 || gt.actions[gt.actions.Count - 1].type != "ET")
                {
                    if (gt == null || m_CurrentReplayAction == gt.actions.Count - 1)
                    {
                        m_Replay = false;
                        // The modifiers are copied out, changed and assigned back through the
                        // property as a whole.
                        GameModifiers gm = m_Game.GameModifiers;
                        gm.IsReplay = false;
                        m_Game.GameModifiers = gm;
                    }
                }
            }
        }

        public bool Update()
        {
            // Stays true only if feedback has finished, a current player exists and that player's
            // logic Update returns true.
            bool updateAI = true;

            if (FeedbackController.Instance.IsFinished())
            {
                m_Game.UpdateViews(true);

                if (m_Replay)
                {
                    _UpdateReplay();
                    // While replaying, player logic, end-turn handling, GameSparks polling and
                    // play-time tracking are all skipped for this frame.
                    return false;
                }
                
                if (m_Game.GetCurrentPlayer() == null || !m_Game.GetCurrentPlayer().Logic.Update())
                {
                    updateAI = false;
                }
            }
            else
            {
                updateAI = false;
            }

            if (updateAI && !m_Game.m_Ended)
            {
                // An end turn is issued for every player except a remote one in a non-Classic
                // mode.
                if (m_Game.GetCurrentPlayer().Logic.GetType() != typeof(Player.RemotePlayerLogic) || m_Game.GameModifiers.GameMode == EGameMode.Classic)
                {
                    // The end turn is broadcast when the local player is the one ending the turn,
                    // or when the local player's id is "player1".
                    bool broadcast = m_Game.GetLocalPlayer().playerId == m_Game.GetCurrentPlayer().playerId || m_Game.GetLocalPlayer().playerId == "player1";
                    ActionEndTurn e = new ActionEndTurn(m_Game.GetCurrentPlayer().playerId);
                    m_Game.ExecuteAction(e, broadcast, false);
                }
            }

            // Handle gamesparks
            if (m_Game.GameModifiers.Variation != EVariation.Solo && _ShouldUpdateGS())
            {
                // Stores now plus 1000 ms in ticks, so _ShouldUpdateGS stays false for the next
                // second.
                m_LastGSUpdate = System.DateTime.UtcNow.AddMilliseconds(1000).Ticks;
                GameSparksService.Instance.gsChallengesHandler.UpdateChallenge(_UpdateChallengeCallback);
            }

            if (m_Game.GetHumanPlayer() != null)
            {
                // Runs every frame once the replay path is not taken, including frames spent
                // waiting for feedback, so play time counts every non-replay frame.
                m_Game.GetHumanPlayer().missionStats.AddTimePlayedSeconds(Time.deltaTime);
            }

            return false;
        }

        private void _UpdateChallengeCallback(int arg1, object[] arg2)
        {
            // The first callback argument is cast to the event response; the challenge handler is
            // expected to pass it in that slot.
            global::GameSparks.Api.Responses.LogEventResponse response = (global::GameSparks.Api.Responses.LogEventResponse)arg2[0];
            GamePlayer remotePlayer = m_Game.GetOpponentForPlayer(m_Game.GetLocalPlayer().playerId);

            if (response.ScriptData != null)
            {
                global::GameSparks.Core.GSData presence = response.ScriptData.GetGSData("status");
                // Presence is only processed on the non-host side; the "status" data holds one
                // entry per player id, each with its own "status" string.
                if(presence != null && !GameSparksService.Instance.gsChallengesHandler.isHost)
                {
                    if (presence.GetGSData(m_Game.GetLocalPlayer().playerId).GetString("status") == "online" && m_Game != null && m_Game.GameModifiers.Variation != EVariation.Solo)
                    {
                        // Hide popup if the person is reconnected
                        GameplayMenu.HideDCPopup();
                    }
					global::GameSparks.Core.GSData data = presence.GetGSData(remotePlayer.playerId);

					if (data != null && data.GetString("status") == "offline" && remotePlayer.logicType == GamePlayer.ELogicType.Remote)
					{
						// Opponent is timeout / has quit
						M.Log("GameLogic", "opponent is offline. Replacing by an AI.");
						// Replaces the remote opponent's logic with AI logic and initializes it
						// with the game, so play continues against the computer.
						remotePlayer.SetAIPlayerLogic();
						remotePlayer.Logic.Init(m_Game, remotePlayer);
                    }
                }
            }
        }

        private bool _ShouldUpdateGS()
        {
            return System.DateTime.UtcNow.Ticks > m_LastGSUpdate;
        }
    }
}
