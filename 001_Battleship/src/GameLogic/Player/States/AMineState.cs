/*
 * Places a mine for a computer-controlled player on its own grid. Update chooses a random empty,
 * unattacked cell, preferring cells whose neighbours each have intact compartments nearby, and
 * Accept executes the mine there. Exit clears the selection, and the static HasViableMineCells
 * offers a separate check that some valid cell lies next to a probe.
 */
using System.Collections.Generic;

using UnityEngine;
using FENLEREN.Debugging;

using Battleship.Data;
using Battleship.Data.Logic;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States {
  public class AMineState : PlayerState {
    private Cell m_SelectedCell;
    private bool m_Exit;

    public AMineState(Game game, GamePlayer player) : base(game, player) {
    }

    public override void Enter() {
      base.Enter();
      M.Log("AI.AMineState", "Enter");
      m_Exit = false;
    }

    /// <summary>
    /// Only UNATTACKED cells with no ship can take a mine.
    /// </summary>
    private static bool _IsValidCell(Cell cell) {
      return cell.state == Cell.State.UNATTACKED
        && cell.ship == null;
    }

    private bool _DoMine() {
      return true;
    }

    private void _GetMineCell() {
      M.Log("AI.AMineState", "_GetMineCell");
      Cell[] cellList = m_Player.grid.cellList;
      int size = cellList.Length;

      List<Cell> possible = new List<Cell>();
      for (int i = 0; i < size; i++) {
        Cell c = cellList[i];

        if (_IsValidCell(c)) {
          possible.Add(c);
        }
      }

      // Filtering is tried only with two or more candidates; a single candidate goes straight to
      // the random fallback.
      if (possible.Count > 1) {
        List<Cell> goodPossibleCells = FilterPossibleMineCells(possible);

        if (goodPossibleCells.Count > 0) {
          // Random.Range with int bounds excludes the upper bound, so any index from 0 to Count-1
          // can come out.
          m_SelectedCell = goodPossibleCells[Random.Range(0, goodPossibleCells.Count)];
        }

      }

      // m_SelectedCell is cleared only in Exit, so after a failed execution an earlier choice
      // stays unless the filtered pick replaced it.
      if (m_SelectedCell == null && possible.Count > 0) {
        m_SelectedCell = possible[Random.Range(0, possible.Count)];
      }

      if (m_SelectedCell != null) {
        M.Log("AI.AMineState", "selectedCell " + m_SelectedCell.id);
      } else {
        M.LogWarning("AI.AMineState", "selectedCell is null!");
      }
    }

    // Yucky.
    private List<Cell> FilterPossibleMineCells(List<Cell> cells) {
      List<Cell> goodCells = new List<Cell>();
      foreach (Cell c in cells) {
        bool snugger = true;

        foreach (Cell neighbour in GridLogic.CellNeighbours(c, true)) {
          if (GridLogic.GetNumIntactCompartmentsNearLocation(m_Player.grid, neighbour.id, 1, false) == 0) {
            snugger = false;
          }
        }

        if (snugger) {
          goodCells.Add(c);
        }
      }

      return goodCells;
    }

    public override bool Update() {
      // The m_Exit check stops any further mine after success.
      if (!m_Exit && _DoMine()) {
        _GetMineCell();
        Accept();
      }
      return m_Exit;
    }

    public override void Accept() {
      // With no valid cell on the grid, the state simply ends without an action.
      if (m_SelectedCell == null) {
        Exit();
        return;
      }
      M.Log("AI.AMineState", "Executing mine");
      Ability a = m_Player.FindAbility(ActionMine.TYPE_ID);
      ActionMine mine = new ActionMine(m_Player.playerId, a, m_SelectedCell.id);
      if (m_Game.ExecuteAction(mine) == EActionErrorCode.None) {
        M.Log("AI.AMineState", "exiting mine state");
        Exit();
      }
    }

    public override void Cancel() {
      Exit();
    }

    public override bool IsAcceptAvailable() {
      return m_SelectedCell != null;
    }

    /// <summary>
    /// Returns true as soon as any empty, unattacked cell has a PROBE cell within range 1.
    /// </summary>
    public static bool HasViableMineCells(Grid grid) {
      Cell[] cellList = grid.cellList;
      int size = cellList.Length;

      for (int i = 0; i < size; i++) {
        Cell c = cellList[i];

        if (!_IsValidCell(c)) {
          continue;
        }

        if (GridLogic.GetNumCellsNearLocation(grid, c.id, Cell.State.PROBE, 1) > 0) {
          return true;
        }
      }

      return false;
    }

    public override bool IsCancelAvailable() {
      return true;
    }

    public override bool ShowOwnGrid() {
      return false;
    }

    public override void Exit() {
      m_SelectedCell = null;
      m_Exit = true;
    }


    public override string GetInstructions() {
      return "Mine: Pick an empty cell on your own grid. If your opponent hits it, he receives 2 random attacks on his grid.";
    }
  }
}
