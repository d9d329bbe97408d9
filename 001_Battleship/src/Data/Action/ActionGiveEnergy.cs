/*
 * Adds a fixed amount of energy to one player and records why, as a game action that is allowed
 * whenever the game has not ended. Do adds m_Energy, and Undo subtracts the same stored amount, so
 * the pair cancel out exactly. The reason travels with the action and appears in ToString. The
 * type is registered with ActionFactory under TYPE_ID "GE".
 */
using Battleship.GameLogic.Rules;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionGiveEnergy : GameAction
    {
        /// <summary>
        /// JsonUtility writes enum fields as their numeric values, so reordering these members
        /// changes the meaning of reasons in JSON that was already saved.
        /// </summary>
        public enum EReason
        {
            TurnStarted,
            HitIncurred,
            Cheat,
            None
        }

        /// <summary>
        /// No rule bounds this value, so a negative amount lowers the player's Energy instead of
        /// raising it.
        /// </summary>
        [SerializeField]
        public int m_Energy;

        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionGiveEnergy>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionGiveEnergy);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            // args must hold an int and then an EReason; the unboxing casts throw on any other
            // types.
            return new ActionGiveEnergy(pid, (int)args[0], (EReason)args[1]);
        }

        [SerializeField]
        public EReason m_Reason = EReason.None;

        public ActionGiveEnergy()
        {
            // Default Constructor for Deserialisation
        }

        public ActionGiveEnergy(string pid, int energy, EReason reason) :
            base(TYPE_ID, pid)
        {
            m_Energy = energy;
            m_Reason = reason;
        }

        public override void BuildRules(Game game)
        {
            // There is no turn rule, so energy can be given to either player at any point before
            // the game ends.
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
                FENLEREN.Debugging.M.LogWarning("Action", "Giving energy");
                game.GetPlayerById(playerId).Energy += m_Energy;

                base.Do(game, triggerChainedActions);
            }
            else
            {
                FENLEREN.Debugging.M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", this.GetType().ToString(), canDoRes.ToString());
            }
        }

        public override void Undo(Game game)
        {
            // The stored m_Energy is used rather than a recomputed cost, so Undo reverses Do
            // exactly.
            game.GetPlayerById(playerId).Energy -= m_Energy;
            base.Undo(game);
        }

        public override string ToString()
        {
            // For example, m_Energy 2 with reason TurnStarted gives "been given 2 energy. Reason:
            // TurnStarted".
            return "been given " + m_Energy + " energy. Reason: " + m_Reason.ToString();
        }

        [NonSerialized]
        static public string TYPE_ID = "GE";
    }
}
