/*
 * Records that one of the opponent's ships has been destroyed, as a game action. It can run only
 * while the game has not ended and every compartment of that ship is hit. When it runs, it appends
 * destroy-ship feedback and counts the kill in the acting player's stats before handing over to
 * the base action. It is serialised and rebuilt through ActionFactory under TYPE_ID "DS".
 */
using Battleship.GameLogic.Rules;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionDestroyShip : GameAction
    {
        /// <summary>
        /// The ship is stored as its index in the opponent's fleet, not as a Ship object, so only
        /// an int travels in the JSON. BuildRules resolves the ship again from this index.
        /// </summary>
        [SerializeField]
        public int shipFleetIndex;

        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionDestroyShip>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionDestroyShip);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            return new ActionDestroyShip(pid, (Ship)args[0]);
        }

        public ActionDestroyShip()
        {
            // Default Constructor for Deserialisation
        }

        /// <summary>
        /// The Ship passed in must come from the opponent's fleet, because BuildRules looks the
        /// index up in opponent.fleet.
        /// </summary>
        public ActionDestroyShip(string pid, Ship s) :
            base(TYPE_ID, pid)
        {            
            shipFleetIndex = s.fleetIndex;
        }

        public override void BuildRules(Game game)
        {
            m_Rules = new List<GameRule>()
            {
                new GameRule(new GameHasNotEndedRule()),
            };

            var opponent = game.GetOpponentForPlayer(playerId);
            // The hit check runs against the opponent of the acting player. An index outside that
            // fleet fails at this lookup.
            m_Rules.Add(new GameRule(new AllShipCompartmentsAreHit(), opponent.fleet[shipFleetIndex]));
        }

        public override void Do(Game game, bool triggerChainedActions)
        {
            var canDoRes = CanDo(game);
            if (canDoRes == EActionErrorCode.None)
            {
                // The feedback entry is queued before the stat changes, and only when every rule
                // passes.
                FeedbackController.Instance.Append(new FeedbackDestroyShip(game, this));

                game.GetPlayerById(playerId).PlayerStats.ShipsDestroyed += 1;

                base.Do(game, triggerChainedActions);
            }
            else
            {
                // When a rule fails, nothing changes; the error code is only logged.
                FENLEREN.Debugging.M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", this.GetType().ToString(), canDoRes.ToString());
            }
        }

        public override void Undo(Game game)
        {
            base.Undo(game);
        }

        [NonSerialized]
        static public string TYPE_ID = "DS";
    }
}
