/*
 * Passes the turn and grants energy to whoever is current once the turn has passed. Do notifies
 * the current player's logic, runs the base action, calls game.EndTurn(false), adds
 * TurnEnergyReward to the now-current player and, outside replays, starts that player's turn. Undo
 * takes the reward back and calls game.EndTurn(true). The steps in Do and Undo run in opposite
 * order, so that each touches the same player.
 */
using Battleship.GameLogic.Rules;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionEndTurn : GameAction
    {
        /// <summary>
        /// This is a mutable static, so changing it affects every later EndTurn and undo. Undo
        /// subtracts the value current at undo time.
        /// </summary>
        public static int TurnEnergyReward = 2;

        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionEndTurn>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionEndTurn);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            return new ActionEndTurn(pid);
        }

        public ActionEndTurn()
        {
            // Default Constructor for Deserialisation
        }

        public ActionEndTurn(string pid) :
            base(TYPE_ID, pid)
        {
        }

        public override void BuildRules(Game game)
        {
            m_Rules = new List<GameRule>()
            {
                new GameRule(new GameHasNotEndedRule()),
                new GameRule(new MustBePlayersTurnRule()),
            };

            if (!game.GameModifiers.IsReplay)
            {
                // Outside replays, a player may end the turn only once per turn; replays skip this
                // limit.
                m_Rules.Add(new GameRule(new LimitedTimesPerTurnRule(), 1));
            }
        }

        public override void Do(Game game, bool triggerChainedActions)
        {
            var canDoRes = CanDo(game);
            if (canDoRes == EActionErrorCode.None)
            {
                // OnEndTurn goes to the player whose turn is ending, because it runs before
                // game.EndTurn switches the current player.
                game.GetCurrentPlayer().Logic.OnEndTurn();

                base.Do(game, triggerChainedActions);
                game.EndTurn(false);
                // For example, if the player who becomes current has 5 energy, they now have 7
                // with the default reward of 2.
                game.GetCurrentPlayer().Energy += TurnEnergyReward;

                if (!game.GameModifiers.IsReplay)
                {
                    // In replays no turn is started, so no player logic is kicked off while
                    // recorded actions are played back.
                    game.GetCurrentPlayer().Logic.StartTurn();                     
                }
            }
            else
            {
                FENLEREN.Debugging.M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", this.GetType().ToString(), canDoRes.ToString());
            }
        }

        public override void Undo(Game game)
        {
            // The reward is removed before EndTurn(true), while the player who received it is
            // still current.
            game.GetCurrentPlayer().Energy -= TurnEnergyReward;
            game.EndTurn(true);
            base.Undo(game);
        }

        [NonSerialized]
        static public string TYPE_ID = "ET";
    }
}
