/*
 * Holds one AI player's view of its opponent's grid and hands each turn to a hunt or target
 * persona. Init must run first: it stores the logic, game and player, creates the empty enemyCells
 * list and a ProbabilityMap, and builds both personas around one shared AbilityPersona. On a turn,
 * DeliberateAction rebuilds the map and asks a persona for the action, and GetTargetCell drops
 * cells of sunk ships before asking a persona for the cell. In both, an empty enemyCells list
 * means hunting and a non-empty one means targeting. The other public methods answer questions
 * about the opponent's grid and the map, such as the emptiest line or the likeliest neighbour.
 */
using Battleship.Data;
using Battleship.Data.Logic;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.GameLogic.Player.AI
{
    public class AIReasoning
    {
        public enum AISstate
        {
            Hunt = 0,
            Target,
        }

        public enum EHuntPersona
        {
            Methodical = 0,
            Unpredictable,
            Count,
        }

        public enum ETargetPersona
        {
            Focused = 0,
            Scattergun,
            Unpredictable,
            Count,
        }

        protected AIPlayerLogic m_Logic;
        protected Data.Game m_Game;
        protected Data.GamePlayer m_Player;
        protected HuntPersona m_HuntPersona;
        protected TargetPersona m_TargetPersona;
        protected ProbabilityMap m_Map;

        public Data.Cell targetCell { get; private set; }
        public Data.GamePlayer player { get { return m_Player; } }
        public Data.Game game { get { return m_Game; } }
        /// <summary>
        /// A non-empty list puts the AI in target mode; GetTargetCell drops entries whose ship is
        /// no longer active.
        /// </summary>
        public List<Data.Cell> enemyCells { get; private set; }
        public int[,] probMap { get { return m_Map.map; } }

        /// <summary>
        /// Counts the cells where IsAttackable(false, true) holds in every row, then every column,
        /// of the opponent grid, as (index, count) pairs. At most rows / 2 row pairs and cols / 2
        /// column pairs are kept, through _AddToKVList. On a 10 by 10 grid each list ends with 5
        /// pairs; on a grid one row high the row list stays empty, since its cap is 0.
        /// </summary>
        internal void GetSortedEmptyLines(
            out List<KeyValuePair<int, int>> emptyInRow,
            out List<KeyValuePair<int, int>> emptyInCol)
        {
            emptyInRow = new List<KeyValuePair<int, int>>();
            emptyInCol = new List<KeyValuePair<int, int>>();
            Data.Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            int rows = grid.bounds.h;
            int cols = grid.bounds.w;
            int rowMax = rows;
            int colMax = cols;
            int maxRank = rows / 2;
            int maxFile = cols / 2;

            for (int r = 0; r < rowMax; ++r)
            {
                int numEmpty = 0;
                for (int c = 0; c < colMax; ++c)
                {
                    int rr = r;
                    int cc = c;
                    Data.Cell cell = grid[rr, cc];
                    if (cell != null && cell.IsAttackable(false, true))
                    {
                        ++numEmpty;
                    }
                }
                _AddToKVList(r, numEmpty, maxRank, emptyInRow);
            }
            // The second pass swaps the limits so the outer loop walks columns; grid stays indexed
            // [row, col].
            rowMax = cols;
            colMax = rows;
            for (int c = 0; c < rowMax; ++c)
            {
                int numEmpty = 0;
                for (int r = 0; r < colMax; ++r)
                {
                    int rr = r;
                    int cc = c;
                    Data.Cell cell = grid[rr, cc];
                    if (cell != null && cell.IsAttackable(false, true))
                    {
                        ++numEmpty;
                    }
                }
                _AddToKVList(c, numEmpty, maxFile, emptyInCol);
            }
        }

        /// <summary>
        /// Appends while the list is under max. Once it is full, the new pair replaces the smallest
        /// entry only if that entry is strictly below v, so ties keep the older one. The newcomer
        /// goes to the end, so order is by arrival, not value. With max 2, [(0,3),(1,5)] plus (2,4)
        /// becomes [(1,5),(2,4)]; adding (3,3) next changes nothing.
        /// </summary>
        private void _AddToKVList(int k, int v, int max, List<KeyValuePair<int, int>> lst)
        {
            if (lst.Count < max)
            {
                lst.Add(new KeyValuePair<int, int>(k, v));
            }
            else
            {
                int idx = -1;
                int minVal = v;
                for (int i = 0; i < lst.Count; ++i)
                {
                    if (lst[i].Value < minVal)
                    {
                        idx = i;
                        minVal = lst[i].Value;
                    }
                }
                if (idx >= 0)
                {
                    lst.RemoveAt(idx);
                    lst.Add(new KeyValuePair<int, int>(k, v));
                }
            }
        }


        /// <summary>
        /// Tries the four orthogonal offsets through IsHighTarget, which updates the running best
        /// value and cell by ref. They start at -1 and null and come back that way if IsHighTarget
        /// sets nothing.
        /// </summary>
        public Data.Cell GetHighestProbNeighbour(Data.Cell cell, out int highest)
        {
            FENLEREN.Debugging.M.Log("AI.Reasoning", "GetHighestProbNeighbour of " + cell.id);
            Data.Cell highestProbCell = null;
            highest = -1;
            m_Map.IsHighTarget(-1, 0, cell, ref highest, ref highestProbCell);
            m_Map.IsHighTarget(1, 0, cell, ref highest, ref highestProbCell);
            m_Map.IsHighTarget(0, -1, cell, ref highest, ref highestProbCell);
            m_Map.IsHighTarget(0, 1, cell, ref highest, ref highestProbCell);
            return highestProbCell;
        }

        public int GetMostValuableRow(bool reverse, bool allowHoles, out int numEmpty)
        {
            return m_Map.GetMostValuableRow(reverse, allowHoles, out numEmpty);
        }

        public int GetMostValuableCol(bool reverse, bool allowHoles, out int numEmpty)
        {
            return m_Map.GetMostValuableCol(reverse, allowHoles, out numEmpty);
        }

        public int GetMostEmptyRow(bool reverse, bool allowHoles, out int numEmpty)
        {
            return _GetMostEmptyLine(true, reverse, allowHoles, out numEmpty);
        }

        public int GetMostEmptyCol(bool reverse, bool allowHoles, out int numEmpty)
        {
            return _GetMostEmptyLine(false, reverse, allowHoles, out numEmpty);
        }

        private int _GetMostEmptyLine(bool horizontal, bool reverse, bool allowHoles, out int numEmpty)
        {
            Data.Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            int rows = grid.bounds.h;
            int cols = grid.bounds.w;
            int outerMax = horizontal ? rows : cols;
            int innerMax = horizontal ? cols : rows;
            int maxIdx = -1;
            numEmpty = -1;
            for (int i = 0; i < outerMax; ++i)
            {
                int localEmpty = 0;
                for (int j = 0; j < innerMax; ++j)
                {
                    int rr = horizontal ? i : j;
                    int cc = horizontal ? j : i;
                    rr = reverse ? outerMax - rr - 1 : rr;
                    cc = reverse ? innerMax - cc - 1 : cc;

                    Data.Cell cell = horizontal ? grid[i, j] : grid[j, i];

                    if (cell != null && cell.IsAttackable(false, true))
                    {
                        ++localEmpty;
                    }
                    //stop if we're beyond the grid bounds and we have >0
                    else if (cell == null && localEmpty > 0 && !allowHoles)
                    {
                        // Without allowHoles, a null cell ends the line once something has been
                        // counted, so only the first run scores: 3 cells, a gap, then 4 cells
                        // counts 3. Null cells before the first counted one are passed over.
                        break;
                    }
                }
                if (localEmpty > numEmpty || (localEmpty == numEmpty && (UnityEngine.Random.Range(0f, 1f) > 0.5f)))
                {
                    numEmpty = localEmpty;
                    maxIdx = i;
                }
            }
            return maxIdx;
        }

        /// <summary>
        /// Must run before anything else, since every other member reads what it sets. Both
        /// personas share one AbilityPersona and difficulty, so hunt and target turns roll against
        /// the same ability chances. Persona values with no case, such as Count, leave that persona
        /// field null.
        /// </summary>
        public void Init(
            AIPlayerLogic logic,
            Data.Game game,
            Data.GamePlayer player,
            EHuntPersona huntPersona,
            ETargetPersona targetPersona,
            AbilityPersona.EAbilityPersona abilityPersona,
            Data.GamePlayer.EState prefAbility)
        {
            m_Logic = logic;
            m_Game = game;
            m_Player = player;
            enemyCells = new List<Data.Cell>();
            m_Map = new ProbabilityMap(this);
            AIPlayerLogic.EAIDifficulty aiDiff = m_Logic.aiDiff;
            AbilityPersona persona = new AbilityPersona(abilityPersona, m_Logic, prefAbility);

            FENLEREN.Debugging.M.Log("AI.AIReasoning", "diff: " + aiDiff +
                " personas: " + huntPersona + "," + targetPersona + "," + abilityPersona + "," + prefAbility
                );
            switch (huntPersona)
            {
                case EHuntPersona.Methodical:
                    m_HuntPersona = new MethodicalHunter(this, persona, aiDiff);
                    break;
                case EHuntPersona.Unpredictable:
                    m_HuntPersona = new UnpredictableHunter(this, persona, aiDiff);
                    break;
                default:
                    break;
            }
            switch (targetPersona)
            {
                case ETargetPersona.Focused:
                    m_TargetPersona = new FocusedTargeter(this, persona, aiDiff);
                    break;
                case ETargetPersona.Scattergun:
                    m_TargetPersona = new ScattergunTargeter(this, persona, aiDiff);
                    break;
                case ETargetPersona.Unpredictable:
                    m_TargetPersona = new UnpredictableTargeter(this, persona, aiDiff);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the probability map on every call before a persona reads it. Unlike
        /// GetTargetCell, it does not drop cells of sunk ships, so the hunt-or-target choice here
        /// can still count them.
        /// </summary>
        public Data.GamePlayer.EState DeliberateAction()
        {
            FENLEREN.Debugging.M.Log("AI.AIReasoning", "DeliberateAction");
            m_Map.BuildProbabilityMap(null);

            if (enemyCells.Count == 0)
            {
                return m_HuntPersona.ChooseHuntAction();
            }
            else
            {
                return m_TargetPersona.ChooseTargetAction();
            }
        }

        /// <summary>
        /// Filtering first means a ship sunk since the last turn no longer holds the AI in target
        /// mode: once every enemy cell's ship is inactive, the list is empty and the hunt persona
        /// picks the cell.
        /// </summary>
        public Data.Cell GetTargetCell(Data.GamePlayer.EState state)
        {
            FENLEREN.Debugging.M.Log("AI.AIReasoning", "GTC enemy cells: " + enemyCells.Count);
            _FilterEnemyCells();
            if (enemyCells.Count == 0)
            {
                return m_HuntPersona.GetTargetCell(state);
            }
            else
            {
                return m_TargetPersona.GetTargetCell(state);
            }
        }

        /// <summary>
        /// Works in two passes, because removing inside the index loop would shift later entries
        /// past i. Each entry's ship must be non-null. Every copy of a duplicated sunk cell is
        /// collected, and each Remove takes out one copy, so all copies go.
        /// </summary>
        private void _FilterEnemyCells()
        {
            FENLEREN.Debugging.M.Log("AI.AIReasoning", "_FilterEnemyCells before: " + enemyCells.Count);
            int n = enemyCells.Count;

            //collect the cells of all sunk ships
            List<Cell> deathmarkedCells = new List<Cell>();
            for (int i = 0; i < n; ++i)
            {
                if (!enemyCells[i].ship.IsActive())
                {
                    deathmarkedCells.Add(enemyCells[i]);
                }
            }
            n = deathmarkedCells.Count;
            //remove them from enemy cells
            for (int i = 0; i < n; ++i)
            {
                enemyCells.Remove(deathmarkedCells[i]);
            }
            FENLEREN.Debugging.M.Log("AI.AIReasoning", "_FilterEnemyCells after: " + enemyCells.Count);
        }

        public Data.Cell GetHighestProbCell(out int highest)
        {
            FENLEREN.Debugging.M.Log("AI.AIReasoning", "GetHighestProbCell");
            return m_Map.GetHighestProbCell(out highest);
        }

        /// <summary>
        /// Checks all eight surrounding cells, diagonals included, and keeps those
        /// CellIsValidTarget accepts. Returns one of them at random, along with the whole list
        /// through allNeighbours.
        /// </summary>
        public Data.Cell GetAttackableNeighbour(Data.Cell target, out List<Data.Cell> allNeighbours)
        {
            int row = target.id.row;
            int col = target.id.col;

            Data.Grid grid = game.GetOpponentForPlayer(player.playerId).grid;
            List<Data.Cell> neighbors = new List<Data.Cell>();

            for (int r = -1; r < 2; ++r)
            {
                for (int c = -1; c < 2; ++c)
                {
                    if (!(r == 0 && c == 0))
                    {
                        Data.Cell morphCell = grid[row + r, col + c];
                        if (CellIsValidTarget(morphCell))
                        {
                            neighbors.Add(morphCell);
                        }
                    }
                }
            }

            int randIdx = UnityEngine.Random.Range(0, neighbors.Count);
            allNeighbours = neighbors;
            return neighbors[randIdx];
        }

        /// <summary>
        /// Accepts a non-null cell where IsAttackable(false, true) holds, unless some sonar that
        /// GridLogic finds within 1 of it has zero intact compartments within 1 of itself, which
        /// means that area was already shown empty. With no sonar nearby, or only sonars that found
        /// something, the cell is accepted.
        /// </summary>
        public bool CellIsValidTarget(Data.Cell c)
        {
            if (c != null && c.IsAttackable(false, true))
            {
                Data.Grid grid = game.GetOpponentForPlayer(player.playerId).grid;
                if (GridLogic.IsSonarNearby(grid, c.id, 1, out List<Cell> sonarCells))
                {
                    foreach (Data.Cell sc in sonarCells)
                    {
                        if (GridLogic.GetNumIntactCompartmentsNearLocation(grid, sc.id, 1, true) == 0)
                        {
                            //found a sonar that doesn't reveal any intact ships
                            return false;
                        }
                    }
                    return true;
                }
                return true;
            }
            return false;
        }
    }
}
