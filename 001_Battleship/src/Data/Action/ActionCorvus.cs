/*
 * Implements the corvus action, which attacks a list of opponent cells supplied by the caller.
 * BuildRules checks that each target is attackable and passes the coord list, with a capped count,
 * to CoordLimitMatchedRule, alongside the turn, energy and ability checks. Do changes nothing
 * unless CanDo returns None. On success it charges the cost and attacks each target through
 * ActionUtils.AttackCell; it records no prior cell states and queues no feedback. Undo reverses
 * every target and refunds the cost.
 */
using System;
using System.Collections.Generic;
using Battleship.GameLogic.Rules;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionCorvus : GameAction
    {
        /// <summary>
        /// Short tag for this action type; it is static, so JsonUtility does not write it per
        /// instance.
        /// </summary>
        [NonSerialized] public static string TYPE_ID = "CV";

        [SerializeField] public Ability m_Ability;
        /// <summary>
        /// Stored as given by the caller and reused by Undo, so it has to hold the same cells
        /// between Do and Undo.
        /// </summary>
        [SerializeField] public Coord[] m_TargetCoords;

        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionCorvus>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionCorvus);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            // Arguments are read by position as ability then coord array; a wrong type or a
            // missing entry throws.
            return new ActionCorvus(pid, (Ability) args[0], (Coord[]) args[1]);
        }

        public ActionCorvus()
        {
        }

        public ActionCorvus(string pid, Ability ability, Coord[] coords) : base(TYPE_ID, pid)
        {
            m_Ability = ability;
            m_TargetCoords = coords;
        }

        public override void BuildRules(Game game)
        {
            m_Rules = new List<GameRule>();
            m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
            m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));

            // first work out how many cells we will actually hit , because we can not hit more cells on
            // the opponent's ship than are available.
            int accuracy = m_Ability.accuracy;
            // Example: accuracy 3 with GetNumHitCompartments returning 2 lowers the count to 2
            // before it goes to CoordLimitMatchedRule.
            int availableTargets = game.GetOpponentForPlayer(playerId).GetNumHitCompartments();
            if (accuracy > availableTargets)
            {
                accuracy = availableTargets;
            }

            for (int i = 0; i < m_TargetCoords.Length; ++i)
            {
                m_Rules.Add(new GameRule(new OpponentsCellMustBeAttackableRule(), m_TargetCoords[i]));
            }

            // Gets the full target array and the capped count.
            m_Rules.Add(new GameRule(new CoordLimitMatchedRule(), m_TargetCoords, accuracy));
            m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
            m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id));

            // Replays skip the usage-limit check so recorded actions are not rejected by it.
            if (!game.GameModifiers.IsReplay)
            {
                m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
            }
        }

        public override void Do(Game game, bool triggerChainedActions)
        {
            EActionErrorCode result = CanDo(game);
            if (result == EActionErrorCode.None)
            {
                GamePlayer player = game.GetPlayerById(playerId);
                // Cost is taken before any attack; when CanDo fails the player is not charged.
                player.Energy -= player.GetCostForAbility(m_Ability);

                for (int i = 0; i < m_TargetCoords.Length; ++i)
                {
                    ActionUtils.AttackCell(game, this, playerId, m_TargetCoords[i], triggerChainedActions, GamePlayer.EState.Corvus);
                }

                base.Do(game, triggerChainedActions); // must go last
            }
            else
            {
                FENLEREN.Debugging.M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", GetType().ToString(),
                    result.ToString());
            }
        }

        public override void Undo(Game game)
        {
            Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;

            // Reverses every supplied target, then refunds the ability cost as it is computed now.
            for (int i = 0; i < m_TargetCoords.Length; ++i)
            {
                opponentGrid[m_TargetCoords[i]].UndoAttack();
            }

            GamePlayer player = game.GetPlayerById(playerId);
            player.Energy += player.GetCostForAbility(m_Ability);

            base.Undo(game);
        }

        /// <summary>
        /// Fixed text that does not depend on the player or the targets.
        /// </summary>
        public override string ToString()
        {
            return "used a corvus attack";
        }
    }
}
