/*
 * Ends the game and names a winner, as an action that is allowed once per turn while the game is
 * still running. Do sets the game's ended flag and winner, queues end-game feedback, and then
 * defers to the base action. Undo clears both fields so the game can continue. The type is
 * registered with ActionFactory under TYPE_ID "EG".
 */
using Battleship.GameLogic.Rules;
using FENLEREN.Debugging;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionEndGame : GameAction
    {
        /// <summary>
        /// The winner's player id is kept as a plain string so it round-trips through JsonUtility.
        /// It is copied into game.winnerId only when Do succeeds.
        /// </summary>
        [SerializeField]
        public string m_WinnerPlayerId;

        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionEndGame>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionEndGame);
        }

        /// <summary>
        /// args[0] must be the winner's id string. The pid of the acting player may differ from the
        /// winner.
        /// </summary>
        public static GameAction CreateInstance(string pid, params object[] args)
        {
            return new ActionEndGame(pid, (string)args[0]);
        }

        public ActionEndGame()
        {
            // Default Constructor for Deserialisation
        }

        public ActionEndGame(string pid, string winnerPlayerId) :
            base(TYPE_ID, pid)
        {
            m_WinnerPlayerId = winnerPlayerId;
        }

        public override void BuildRules(Game game)
        {
            // There is no turn-ownership rule, so either player's action can end the game.
            // LimitedTimesPerTurnRule with 1 allows one end per turn.
            m_Rules = new List<GameRule>()
            {
                new GameRule(new GameHasNotEndedRule()),
                new GameRule(new LimitedTimesPerTurnRule(), 1) 
            };
        }

        public override void Do(Game game, bool triggerChainedActions)
        {
            var canDoRes = CanDo(game);
            // The CanDo result is logged before the branch, so failed attempts show up in both
            // this log and the error below.
            M.Log("ActionEndGame", "Do ActionEndGame " + canDoRes);
            if (canDoRes == EActionErrorCode.None)
            {
                // Setting m_Ended makes GameHasNotEndedRule fail for every later action, including
                // a second end-game.
                game.m_Ended = true;
                game.winnerId = m_WinnerPlayerId;
                FeedbackController.Instance.Append(new FeedbackEndGame(game, this));

                base.Do(game, triggerChainedActions);
            }
            else
            {
                M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", this.GetType().ToString(), canDoRes.ToString());
            }
        }

        public override void Undo(Game game)
        {
            // The ended flag is reset before base.Undo, the reverse of Do, where the flag was set
            // before base.Do.
            game.m_Ended = false;
            game.winnerId = "";
            base.Undo(game);
        }

        [NonSerialized]
        static public string TYPE_ID = "EG";
    }
}
