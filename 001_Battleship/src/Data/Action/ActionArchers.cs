/*
 * Implements the archers action, which fires at a random subset of the attackable cells inside a
 * rotated rectangle on the opponent's grid. GetRandomCellsFromLocation must run first to fill
 * m_TargetCoords and m_CenterCoord, because BuildRules loops over the targets and would throw on a
 * null array. Do changes nothing unless CanDo returns None. On success it charges the ability
 * cost, attacks every chosen cell, stores the prior cell states and queues FeedbackArchers before
 * base.Do. Undo reverses the same target cells and refunds the cost.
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
    public class ActionArchers : GameAction
    {
        /// <summary>
        /// Short tag for this action type; it is static, so JsonUtility leaves it out of the
        /// instance JSON.
        /// </summary>
        [NonSerialized] public static string TYPE_ID = "AC";

        [SerializeField] public Ability m_Ability;
        /// <summary>
        /// Chosen cells in shuffled order, at most the ability's accuracy in length.
        /// </summary>
        [SerializeField] public Coord[] m_TargetCoords;
        /// <summary>
        /// Derived from the anchor and half the area size, with no rotation applied.
        /// </summary>
        [SerializeField] public Coord m_CenterCoord;
        // for undo
        [SerializeField] public Cell.State[] m_PreviousCellStates;

        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionArchers>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionArchers);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            // Only the ability is taken here; targets are chosen later by
            // GetRandomCellsFromLocation.
            return new ActionArchers(pid, (Ability) args[0]);
        }

        public ActionArchers()
        {
        }

        public ActionArchers(string pid, Ability ability) : base(TYPE_ID, pid)
        {
            m_Ability = ability;
        }

        public override void BuildRules(Game game)
        {
            m_Rules = new List<GameRule>();
            m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
            m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
            // Each chosen cell gets its own attackability rule, so one unattackable target fails
            // the whole action.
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
        /// Visits every (x, y) offset in the ability's area, rotates it, adds the anchor, and keeps
        /// cells that exist and pass IsAttackable(false, true). The list then goes through
        /// Utils.Shuffle and is cut to its first accuracy entries. For example, a 3x3 area with 9
        /// attackable cells and accuracy 4 yields 4 of them.
        /// </summary>
        public void GetRandomCellsFromLocation(Game game, Coord coord, Coord.Rotation rotation)
        {
            Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;
            List<Coord> availableCoords = new List<Coord>();
            Coord centreCoords = Coord.UNINITIALISED;

            for (int x = 0; x < m_Ability.area[0]; ++x)
            {
                for (int y = 0; y < m_Ability.area[1]; ++y)
                {
                    Coord c = new Coord(x, y) * rotation + coord;
                    if (opponentGrid[c] != null && opponentGrid[c].IsAttackable(false, true))
                    {
                        // The cell at unrotated offset (1,1) is remembered so the step below can
                        // put it back if trimming drops it.
                        if (x == 1 && y == 1) // i.e. the centre tile in the attack area
                        {
                            centreCoords = c;
                        }
                        
                        availableCoords.Add(c);
                    }
                }
            }

            Utils.Shuffle(availableCoords);
            if (availableCoords.Count > m_Ability.accuracy)
            {
                availableCoords = availableCoords.GetRange(0, m_Ability.accuracy);
            }

            // always hit the centre of the attack if possible.
            if (!availableCoords.Contains(centreCoords) && centreCoords != Coord.UNINITIALISED)
            {
                availableCoords[0] = centreCoords;
            }

            // Example: anchor (4,5) with a 3x3 area gives integer halves (1,1), so the centre is
            // (5,6).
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

                // Energies are read before the cost is taken so the feedback can show the values
                // from before the attack.
                int prevPlayerEnergy = player.Energy;
                int prevOpponentEnergy = opponent.Energy;
                int energyUsed = player.GetCostForAbility(m_Ability);

                player.Energy -= energyUsed;

                for (int i = 0; i < m_TargetCoords.Length; ++i)
                {
                    // Read before AttackCell changes the cell, so m_PreviousCellStates lines up
                    // index for index with m_TargetCoords.
                    Cell.State prevState = opponentGrid[m_TargetCoords[i]].state;
                    prevStates.Add(prevState);

                    ActionUtils.AttackCell(game, this, playerId, m_TargetCoords[i], triggerChainedActions, GamePlayer.EState.Archers);
                }

                m_PreviousCellStates = prevStates.ToArray();
                FeedbackController.Instance.Append(new FeedbackArchers(game, this, prevPlayerEnergy, prevOpponentEnergy, energyUsed));
                base.Do(game, triggerChainedActions); // must go last
            }
            else
            {
                // On failure no energy is spent and no state is recorded; the error is only
                // logged.
                M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", GetType().ToString(), result.ToString());
            }
        }

        public override void Undo(Game game)
        {
            Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;

            // Reverses the same targets Do attacked, then refunds the cost as GetCostForAbility
            // reports it now.
            for (int i = 0; i < m_TargetCoords.Length; ++i)
            {
                opponentGrid[m_TargetCoords[i]].UndoAttack();
            }

            GamePlayer player = game.GetPlayerById(playerId);
            player.Energy += player.GetCostForAbility(m_Ability);

            base.Undo(game);
        }

        /// <summary>
        /// By default returns the plain translation; the generic format puts the player's display
        /// name into the template.
        /// </summary>
        public override string GetFeedbackString(Game game, bool useGenericFormat = false)
        {
            if (!useGenericFormat)
                return Utils.GetTranslation("Battle/Feedback/Archers");

            return String.Format(Utils.GetTranslation("Battle/GenericFeedback/Archers"),
                game.GetPlayerById(playerId).playerdisplayName);
        }
    }
}
