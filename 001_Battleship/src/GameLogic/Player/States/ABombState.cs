/*
 * Chooses and executes a computer-controlled bomb: each Update collects opponent cells where the
 * ability's pattern fits with at least one attackable cell, scores them against the AI reasoning
 * probability map and bombs the highest-scoring one. Enter caches the grid, ability and pattern,
 * so it has to run before Update. Accept executes the bomb at m_CurrentLocation and always exits,
 * while the sonar cache lives for the whole instance.
 */
using System.Collections.Generic;

using UnityEngine;

using FENLEREN.Debugging;

using Battleship.Data;


using Battleship.Data.Logic;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States {
  public class ABombState : PlayerState {
    private Coord[] m_Pattern;
    private Ability m_Ability;
    private bool m_Exit;
    private Grid m_AttackGrid;
    private Coord m_CurrentLocation = new Coord(0, 0);
    private Dictionary<Cell, int> m_Sonars;

    public ABombState(Game game, GamePlayer player) : base(game, player) {
      m_Sonars = new Dictionary<Cell, int>();
    }
    public override void Enter() {
      base.Enter();
      m_AttackGrid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
      m_Ability = m_Player.FindAbility(ActionBomb.TYPE_ID);
      if (m_Ability != null) {
        m_Pattern = Utils.CreatePatternFromAbility(m_Ability);
      }
      m_Exit = false;

    }

    ///////////
    // ai methods
    ///////////
    private static bool _IsValidLocation(Game game, GamePlayer player, Coord[] pattern, Coord coord) {
      Grid attackGrid = game.GetOpponentForPlayer(player.playerId).grid;
      int validCells = 0;
      for (int i = 0; i < pattern.Length; i++) {
        Cell cell = attackGrid[coord + pattern[i]];
        if (cell == null) {
          return false;
        }

        if (cell.IsAttackable(false, true)) {
          validCells++;
        }
      }
      return validCells > 0;
    }
    public override bool IsAcceptAvailable() {
      return true;
    }

    public override bool IsCancelAvailable() {
      return true;
    }

    public override void Accept() {
      // The bomb is aimed by passing m_CurrentLocation, which Update set from the chosen cell.
      ActionBomb action = new ActionBomb(m_Player.playerId, m_Ability, m_CurrentLocation);
      m_Game.ExecuteAction(action);
      // Exit runs whatever ExecuteAction returns, so a failed bomb still ends the state.
      Exit();
    }

    public override void Cancel() {
      Exit();
    }
    /// <summary>
    /// Because _DoBomb always returns true, one call either bombs or aborts, and m_Exit is true on
    /// return.
    /// </summary>
    public override bool Update() {
      Cell bombedCell;
      if (_DoBomb(out bombedCell)) {
        if (bombedCell != null) {
          m_CurrentLocation = bombedCell.id;
          Accept();
        } else {
          M.Log("AI.BombState", "AI didn't find acceptable bomb position. Aborting move.");
          Exit();
        }
      }
      return m_Exit;
    }

    public override void Exit() {
      m_Exit = true;
      m_CurrentLocation = new Coord(0, 0);
    }

    public override string GetInstructions() {
      return "Bomb: Select an area to attack";
    }

    private bool _DoBomb(out Cell cell) {
      cell = _GetBombCell();
      return true;
    }

    /// <summary>
    /// Reads map[h, w], using 0 outside the map, and counts positive values in validCells.
    /// </summary>
    private int _CellMapValue(int h, int w, int[,] map, ref int validCells) {
      int val = 0;
      int height = map.GetLength(0);
      int width = map.GetLength(1);
      if (h >= 0 && h < height && w >= 0 && w < width) {
        val = map[h, w];
      }

      if (val > 0) {
        validCells++;
      }

      return val;
    }

    /// <summary>
    /// Adds the four values of the 2x2 block from [h, w] to [h+1, w+1]. When applyMinValid holds
    /// and two or fewer are positive, the sum becomes 0; for example 4, 0, 0, 2 gives 0.
    /// </summary>
    private int _CellBombValue(int h, int w, int[,] map, bool applyMinValid) {
      int validCells = 0;
      int sumValue = _CellMapValue(h, w, map, ref validCells);

      sumValue += _CellMapValue(h, w + 1, map, ref validCells);
      sumValue += _CellMapValue(h + 1, w, map, ref validCells);
      sumValue += _CellMapValue(h + 1, w + 1, map, ref validCells);

      if (validCells <= 2 & applyMinValid) {
        sumValue = 0;
      }

      return sumValue;
    }
    private Cell _GetBombCellFromMap(GamePlayer player, List<Cell> possible) {
      M.Log("AI.ABombState", "_GetBombCellFromMap. possible: " + possible.Count);
      AIPlayerLogic logic = player.Logic as AIPlayerLogic;
      int[,] map = logic.reasoning.probMap;

      int max = 0;

      Cell cc = null;

      int len = possible.Count;

      // The minimum-positive rule is used only with more than four candidates.
      bool applyMinValid = (possible.Count > 4);

      for (int i = 0; i < len; i++) {
        Cell c = possible[i];

        int w = c.id.y;
        int h = c.id.x;
        // Arguments go in as (id.y, id.x), so map rows follow y.
        int val = _CellBombValue(w, h, map, applyMinValid);
        // Ties favour the later candidate. If every score is 0 the last candidate wins, and
        // negative scores never replace the initial null.
        if (val >= max) {
          cc = c;
          max = val;
        }
      }

      M.Log("AI.ABombState", "_GetBombCellFromMap. chosen: " + cc);
      return cc;
    }

    private Cell _GetBombCell() {
      Cell[] cellList = m_AttackGrid.cellList;

      List<Cell> possible = HasValidBombLocation(m_Game, m_Player, m_Pattern, cellList);
      if (possible.Count > 0) {
        return _GetBombCellFromMap(m_Player, possible);
      }
      return null;
    }

    /// <summary>
    /// Returns every cell of cellList whose id passes _IsValidLocation, or an empty list when none
    /// does; _GetBombCell uses it as the candidate list.
    /// </summary>
    public static List<Cell> HasValidBombLocation(Game game, GamePlayer player, Coord[] pattern, Cell[] cellList) {
      int size = cellList.Length;

      List<Cell> possible = new List<Cell>();
      for (int i = 0; i < size; i++) {
        Cell c = cellList[i];

        if (_IsValidLocation(game, player, pattern, c.id)) {
          possible.Add(c);
        }
      }

      return possible;
    }

    private bool _HasValidSonarCloseBy(Cell c) {
      foreach (Cell neighbour in GridLogic.CellNeighbours(c, true)) {
        if (_HasActiveSonar(neighbour)) {
          return true;
        }
      }
      return false;
    }

    private bool _HasKnownShipCloseBy(Cell c) {
      foreach (Cell neighbour in GridLogic.CellNeighbours(c, true)) {
        if (neighbour.IsAttackable(false, true)
          && GridLogic.HasKnownButUnsunkShip(neighbour)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Caches the first intact count per probe and then keeps the smaller value. It returns true
    /// only when the cached and current counts are both above 0, so a probe cell stays active only
    /// until a count of 0 is seen.
    /// </summary>
    private bool _HasActiveSonar(Cell cell) {
      if (cell.state == Cell.State.PROBE) {
        int intact = GridLogic
          .GetNumIntactCompartmentsNearLocation(
            m_AttackGrid, cell.id, ActionSonar.Range, true);

        if (!m_Sonars.ContainsKey(cell)) {
          m_Sonars.Add(cell, intact);
          return intact > 0;
        } else {
          int old = m_Sonars[cell];
          if (intact < old) {
            m_Sonars[cell] = intact;
          }
          return old > 0 && intact > 0;
        }
      } else {
        // never a new sonar, but might still be old one
        return false;
      }
    }
  }
}
