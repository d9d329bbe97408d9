/*
 * Lays a mine on one of the acting player's own cells, as an energy-costing game action.
 * BuildRules requires the player's turn, an own target cell that is unattacked and empty, enough
 * energy, the ability in the fleet and, outside replays, an unused usage limit. Do spends the
 * cost, marks the cell MINE and queues feedback carrying the energy before and the amount spent.
 * Undo resets the cell to UNATTACKED and refunds the cost. GetFeedbackString supplies the
 * translated text.
 */
using Battleship.GameLogic.Rules;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionMine : GameAction
    {
        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionMine>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionMine);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            // args[0] must be the Ability and args[1] a single Coord, not an array as in the decoy
            // action.
            return new ActionMine(pid, (Ability)args[0], (Coord)args[1]);
        }

        public ActionMine()
        {
            // Default Constructor for Deserialisation
        }

        public ActionMine(string pid, Ability ability, Coord target) :
            base(TYPE_ID, pid)
        {
            m_Ability = ability;
            m_TargetCoord = target;
        }

        public override void BuildRules(Game game)
        {
            // Both own-cell rules check the single target, so a mine cannot go on an attacked cell
            // or on one that holds something.
            m_Rules = new List<GameRule>()
            {
                new GameRule(new GameHasNotEndedRule()),
                new GameRule(new MustBePlayersTurnRule()),
                new GameRule(new OwnCellMustBeUnattackedRule(), m_TargetCoord),
                new GameRule(new OwnCellMustBeEmptyRule(), m_TargetCoord),
                new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability)),
                new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id)
            };

            if (!game.GameModifiers.IsReplay)
            {
                m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
            }
        }

        public override void Do(Game game, bool triggerChainedActions)
        {
            EActionErrorCode canDoRes = CanDo(game);
            if (canDoRes == EActionErrorCode.None)
            {
                GamePlayer player = game.GetPlayerById(playerId);

                // The energy before payment is captured for the feedback. For example, with 5
                // energy and a cost of 3, the feedback gets 5 and 3, and the player keeps 2.
                int startEnergy = player.Energy;
                int energyToRemove = player.GetCostForAbility(m_Ability);
                player.Energy -= energyToRemove;

                // The cell is marked only after payment and only when every rule has passed.
                game.GetPlayerById(playerId).grid[m_TargetCoord].state = Cell.State.MINE;

                FeedbackController.Instance.Append(new FeedbackMinePlaced(game, this, startEnergy, energyToRemove));

                base.Do(game, triggerChainedActions);
            }
            else
            {
                FENLEREN.Debugging.M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", this.GetType().ToString(), canDoRes.ToString());
            }
        }

        public override void Undo(Game game)
        {
            // UNATTACKED is the state the rules required before Do, so resetting to it reverses
            // the placement.
            game.GetPlayerById(playerId).grid[m_TargetCoord].state = Cell.State.UNATTACKED;
            GamePlayer player = game.GetPlayerById(playerId);
            // The refund uses the cost recomputed at undo time, which equals the amount Do removed
            // only while that cost is unchanged.
            player.Energy += player.GetCostForAbility(m_Ability);
            base.Undo(game);
        }

        /// <summary>
        /// By default it returns the plain translated mine message. With useGenericFormat set, it
        /// formats the generic message with the acting player's display name.
        /// </summary>
        public override string GetFeedbackString(Game game, bool useGenericFormat = false)
        {
            if (!useGenericFormat)
                return Utils.GetTranslation("Battle/Feedback/Mine", false);
            return string.Format(Utils.GetTranslation("Battle/GenericFeedback/Mine", false), game.GetPlayerById(playerId).playerdisplayName);
        }

        [SerializeField]
        public Ability m_Ability;
        /// <summary>
        /// This single coord is the rule input, the cell that Do mines and the cell that Undo
        /// clears.
        /// </summary>
        [SerializeField]
        public Coord m_TargetCoord;

        [NonSerialized]
        static public string TYPE_ID = "MN";
    }
}
