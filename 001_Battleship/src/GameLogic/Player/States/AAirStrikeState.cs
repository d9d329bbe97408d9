/*
 * Drives an AI player's air strike, which targets a whole row or column of the opponent's grid.
 * Each Update picks a line: at random from the reasoning's empty rows and columns on Easy, or
 * otherwise the row or column with the higher potential. It takes the first attackable cell in
 * that line, stores the normalised coordinate along with the chosen orientation, and calls Accept
 * to run ActionAirStrike. A successful action exits the state, Update returns m_Exit, and Enter
 * clears that flag for the next use.
 */
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Prototyping;
using Battleship.UI.MenuSystem;
using FENLEREN.Debugging;
using UnityEngine;

namespace Battleship.GameLogic.Player.States {
    public class AAirStrikeState : PlayerState {
        private Cell m_SelectedCell;
        private Coord m_CurrentCoord;
        /// <summary>
        /// Set by Exit and cleared by Enter. Update returns it, and IsAcceptAvailable refuses while
        /// it is set.
        /// </summary>
        private bool m_Exit;

        /// <summary>
        /// true targets a row and false a column; the choose methods overwrite it each time they
        /// pick a line.
        /// </summary>
        private bool m_Horizontal = true;
        private int axis { get { return m_Horizontal ? 0 : 1; } }

        public AAirStrikeState(Game game, GamePlayer player) : base(game, player) {}

        /// <summary>
        /// Keeps only the coordinate that identifies the line: horizontal zeroes x, so (4, 7)
        /// becomes (0, 7), and vertical zeroes y, so it becomes (4, 0).
        /// </summary>
        private Coord NormalizeCoord(Coord coord, bool horizontal) {
            if (horizontal) {
                return new Coord(0, coord.y);
            }
            else {
                return new Coord(coord.x, 0);
            }
        }

        private Coord[] GetPattern() {
            Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            Coord[] pattern = new Coord[Mathf.Max(grid.bounds.w, grid.bounds.h)];

            for (int i = 0; i < pattern.Length; ++i) {
                pattern[i] = NormalizeCoord(new Coord(i, i), !m_Horizontal);
            }

            return pattern;
        }

        /// <summary>
        /// Builds a line's start coordinate from a single index, placing it in y when horizontal
        /// and in x otherwise.
        /// </summary>
        private Coord NormalizeCoord(int position, bool horizontal) {
            if (horizontal) {
                return new Coord(0, position);
            }

            return new Coord(position, 0);
        }

        public override void Enter() {
            base.Enter();

            M.Log("AI.AirStrikeState", "Enter");

            m_Exit = false;

            GetPattern();
        }

        private bool _IsValidLocation(Coord coord) {
            return true;
        }

        /// <summary>
        /// Each call selects a line again. If the action fails, the state stays entered, and the
        /// next Update chooses anew.
        /// </summary>
        public override bool Update() {
            if (_DoAirStrike()) {
                _GetAirStrikeCell();

                // Accept is attempted only when a cell was found, because the line scans can
                // return null.
                if (m_SelectedCell != null) {
                    Accept();
                 }
            }

            return m_Exit;
        }

        private void _GetAirStrikeCell() {
            m_SelectedCell = null;
            bool lastExist = false;

            while (!lastExist) {
                m_SelectedCell = _ChooseNewAirStrikeCell();

                lastExist = _IsValidLocation(NormalizeCoord(m_SelectedCell.id, m_Horizontal));
            }

            m_CurrentCoord = NormalizeCoord(m_SelectedCell.id, m_Horizontal);
        }

        /// <summary>
        /// Only Easy uses the random choice; every other difficulty uses the hard-mode choice. This
        /// player's Logic must be an AIPlayerLogic.
        /// </summary>
        private Cell _ChooseNewAirStrikeCell() {
            AIPlayerLogic.EAIDifficulty aiDifficulty = (m_Player.Logic as AIPlayerLogic).aiDiff;
            if (aiDifficulty == AIPlayerLogic.EAIDifficulty.Easy) {
                return _ChooseEasyModeCell();
            }
            else {
                return _ChooseHardModeCell();
            }
        }

        private Cell _ChooseEasyModeCell() {
            AIPlayerLogic aiLogic = m_Player.Logic as AIPlayerLogic;
            Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;

            List<KeyValuePair<int, int>> emptyRows, emptyCols;
            Cell chosenCell;
            aiLogic.reasoning.GetSortedEmptyLines(out emptyRows, out emptyCols);

            // Random.Range with int bounds excludes the upper bound, so this gives 0 or 1 and
            // picks a row or a column with equal odds.
            int index = Random.Range(0, 2);
            bool reverse = false;
            if (index == 0) {
                // hoz
                m_Horizontal = true;
                index = Random.Range(0, emptyRows.Count);
                // Each entry's Key is a line index, and the entry is drawn uniformly from the
                // list.
                int row = emptyRows[index].Key;
                chosenCell = _GetFirstValidRowElem(row, reverse, grid);
                return chosenCell;
            }
            else {
                // vert
                m_Horizontal = false;
                index = Random.Range(0, emptyCols.Count);
                int col = emptyCols[index].Key;
                chosenCell = _GetFirstValidColElem(col, reverse, grid);
                return chosenCell;
            }
        }

        private Cell _ChooseHardModeCell() {
            Cell chosenCell = null;
            AIPlayerLogic aiLogic = m_Player.Logic as AIPlayerLogic;

            int colPotential;
            bool reverse = false;
            // Each call returns the best line and, through the out value, a potential; the two
            // potentials are compared below.
            int mostValuableRow = aiLogic.reasoning.GetMostValuableRow(reverse, true, out colPotential);
            int rowPotential;
            int mostValuableCol = aiLogic.reasoning.GetMostValuableCol(reverse, true, out rowPotential);
            Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;

            // A row wins only when strictly better: with colPotential 3 and rowPotential 3, the
            // column is chosen.
            if (colPotential > rowPotential) {
                m_Horizontal = true;
                chosenCell = _GetFirstValidRowElem(mostValuableRow, reverse, grid);
            }
            else {
                m_Horizontal = false;
                chosenCell = _GetFirstValidColElem(mostValuableCol, reverse, grid);
            }

            return chosenCell;
        }

        /// <summary>
        /// Returns the first cell that IsAttackable(false, true) accepts; if none does, the last
        /// cell visited is returned instead.
        /// </summary>
        private Cell _GetFirstValidRowElem(int row, bool reverse, Grid grid) {
            Cell elem = null;
            int cellCount = grid.bounds.h;
            for (int i = 0; i < cellCount; ++i) {
                elem =  grid[row, i];
                if (elem != null && elem.IsAttackable(false, true)) {
                    return elem;
                }
            }
            return elem;
        }

        /// <summary>
        /// Works like the row scan but walks down the column, returning the last visited cell when
        /// no cell is attackable.
        /// </summary>
        private Cell _GetFirstValidColElem(int col, bool reverse, Grid grid) {
            Cell elem = null;
            int cellCount = grid.bounds.w;
            for (int i = 0; i < cellCount; ++i) {
                int row = reverse ? cellCount - 1 - i : i;
                elem =  grid[row, col];
                if (elem != null && elem.IsAttackable(false, true)) {
                    return elem;
                }
            }
            return elem;
        }

        private bool _DoAirStrike() {
            return true;
        }

        /// <summary>
        /// The state exits only when the game returns EActionErrorCode.None; otherwise it stays
        /// entered.
        /// </summary>
        public override void Accept() {
            Ability ability = m_Player.FindAbility(ActionAirStrike.TYPE_ID);
            ActionAirStrike action = new ActionAirStrike(m_Player.playerId, ability, m_CurrentCoord, m_Horizontal);
            if (m_Game.ExecuteAction(action, true, false) == EActionErrorCode.None) {
                Exit();
            }
        }

        public override bool IsAcceptAvailable() {
            return !m_Exit && _IsValidLocation(m_CurrentCoord);
        }

        /// <summary>
        /// Cancel is always allowed and simply exits without acting.
        /// </summary>
        public override bool IsCancelAvailable() {
            return true;
        }

        public override void Cancel() {
            Exit();
        }

        private void _Rotate() {
            Exit();
            m_Horizontal = !m_Horizontal;
            Enter();
        }

        /// <summary>
        /// Clears the selection, resets the coordinate to (0, 0) and marks the state finished,
        /// which makes IsAcceptAvailable return false.
        /// </summary>
        public override void Exit() {
            m_SelectedCell = null;
            m_CurrentCoord = new Coord(0, 0);
            m_Exit = true;
        }

        public override string GetInstructions() {
            return "Air strike: Select an entire row or column to attack";
        }
    }
}
