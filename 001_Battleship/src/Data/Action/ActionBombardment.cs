/*
 * Implements the bombardment action, which attacks a random subset of the attackable cells inside
 * a rotated rectangle on the opponent's grid. GetRandomCellsFromLocation has to fill
 * m_TargetCoords before BuildRules runs, because the rule loop reads that array. Do changes
 * nothing unless CanDo returns None. On success it charges the ability cost, attacks each target,
 * stores the prior states and queues FeedbackBombardment ahead of base.Do. Undo reverses those
 * targets and refunds the cost.
 */
using System;
using System.Collections.Generic;
using Battleship.GameLogic.Rules;
using UnityEngine;
using FENLEREN.Debugging;

namespace Battleship.Data.Action
{
    /// <summary>
    /// Attack an area of the opponent's ship.
    /// </summary>
    [Serializable]
    public class ActionBombardment : GameAction
    {
        /// <summary>
        /// Short tag for this action type; it is static, so it is not serialised per instance.
        /// </summary>
        [NonSerialized] public static string TYPE_ID = "BM";

        [SerializeField] public Ability m_Ability;
        /// <summary>
        /// Chosen cells in shuffled order, holding no more entries than the ability's accuracy.
        /// </summary>
        [SerializeField] public Coord[] m_TargetCoords;
        /// <summary>
        /// Built from the anchor plus half the area size, ignoring rotation.
        /// </summary>
        [SerializeField] public Coord m_CenterCoord;
        // for undo
        [SerializeField] public Cell.State[] m_PreviousCellStates;

        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionBombardment>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionBombardment);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            // Only the ability is taken; targets are picked later by GetRandomCellsFromLocation.
            return new ActionBombardment(pid, (Ability) args[0]);
        }

        public ActionBombardment()
        {
        }

        public ActionBombardment(string pid, Ability ability) : base(TYPE_ID, pid)
        {
            m_Ability = ability;
        }

        public override void BuildRules(Game game)
        {
            m_Rules = new List<GameRule>();
            m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
            m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
            // One attackability rule per target, so a single unattackable cell rejects the whole
            // action.
            for (int i = 0; i < m_TargetCoords.Length; ++i)
            {
                m_Rules.Add(new GameRule(new OpponentsCellMustBeAttackableRule(), m_TargetCoords[i]));
            }

            m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
            m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id));

            // Replays skip the usage-limit check so recorded actions are not rejected by it.
            if (!game.GameModifiers.IsReplay)
            {
                m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
            }
        }

        /// <summary>
        /// Rotates each (x, y) offset of the ability's area, adds the anchor, and keeps cells that
        /// exist and pass IsAttackable(false, true). The list passes through Utils.Shuffle and is
        /// cut to its first accuracy entries, and no particular cell is kept. For example, a 4x2
        /// area with 6 attackable cells and accuracy 3 yields 3 of them.
        /// </summary>
        public void GetRandomCellsFromLocation(Game game, Coord coord, Coord.Rotation rotation)
        {
            Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;
            List<Coord> availableCoords = new List<Coord>();
            
            for (int x = 0; x < m_Ability.area[0]; ++x)
            {
                for (int y = 0; y < m_Ability.area[1]; ++y)
                {
                    Coord c = new Coord(x, y) * rotation + coord;
                    if (opponentGrid[c] != null && opponentGrid[c].IsAttackable(false, true))
                    {
                        availableCoords.Add(c);
                    }
                }
            }

            Utils.Shuffle(availableCoords);
            if (availableCoords.Count > m_Ability.accuracy)
            {
                availableCoords = availableCoords.GetRange(0, m_Ability.accuracy);
            }

            // Example: anchor (2,2) with a 4x2 area gives halves (2,1), so the centre is (4,3).
            m_CenterCoord = coord + new Coord(m_Ability.area[0] / 2, m_Ability.area[1] / 2);
            m_TargetCoords = availableCoords.ToArray();
        }

        public override void Do(Game game, bool triggerChainedActions)
        {
            EActionErrorCode result = CanDo(game);
            List<Cell.State> prevStates = new List<Cell.State>();
            Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;

            if (result == EActionErrorCode.None)
            {
                GamePlayer player = game.GetPlayerById(playerId);
                GamePlayer opponent = game.GetOpponentForPlayer(playerId);

                // Before-values are kept so the feedback can report energy as it stood before this
                // action.
                int prevPlayerEnergy = player.Energy;
                int prevOpponentEnergy = opponent.Energy;
                int energyUsed = player.GetCostForAbility(m_Ability);

                player.Energy -= energyUsed;

                for (int i = 0; i < m_TargetCoords.Length; ++i)
                {
                    // Read before AttackCell changes the cell, so m_PreviousCellStates stays
                    // index-aligned with m_TargetCoords.
                    Cell.State prevState = opponentGrid[m_TargetCoords[i]].state;
                    prevStates.Add(prevState);

                    ActionUtils.AttackCell(game, this, playerId, m_TargetCoords[i], triggerChainedActions, GamePlayer.EState.Bombardment);
                }

                m_PreviousCellStates = prevStates.ToArray();
                FeedbackController.Instance.Append(new FeedbackBombardment(game, this, prevPlayerEnergy, prevOpponentEnergy, energyUsed));
                base.Do(game, triggerChainedActions); // must go last
            }
            else
            {
                // On failure no energy is spent and nothing is stored; the error is only logged.
                M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", GetType().ToString(), result.ToString());
            }
        }

        public override void Undo(Game game)
        {
            Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;

            // Reverses the same targets, then refunds whatever GetCostForAbility returns at this
            // point.
            for (int i = 0; i < m_TargetCoords.Length; ++i)
            {
                opponentGrid[m_TargetCoords[i]].UndoAttack();
            }

            GamePlayer player = game.GetPlayerById(playerId);
            player.Energy += player.GetCostForAbility(m_Ability);

            base.Undo(game);
        }

        /// <summary>
        /// By default returns the plain translation; the generic format adds the player's display
        /// name.
        /// </summary>
        public override string GetFeedbackString(Game game, bool useGenericFormat=false)
        {
            if (!useGenericFormat)
                return Utils.GetTranslation("Battle/Feedback/Bombardment");

            return String.Format(Utils.GetTranslation("Battle/GenericFeedback/Bombardment"),
                game.GetPlayerById(playerId).playerdisplayName);
        }
    }
}
