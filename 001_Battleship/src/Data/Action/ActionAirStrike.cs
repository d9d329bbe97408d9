/*
 * Implements an air strike action that hits every existing cell in one full row or column of the
 * opponent's grid. The target coord and the horizontal flag choose the line. BuildRules fills
 * m_Rules with game-state, turn, cell, energy and ability checks, and Do changes nothing unless
 * CanDo returns None. On success Do charges the ability cost, attacks each cell through
 * ActionUtils.AttackCell, records the attacked cells and their prior states, and queues a
 * FeedbackAirstrike before calling base.Do. Undo walks m_AttackedCoords back, so it depends on Do
 * having filled that array.
 */
using System;
using System.Collections.Generic;
using Battleship.GameLogic.Rules;
using FENLEREN.Debugging;
using UnityEngine;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionAirStrike : GameAction
    {
        /// <summary>
        /// Short tag handed to the base constructor for this action type; it is static, so
        /// JsonUtility does not write it into each instance's JSON.
        /// </summary>
        [NonSerialized] public static string TYPE_ID = "AS";

        /// <summary>
        /// Only one component of this coord matters: y when horizontal, x when vertical, because
        /// the other is overwritten while the line is built.
        /// </summary>
        [SerializeField] public Coord m_TargetCoord;
        [SerializeField] public bool m_Horizontal;
        [SerializeField] public Ability m_Ability;

        /// <summary>
        /// Filled by Do with the line cells that exist on the grid, and read back by Undo; it is
        /// unset until a Do call succeeds.
        /// </summary>
        [SerializeField] public Coord[] m_AttackedCoords;
        [SerializeField] public Cell.State[] m_PreviousCellStates;
        
        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionAirStrike>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionAirStrike);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            // Arguments are read by position as ability, target and horizontal flag; a missing or
            // wrongly typed argument throws.
            return new ActionAirStrike(pid, (Ability) args[0], (Coord) args[1], (bool) args[2]);
        }

        public ActionAirStrike()
        {
        }

        public ActionAirStrike(string pid, Ability ability, Coord target, bool horizontal) : base(TYPE_ID, pid)
        {
            m_Ability = ability;
            m_TargetCoord = target;
            m_Horizontal = horizontal;
        }

        public override void BuildRules(Game game)
        {
            m_Rules = new List<GameRule>();
            m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
            m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
            // The rule gets every coord in the line plus the count 1, not just the target cell.
            m_Rules.Add(new GameRule(new NumCellsMustBeAttackableRule(), GetAttackCoords(game).ToArray(), 1));
            m_Rules.Add(new GameRule(new PlayerMustHaveEnergyRule(), game.GetPlayerById(playerId).GetCostForAbility(m_Ability)));
            m_Rules.Add(new GameRule(new PlayerFleetMustHaveAbilityRule(), m_Ability.id));

            // Replays skip the usage-limit check, so a recorded action is not rejected by that
            // limit when it is replayed.
            if (!game.GameModifiers.IsReplay)
            {
                m_Rules.Add(new GameRule(new AbilityUsageLimitNotReachedRule(), m_Ability.id));
            }
        }

        /// <summary>
        /// Horizontal keeps the target's y and sets x from 0 to width-1, and vertical keeps x and
        /// sets y from 0 to height-1. For example, target (3,5) horizontal on a grid of width 8
        /// gives (0,5) through (7,5).
        /// </summary>
        private List<Coord> GetAttackCoords(Game game)
        {
            List<Coord> coords = new List<Coord>();
            Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;
            Coord c = new Coord(m_TargetCoord.x, m_TargetCoord.y);

            if (m_Horizontal)
            {
                for (int i = 0; i < opponentGrid.bounds.w; ++i)
                {
                    c.x = i;
                    coords.Add(c);
                }
            }
            else
            {
                for (int i = 0; i < opponentGrid.bounds.h; ++i)
                {
                    c.y = i;
                    coords.Add(c);
                }
            }

            return coords;
        }

        public override void Do(Game game, bool triggerChainedActions)
        {
            List<Coord> attackedCoords = new List<Coord>();
            List<Cell.State> prevStates = new List<Cell.State>();
            List<Coord> allCoords = GetAttackCoords(game);
            GamePlayer opponent = game.GetOpponentForPlayer(playerId);
            GamePlayer player = game.GetPlayerById(playerId);
            Grid opponentGrid = opponent.grid;

            EActionErrorCode result = CanDo(game);

            if (result == EActionErrorCode.None)
            {
                // Energies are read before any change here so the feedback shows the values from
                // before the strike; with energy 10 and cost 4 the player drops to 6, and the
                // feedback gets 10 and 4.
                int prevPlayerEnergy = player.Energy;
                int prevOpponentEnergy = opponent.Energy;
                int energyUsed = player.GetCostForAbility(m_Ability);
                player.Energy -= energyUsed;

                // Keeps only coords whose grid cell is not null, because the attack loop below
                // reads each cell's state.
                for (int i = 0; i < allCoords.Count; ++i)
                {
                    if (opponentGrid[allCoords[i]] != null)
                    {
                        attackedCoords.Add(allCoords[i]);
                    }
                }

                m_AttackedCoords = attackedCoords.ToArray();
                // attack cells
                for (int i = 0; i < m_AttackedCoords.Length; ++i)
                {
                    Coord coord = m_AttackedCoords[i];
                    // State is read before AttackCell changes it, keeping m_PreviousCellStates
                    // index-aligned with m_AttackedCoords.
                    prevStates.Add(opponentGrid[coord].state);

                    ActionUtils.AttackCell(game, this, playerId, coord, triggerChainedActions, GamePlayer.EState.AirStrike);
                }

                m_PreviousCellStates = prevStates.ToArray();
                
                FeedbackController.Instance.Append(new FeedbackAirstrike(game, this, prevPlayerEnergy, prevOpponentEnergy, energyUsed));
                base.Do(game, triggerChainedActions);
            }
            else
            {
                // On failure nothing is charged or recorded; the error is only logged.
                M.LogErrorF("Action", "Action '{0}' could not be executed. Error code: '{1}'", GetType().ToString(),
                    result.ToString());
            }
        }

        public override void Undo(Game game)
        {
            Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;

            // Reverses exactly the cells Do attacked, then refunds the value GetCostForAbility
            // returns at undo time.
            for (int i = 0; i < m_AttackedCoords.Length; ++i)
            {
                opponentGrid[m_AttackedCoords[i]].UndoAttack();
            }

            GamePlayer player = game.GetPlayerById(playerId);
            player.Energy += player.GetCostForAbility(m_Ability);

            base.Undo(game);
        }

        /// <summary>
        /// By default returns the plain translation; the generic format inserts the acting player's
        /// display name into the translated template.
        /// </summary>
        public override string GetFeedbackString(Game game, bool useGenericFormat = false)
        {
            if (!useGenericFormat)
                return Utils.GetTranslation("Battle/Feedback/Airstrike");

            return String.Format(Utils.GetTranslation("Battle/GenericFeedback/Airstrike"),
                game.GetPlayerById(playerId).playerdisplayName);
        }
    }
}
