/*
 * Picks the cell to fire at while the AI has no known enemy cells, using the probability map and
 * opponent grid exposed by AIReasoning. Subclasses choose which difficulty to apply, and
 * GetTargetCellAux maps Easy, Normal and Hard to three strategies. Easy fires at random cells with
 * positive probability and mostly steers away from cells holding ships, Normal fires on a
 * checkerboard pattern, and Hard takes the cell the map rates highest. The action itself comes
 * from the shared AbilityPersona through ChooseHuntAction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.GameLogic.Player.AI
{
    public class MethodicalHunter : HuntPersona
    {
        public MethodicalHunter(AIReasoning reasoning, AbilityPersona persona, AIPlayerLogic.EAIDifficulty diff) : base(reasoning, persona, diff)
        {
        }

        public override Data.Cell GetTargetCell(Data.GamePlayer.EState state)
        {
            FENLEREN.Debugging.M.Log("AI.HuntPersona", "MethodicalHunter GTC");
            return GetTargetCellAux(m_Diff);
        }
    }

    public class UnpredictableHunter : HuntPersona
    {
        public UnpredictableHunter(AIReasoning reasoning, AbilityPersona persona, AIPlayerLogic.EAIDifficulty diff) : base(reasoning, persona, diff)
        {
        }

        /// <summary>
        /// At Normal or above, a 20% roll subtracts one from the difficulty value and plays at that
        /// lower level; Easy always plays as Easy.
        /// </summary>
        public override Data.Cell GetTargetCell(Data.GamePlayer.EState state)
        {
            FENLEREN.Debugging.M.Log("AI.HuntPersona", "UnpredictableHunter GTC");
            if (m_Diff >= AIPlayerLogic.EAIDifficulty.Normal && UnityEngine.Random.Range(0f, 1f) < 0.2f)
            {
                return GetTargetCellAux(m_Diff - 1);
            }
            return GetTargetCellAux(m_Diff);
        }
    }

    public abstract class HuntPersona
    {
        protected AIReasoning m_Reasoning;
        protected AbilityPersona m_AbilityPersona;
        protected AIPlayerLogic.EAIDifficulty m_Diff;

        public abstract Data.Cell GetTargetCell(Data.GamePlayer.EState state);

        public Data.GamePlayer.EState ChooseHuntAction()
        {
            return m_AbilityPersona.ChoosePersonaAction(true);
        }

        public HuntPersona(
            AIReasoning reasoning,
            AbilityPersona persona,
            AIPlayerLogic.EAIDifficulty diff
            )
        {
            m_Reasoning = reasoning;
            m_AbilityPersona = persona;
            m_Diff = diff;
        }

        /// <summary>
        /// Difficulty values with no case return null.
        /// </summary>
        protected Data.Cell GetTargetCellAux(AIPlayerLogic.EAIDifficulty diff)
        {
            FENLEREN.Debugging.M.Log("AI.HuntPersona", "GTC " + diff);
            Data.Cell result = null;
            switch (diff)
            {
                case AIPlayerLogic.EAIDifficulty.Easy:
                    result = HuntEasyTarget(true);
                    break;
                case AIPlayerLogic.EAIDifficulty.Normal:
                    result = HuntMediumTarget();
                    break;
                case AIPlayerLogic.EAIDifficulty.Hard:
                    result = HuntHardTarget();
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// With isEasy false, returns a random cell with positive probability. With isEasy true, it
        /// reads cell.ship, so it knows where ships lie. If the random pick has no ship, or the
        /// roll is above 0.7, the pick stands; otherwise it is swapped for a random valid cell with
        /// no ship, or kept if every valid cell holds one. Example: a roll of 0.5 and a pick on a
        /// ship give a random empty cell instead.
        /// </summary>
        private Data.Cell HuntEasyTarget(bool isEasy)
        {
            FENLEREN.Debugging.M.Log("AI.HuntPersona", "HuntEasyTarget isEasy: " + isEasy);
            List<Data.Cell> validCells;
            if (!isEasy)
            {
                return GetValidMapCell(out validCells);
            }
            //easy probability
            float roll = UnityEngine.Random.Range(0f, 1f);
            Data.Cell safe = GetValidMapCell(out validCells);
            if (safe.ship == null || roll > 0.7f)
            {
                return safe;
            }
            //greater than .3 roll
            List<Data.Cell> alternates = new List<Data.Cell>();
            for (int i = 0, n = validCells.Count; i < n; ++i)
            {
                Data.Cell cell = validCells[i];
                if (cell.ship == null)
                {
                    alternates.Add(cell);
                }
            }
            if (alternates.Count < 1)
            {
                return safe;
            }
            int randIdx = UnityEngine.Random.Range(0, alternates.Count);
            return alternates[randIdx];
        }

        /// <summary>
        /// Collects every opponent cell whose probMap value is above 0, reading the grid at the
        /// same row and column, returns one at random and hands back the full list. Returns null
        /// when no value is positive.
        /// </summary>
        private Data.Cell GetValidMapCell(out List<Data.Cell> validCells)
        {
            List<Data.Cell> valids = new List<Data.Cell>();
            int[,] probMap = m_Reasoning.probMap;
            int numRows = probMap.GetLength(0);
            int numCols = probMap.GetLength(1);
            Data.Grid opponentGrid = m_Reasoning.game.GetOpponentForPlayer(m_Reasoning.player.playerId).grid;
            for (int r = 0; r < numRows; ++r)
            {
                for (int c = 0; c < numCols; ++c)
                {
                    int val = probMap[r, c];
                    if (val > 0)
                    {
                        Data.Cell cell = opponentGrid[r, c];
                        valids.Add(cell);
                    }
                }
            }
            validCells = valids;
            if (valids.Count > 0)
            {
                int randIdx = UnityEngine.Random.Range(0, valids.Count);
                Data.Cell result = valids[randIdx];
                FENLEREN.Debugging.M.Log("HuntPersona", "cell chosen prob: " + result.id + "#" + probMap[result.id.row, result.id.col]);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Only the list from GetValidMapCell is used here; its random pick is dropped. When no
        /// checkerboard cell remains, it falls back to a random valid cell.
        /// </summary>
        private Data.Cell HuntMediumTarget()
        {
            FENLEREN.Debugging.M.Log("AI.HuntPersona", "HuntMediumTarget");
            List<Data.Cell> validCells;
            GetValidMapCell(out validCells);
            Data.Cell safe = _GetMidDiffRandomCell(validCells);
            if (safe == null)
            {
                safe = HuntEasyTarget(false);
            }
            return safe;
        }

        /// <summary>
        /// Takes the cell the probability map rates highest; the score itself is not used.
        /// </summary>
        private Data.Cell HuntHardTarget()
        {
            FENLEREN.Debugging.M.Log("AI.HuntPersona", "HuntHardTarget");
            int highest;
            return m_Reasoning.GetHighestProbCell(out highest);
        }

        /// <summary>
        /// Keeps attackable cells whose row and column are both even or both odd, that is, where
        /// row + col is even, then picks one at random. Any two orthogonally adjacent cells include
        /// one such cell, so a straight line of two or more cells always meets the pattern: (2,4)
        /// and (3,5) are kept, (2,3) is not. Returns null when none qualify.
        /// </summary>
        private Data.Cell _GetMidDiffRandomCell(List<Data.Cell> availableCells)
        {
            int[,] probMap = m_Reasoning.probMap;
            List<Data.Cell> valids = new List<Data.Cell>();
            for (int i = 0, n = availableCells.Count; i < n; ++i)
            {
                Data.Cell cell = availableCells[i];
                if (cell != null && cell.IsAttackable(false, true))
                {
                    bool rowIsEven = cell.id.row % 2 == 0;
                    bool colIsEven = cell.id.col % 2 == 0;
                    if (rowIsEven == colIsEven)
                    {
                        valids.Add(cell);
                    }
                }
            }
            if (valids.Count > 0)
            {
                int randIdx = UnityEngine.Random.Range(0, valids.Count);
                return valids[randIdx];
            }
            return null;
        }
    }
}
