/*
 * Represents a player forfeiting, as a game action whose only precondition is that the game has
 * not ended. Do changes no game state itself; after CanDo passes it hands straight to the base
 * action. Undo only calls the base undo. The type is registered with ActionFactory under TYPE_ID
 * "FG".
 */
using Battleship.GameLogic.Rules;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionForfeitGame : GameAction
    {
        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionForfeitGame>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionForfeitGame);
        }

        /// <summary>
        /// Any args are ignored; only the player id is kept.
        /// </summary>
        public static GameAction CreateInstance(string pid, params object[] args)
        {
            return new ActionForfeitGame(pid);
        }

        public ActionForfeitGame()
        {
            // Default Constructor for Deserialisation
        }

        public ActionForfeitGame(string pid) :
            base(TYPE_ID, pid)
        {
        }

        public override void BuildRules(Game game)
        {
            // There is no turn rule, so a forfeit is accepted on either player's turn while the
            // game is running.
            m_Rules = new List<GameRule>()
            {
                new GameRule(new GameHasNotEndedRule()),
            };
        }

        public override void Do(Game game, bool triggerChainedActions)
        {
            var canDoRes = CanDo(game);
            if (canDoRes == EActionErrorCode.None)
            {
                // All work here is done by base.Do; the forfeiting player is identified only by
                // the playerId the base stores.
                base.Do(game, triggerChainedActions);
            }
            else
            {
                // When the game has already ended, the forfeit is refused and only logged.
                FENLEREN.Debugging.M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", this.GetType().ToString(), canDoRes.ToString());
            }
        }

        public override void Undo(Game game)
        {
            base.Undo(game);
        }

        [NonSerialized]
        static public string TYPE_ID = "FG";
    }
}
