/*
 * Activates the jammer ability, as a game action that only spends energy. BuildRules requires an
 * active game, the player's turn, enough energy for the ability and the ability in the fleet, plus
 * the usage limit outside replays. Do deducts the cost and defers to the base action, and Undo
 * refunds the cost before the base undo. It carries no targets, so its serialised payload is just
 * the ability. The type is registered with ActionFactory under TYPE_ID "JM".
 */
using Battleship.GameLogic.Rules;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionJammer : GameAction
    {
        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionJammer>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionJammer);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            // args[0] must be the Ability; any further args are ignored.
            return new ActionJammer(pid, (Ability)args[0]);
        }

        public ActionJammer()
        {
            // Default Constructor for Deserialisation
        }

        public ActionJammer(string pid, Ability ability) :
            base(TYPE_ID, pid)
        {
            m_Ability = ability;
        }

        public override void BuildRules(Game game)
        {
            // The energy rule is given the cost computed when the rules are built, the same figure
            // Do later subtracts.
            m_Rules = new List<GameRule>()
            {
                new GameRule(new GameHasNotEndedRule()),
                new GameRule(new MustBePlayersTurnRule()),
                new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability) ),
                new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id)
            };

            // In replays the usage limit is skipped, so repeated recorded uses are not refused.
            if (!game.GameModifiers.IsReplay)
            {
                m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
            }
        }

        public override void Do(Game game, bool triggerChainedActions)
        {
            var canDoRes = CanDo(game);
            if (canDoRes == EActionErrorCode.None)
            {
                GamePlayer player = game.GetPlayerById(playerId);
                // Energy is the only game state this action changes before base.Do runs.
                player.Energy -= player.GetCostForAbility(m_Ability);

                base.Do(game, triggerChainedActions);
            }
            else
            {
                // On failure no energy is spent; only the error code is logged.
                FENLEREN.Debugging.M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", this.GetType().ToString(), canDoRes.ToString());
            }
        }

        public override void Undo(Game game)
        {
            GamePlayer player = game.GetPlayerById(playerId);
            // The refund recomputes the ability cost, matching the deduction only if the cost has
            // not changed since Do.
            player.Energy += player.GetCostForAbility(m_Ability);

            base.Undo(game);
        }

        public override string ToString()
        {
            return "used the jammer";
        }

        [SerializeField]
        public Ability m_Ability;

        [NonSerialized]
        static public string TYPE_ID = "JM";
    }
}
