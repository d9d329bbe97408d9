/*
 * Places decoy markers on the acting player's own grid, as a game action that costs energy.
 * BuildRules lists the preconditions as GameRule objects. Do checks them through CanDo and only
 * then spends energy and marks the cells. Undo puts the cells and the energy back. The static
 * DeserialiseJson, SerialiseJson and CreateInstance methods, together with TYPE_ID, are what
 * ActionFactory looks up by reflection when this type is registered.
 */
using Battleship.GameLogic.Rules;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionDecoy : GameAction
    {
        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionDecoy>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionDecoy);
        }

        /// <summary>
        /// args must hold an Ability at index 0 and a Coord[] at index 1, or the casts throw.
        /// </summary>
        public static GameAction CreateInstance(string pid, params object[] args)
        {
            return new ActionDecoy(pid, (Ability)args[0], (Coord[])args[1]);
        }

        public ActionDecoy()
        {
            // Default Constructor for Deserialisation
        }

        public ActionDecoy(string pid, Ability ability, Coord[] coords) :
            base(TYPE_ID, pid)
        {
            m_Ability = ability;
            m_TargetCoords = coords;
        }

        /// <summary>
        /// The coord limit is the smaller of the ability's accuracy and the player's number of
        /// UNATTACKED cells. For example, accuracy 3 with only 2 unattacked cells gives a limit of
        /// 2, so the limit never asks for more cells than remain.
        /// </summary>
        public override void BuildRules(Game game)
        {
            m_Rules = new List<GameRule>()
            {
                new GameRule(new GameHasNotEndedRule()),
                new GameRule(new MustBePlayersTurnRule()),
                new GameRule(new CoordLimitMatchedRule(), m_TargetCoords, Mathf.Min(m_Ability.accuracy, game.GetPlayerById(playerId).grid.GetNumCellsWithState(Cell.State.UNATTACKED) )),
            };
            // Each target gets two rules, so a decoy may only go on an own cell that has not been
            // attacked and holds nothing.
            for (int i = 0; i < m_TargetCoords.Length; ++i)
            {
                m_Rules.Add(new GameRule(new OwnCellMustBeUnattackedRule(), m_TargetCoords[i]));
                m_Rules.Add(new GameRule(new OwnCellMustBeEmptyRule(), m_TargetCoords[i]));
            }

            m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
            m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id));

            // The usage-limit rule is added only outside replays, so a replay of a recorded decoy
            // is not refused by that limit.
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
                // On any CanDo error, nothing in the else branch changes state; it only logs the
                // error code.
                player.Energy -= player.GetCostForAbility(m_Ability);

                for (int i = 0; i < m_TargetCoords.Length; ++i)
                {
                    game.GetPlayerById(playerId).grid[m_TargetCoords[i]].state = Cell.State.DECOY;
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
            Grid grid = game.GetPlayerById(playerId).grid;

            for (int i = 0; i < m_TargetCoords.Length; ++i)
            {
                // Resetting to UNATTACKED gives back the state that the rules required before Do
                // ran.
                grid[m_TargetCoords[i]].state = Cell.State.UNATTACKED;
            }

            GamePlayer player = game.GetPlayerById(playerId);
            // The refund recomputes the cost through GetCostForAbility at undo time. It equals
            // what Do deducted only while that cost for this ability is unchanged.
            player.Energy += player.GetCostForAbility(m_Ability);

            base.Undo(game);
        }

        public override string ToString()
        {
            return "placed decoys";
        }

        /// <summary>
        /// The ability and its target coords are the action's payload in the JSON that
        /// SerialiseJson writes. Do marks the coords, and Undo resets them.
        /// </summary>
        [SerializeField]
        public Ability m_Ability;
        [SerializeField]
        public Coord[] m_TargetCoords;

        /// <summary>
        /// This is the key under which ActionFactory stores this type; RegisterType throws if
        /// another type already uses it.
        /// </summary>
        [NonSerialized]
        static public string TYPE_ID = "DC";
    }
}
