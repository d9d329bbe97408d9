/*
 * Implements the bomb action, which attacks a 2 by 2 square of the opponent's grid whose
 * smallest-x, smallest-y corner is the target coord. BuildRules requires the square to pass the
 * clear-square check and to contain an unattacked cell, besides the turn, energy and ability
 * checks. Do changes nothing unless CanDo returns None. On success it charges the cost, attacks
 * every cell of the square that exists on the grid, records those cells with their prior states,
 * and queues FeedbackBomb before base.Do. Undo reverses the recorded cells and refunds the cost.
 */
using System;
using System.Collections.Generic;
using Battleship.GameLogic.Rules;
using UnityEngine;
using FENLEREN.Debugging;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionBomb : GameAction
    {
        /// <summary>
        /// Short tag for this action type; it is static, so JsonUtility does not write it per
        /// instance.
        /// </summary>
        [NonSerialized] public static string TYPE_ID = "BB";

        /// <summary>
        /// Side length of the square. It is private and has no SerializeField, so JsonUtility
        /// leaves it out of the JSON.
        /// </summary>
        private int m_Size = 2; // nxn

        [SerializeField] public Ability m_Ability;
        [SerializeField] public Coord m_TargetCoord;

        [SerializeField] public Coord[] m_AttackedCoords;
        [SerializeField] public Cell.State[] m_PreviousCellStates;


        public static GameAction DeserialiseJson(string json)
        {
            return JsonUtility.FromJson<ActionBomb>(json);
        }

        public static string SerialiseJson(GameAction action)
        {
            return JsonUtility.ToJson(action as ActionBomb);
        }

        public static GameAction CreateInstance(string pid, params object[] args)
        {
            // Arguments are read by position as ability then target; a missing or wrongly typed
            // argument throws.
            return new ActionBomb(pid, (Ability) args[0], (Coord) args[1]);
        }

        public ActionBomb()
        {
        }

        public ActionBomb(string pid, Ability ability, Coord target) : base(TYPE_ID, pid)
        {
            m_Ability = ability;
            m_TargetCoord = target;
        }

        public override void BuildRules(Game game)
        {
            m_Rules = new List<GameRule>();
            m_Rules.Add(new GameRule(new GameHasNotEndedRule()));
            m_Rules.Add(new GameRule(new MustBePlayersTurnRule()));
            // Both square rules get the same anchor and size that Do uses, so validation and the
            // attack cover the same cells.
            m_Rules.Add(new GameRule(new CellMustHaveClearSquareRule(), m_TargetCoord, m_Size));
            m_Rules.Add(new GameRule(new MustHaveOneUnattackedCellInSquare(), m_TargetCoord, m_Size));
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
            List<Coord> attackedCoords = new List<Coord>();
            List<Cell.State> prevStates = new List<Cell.State>();
            Grid opponentGrid = game.GetOpponentForPlayer(playerId).grid;

            if (result == EActionErrorCode.None)
            {
                GamePlayer player = game.GetPlayerById(playerId);
                GamePlayer opponent = game.GetOpponentForPlayer(playerId);
                // Before-values for the feedback; for example, energy 7 and cost 3 leave 4, and
                // the feedback gets 7 and 3.
                int prevPlayerEnergy = player.Energy;
                int prevOpponentEnergy = opponent.Energy;
                int energyUsed = player.GetCostForAbility(m_Ability);
                player.Energy -= energyUsed;

                // Offsets run from 0 to m_Size-1 on each axis, so target (3,3) gives (3,3), (3,4),
                // (4,3) and (4,4). Off-grid cells come back null and are skipped, so a square at
                // an edge hits fewer cells.
                for (int x = 0; x < m_Size; ++x)
                {
                    for (int y = 0; y < m_Size; ++y)
                    {
                        Coord c = m_TargetCoord + new Coord(x, y);
                        if (opponentGrid[c] != null)
                        {
                            attackedCoords.Add(c);
                        }
                    }
                }

                m_AttackedCoords = attackedCoords.ToArray();
                // attack cells
                for (int i = 0; i < m_AttackedCoords.Length; ++i)
                {
                    Coord coord = m_AttackedCoords[i];
                    // Read before the attack, keeping m_PreviousCellStates index-aligned with
                    // m_AttackedCoords.
                    prevStates.Add(opponentGrid[coord].state);

                    ActionUtils.AttackCell(game, this, playerId, coord, triggerChainedActions, GamePlayer.EState.Bomb);
                }

                m_PreviousCellStates = prevStates.ToArray();
                
                FeedbackController.Instance.Append(new FeedbackBomb(game, this, prevPlayerEnergy, prevOpponentEnergy, energyUsed));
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

            // Relies on m_AttackedCoords from Do, reversing each cell and then refunding the
            // current ability cost.
            for (int i = 0; i < m_AttackedCoords.Length; ++i)
            {
                opponentGrid[m_AttackedCoords[i]].UndoAttack();
            }

            GamePlayer player = game.GetPlayerById(playerId);
            player.Energy += player.GetCostForAbility(m_Ability);

            base.Undo(game);
        }
        
        /// <summary>
        /// By default returns the plain translation; the generic format inserts the player's
        /// display name.
        /// </summary>
        public override string GetFeedbackString(Game game, bool useGenericFormat=false)
        {
            if (!useGenericFormat)
                return Utils.GetTranslation("Battle/Feedback/Bomb");

            return String.Format(Utils.GetTranslation("Battle/GenericFeedback/Bomb"),
                game.GetPlayerById(playerId).playerdisplayName);
        }
    }
}
