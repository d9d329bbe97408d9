/*
 * Selects and executes a computer-controlled corvus attack on the opponent's hit cells. Enter caps
 * the attack count at the opponent's hit compartments and sizes the selection. Update then picks
 * eligible hit cells in grid order, and Accept aims one attack at a random attackable cell next to
 * each. The state exits only once ExecuteAction succeeds or Cancel runs.
 */
using System.Collections.Generic;

using UnityEngine;

using FENLEREN.Debugging;

using Battleship.Data;
using Battleship.Data.Logic;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States {
  public class ACorvusState : PlayerState {
    private Cell[] m_SelectedCells;
    private int m_NumAttacks;
    private bool m_Exit;

    public ACorvusState(Game game, GamePlayer player) : base(game, player) {
    }

    public override void Enter() {
      base.Enter();
      m_Exit = false;
      Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
      // FindAbility is dereferenced directly, so Enter needs the player to own the corvus ability.
      m_NumAttacks = m_Player.FindAbility(ActionCorvus.TYPE_ID).accuracy;

      // Clamp to maximum number of targets.
      if (m_NumAttacks > m_Game.GetOpponentForPlayer(m_Player.playerId).GetNumHitCompartments()) {
        // With accuracy 3 and 2 hit compartments, two attacks remain.
        m_NumAttacks = m_Game.GetOpponentForPlayer(m_Player.playerId).GetNumHitCompartments();
      }
      m_SelectedCells = new Cell[m_NumAttacks];

    }

    public override bool Update() {
      if(_DoCorvus()) {
        // The result can be shorter than m_NumAttacks when fewer cells qualify, and it replaces
        // the array allocated in Enter.
        m_SelectedCells = _GetCorvusCells();
        Accept();
      }
      return m_Exit;
    }

    private bool _DoCorvus() {
      return true;
    }

    /// <summary>
    /// The opponent's valid hit cells, at most m_NumAttacks of them; duplicates are skipped.
    /// </summary>
    private Cell[] _GetCorvusCells() {
      List<Cell> selectedCells = new List<Cell>();
      
      foreach (Cell c in m_Game.GetOpponentForPlayer(m_Player.playerId).grid.cellList) {
        if(selectedCells.Count < m_NumAttacks && _IsValidCell(c) && !selectedCells.Contains(c)) {
          selectedCells.Add(c);
        }
      }

      return selectedCells.ToArray();
    }

    public override void Accept() {
      Coord[] cells = new Coord[m_SelectedCells.Length];
      for (int i = 0; i < cells.Length; i++) {
        // Randomize the attack so it doesn't all go to the exact same position.
        Cell cell = GridLogic.GetRandomAttackableCellNearCell(m_SelectedCells[i], 1);
        cells[i] = cell.id;
      }

      Ability corvusAbility = m_Player.FindAbility(ActionCorvus.TYPE_ID);
      ActionCorvus corvus = new ActionCorvus(m_Player.playerId, corvusAbility, cells);
      // If execution fails m_Exit stays false, so the next Update picks cells and tries again.
      if (m_Game.ExecuteAction(corvus) == EActionErrorCode.None) {
        Exit();
      }

    }

    /// <summary>
    /// IsAcceptAvailable relies on this check, and an empty selection counts as fully selected.
    /// </summary>
    private bool AllCellsSelected() {
      for (int i = 0; i < m_SelectedCells.Length; i++) {
        if (m_SelectedCells[i] == null) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// A HIT cell qualifies unless GridLogic reports it enclosed by unattackable cells within range
    /// 1.
    /// </summary>
    private bool _IsValidCell(Cell cell) {
      return cell.state == Cell.State.HIT
        && !GridLogic.CellIsEnclosedByUnattackableCells(cell, 1);
    }

    public override bool IsAcceptAvailable() {
      return AllCellsSelected() && !m_Exit;
    }

    public override bool IsCancelAvailable() {
      return true;
    }

    public override void Cancel() {
      Exit();
    }

    public override void Exit() {

      for (int i = 0; i < m_SelectedCells.Length; i++) {
        m_SelectedCells[i] = null;
      }
      
      m_Exit = true;
    }

    public override string GetInstructions() {
      return "Corvus: Pick " + m_NumAttacks + " hit cells. Legionaries will attack one random cell per selected target.";
    }
  }
}
