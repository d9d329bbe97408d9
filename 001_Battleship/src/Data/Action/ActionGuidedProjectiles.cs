/*
 * Fires guided projectiles at several cells on the opponent's grid, paying the ability's energy
 * cost once for the whole volley. BuildRules requires every target to be attackable, the number of
 * targets to satisfy the ability's accuracy, enough energy, the ability in the fleet and, outside
 * replays, an unused usage limit. Do spends the energy and attacks each cell through
 * ActionUtils.AttackCell. Undo reverses each attack and refunds the cost.
 */
using Battleship.GameLogic.Rules;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionGuidedProjectiles : GameAction
    {
        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionGuidedProjectiles>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionGuidedProjectiles);
        }

        /// <summary>
        /// args[0] must be the Ability and args[1] the Coord[] of targets.
        /// </summary>
        public static GameAction CreateInstance(string pid, params object[] args)
        {
            return new ActionGuidedProjectiles(pid, (Ability)args[0], (Coord[])args[1]);
        }

        public ActionGuidedProjectiles()
        {
            // Default Constructor for Deserialisation
        }

        public ActionGuidedProjectiles(string pid, Ability ability, Coord[] targets) :
            base(TYPE_ID, pid)
        {
            m_Ability = ability;
            m_TargetCoords = targets;
        }

        public override void BuildRules(Game game)
        {
            m_Rules = new List<GameRule>()
            {
                new GameRule(new GameHasNotEndedRule()),
                new GameRule(new MustBePlayersTurnRule()),
            };

            Grid grid = game.GetOpponentForPlayer(playerId).grid;

            // Each target gets its own attackability rule, so a single bad coord refuses the whole
            // volley.
            for (int i = 0; i < m_TargetCoords.Length; ++i)
            {
                m_Rules.Add(new GameRule(new OpponentsCellMustBeAttackableRule(), m_TargetCoords[i]));
            }
            // Unlike the decoy action, the count is checked against the raw accuracy, not capped
            // by how many cells remain.
            m_Rules.Add(new GameRule(new CoordLimitMatchedRule(), m_TargetCoords, m_Ability.accuracy));

            m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability) ));
            m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id));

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
                // The cost is paid once for the whole volley, before any cell is attacked.
                player.Energy -= player.GetCostForAbility(m_Ability);

                for (int i = 0; i < m_TargetCoords.Length; ++i)
                {
                    // Each attack is tagged with the GuidedProjectiles state and passes
                    // triggerChainedActions on, so each hit can start its own follow-up actions
                    // when that flag is set.
                    ActionUtils.AttackCell(game, this, this.playerId, m_TargetCoords[i], triggerChainedActions, GamePlayer.EState.GuidedProjectiles);                    
                }

                base.Do(game, triggerChainedActions);
            }
            else
            {
                FENLEREN.Debugging.M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", this.GetType().ToString(), canDoRes.ToString());
            }
        }

        public override void Undo(Game game)
        {
            // Attacks are undone on the opponent's grid cell by cell, in the same order as in Do.
            for (int i = 0; i < m_TargetCoords.Length; ++i)
            {
                var opponent = game.GetOpponentForPlayer(playerId);
                opponent.grid[m_TargetCoords[i]].UndoAttack();
            }

            GamePlayer player = game.GetPlayerById(playerId);
            // The refund recomputes the cost at undo time, matching the deduction only while that
            // cost is unchanged.
            player.Energy += player.GetCostForAbility(m_Ability);
          
            base.Undo(game);
        }

        public override string ToString()
        {
            return "fired guided projectiles";
        }

        [SerializeField]
        public Ability m_Ability;
        /// <summary>
        /// These coords are both the rule inputs and the cells that Do attacks and Undo restores.
        /// </summary>
        [SerializeField]
        public Coord[] m_TargetCoords;

        [NonSerialized]
        static public string TYPE_ID = "GP";
    }
}
