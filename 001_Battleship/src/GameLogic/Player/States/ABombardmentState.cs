/*
 * Runs a computer-controlled bombardment: each Update filters opponent cells to those where the
 * ability's pattern lies fully on the grid with at least one attackable cell, ranks them by the AI
 * reasoning probability map and launches the bombardment at the top one. Enter has to run first to
 * cache the grid, ability and pattern. Accept lets the action pick its own random targets around
 * m_CurrentLocation, executes it and exits, while m_Sonars persists across turns.
 */
using System.Collections.Generic;

using UnityEngine;

using FENLEREN.Debugging;

using Battleship.Data;


using Battleship.Data.Logic;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States {
  public class ABombardmentState : PlayerState {
    private Coord[] m_Pattern;
    private Ability m_Ability;
    private bool m_Exit;
    private Grid m_AttackGrid;
    private Coord m_CurrentLocation = new Coord(0, 0);
    private Dictionary<Cell, int> m_Sonars;

    public ABombardmentState(Game game, GamePlayer player) : base(game, player) {
      m_Sonars = new Dictionary<Cell, int>();
    }
    public override void Enter() {
      base.Enter();
      m_AttackGrid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
      m_Ability = m_Player.FindAbility(ActionBombardment.TYPE_ID);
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

    /// <summary>
    /// Builds a list of attackable coordinates in the area[0] by area[1] block from
    /// m_CurrentLocation, shuffles it and trims it to accuracy entries. For example, a 2x4 area
    /// with 5 attackable cells and accuracy 3 returns three random ones; when fewer than accuracy
    /// exist, all are returned.
    /// </summary>
    private Coord[] _GetRandomCellsFromLocation() {
      Grid attackGrid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;

      List<Coord> possibleCells = new List<Coord>();

      for (int i = 0; i < m_Ability.area[0]; i++) {
        for (int j = 0; j < m_Ability.area[1]; j++) {
          Coord attackCoord = new Coord(i, j) + m_CurrentLocation;
          if (attackGrid[attackCoord] != null && attackGrid[attackCoord].IsAttackable(false, true)) {
            possibleCells.Add(attackCoord);
          }
        }
      }

      Utils.Shuffle(possibleCells);
      if (possibleCells.Count > m_Ability.accuracy) {
        possibleCells = possibleCells.GetRange(0, m_Ability.accuracy);
      }
      return possibleCells.ToArray();
    }

    public override void Accept() {
      ActionBombardment action = new ActionBombardment(m_Player.playerId, m_Ability);

      // Rotation R0 keeps the area unrotated, and the action draws targets around the location
      // Update chose.
      action.GetRandomCellsFromLocation(m_Game, m_CurrentLocation, Coord.Rotation.R0);

      m_Game.ExecuteAction(action);
      Exit();
    }

    public override void Cancel() {
      Exit();
    }
    /// <summary>
    /// One call is enough: with _DoBomb always true it either fires or logs and aborts, then
    /// returns the now-set m_Exit.
    /// </summary>
    public override bool Update() {
      Cell bombedCell;
      if (_DoBomb(out bombedCell)) {
        if (bombedCell != null) {
          m_CurrentLocation = bombedCell.id;
          Accept();
        } else {
          M.Log("AI.ABombardmentState", "AI didn't find acceptable bombardment position. Aborting move.");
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
      return "Bombardment: Select an area to attack";
    }

    private bool _DoBomb(out Cell cell) {
      cell = _GetBombCell();
      return true;
    }

    /// <summary>
    /// Indexes outside the map count as 0, and positive values increase validCells.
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
    /// The score is the sum over the 2x2 block at [h, w]; for example 1, 2, 3, 0 sums to 6 and,
    /// with three positive cells, survives applyMinValid.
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
    private Cell _GetBombCellFromMap(GamePlayer aiplayer, List<Cell> possible) {
      M.Log("AI.ABombardmentState", "_GetBombCellFromMap. possible: " + possible.Count);
      AIPlayerLogic logic = aiplayer.Logic as AIPlayerLogic;
      int[,] map = logic.reasoning.probMap;

      int max = 0;

      Cell cc = null;

      int len = possible.Count;

      // Only candidate lists larger than four require three positive cells per block.
      bool applyMinValid = (possible.Count > 4);

      for (int i = 0; i < len; i++) {
        Cell c = possible[i];

        int w = c.id.y;
        int h = c.id.x;
        // c.id.y becomes the first map index and c.id.x the second.
        int val = _CellBombValue(w, h, map, applyMinValid);
        // Later candidates win ties, so with all-zero scores the last one is chosen; negative
        // scores can never be chosen.
        if (val >= max) {
          cc = c;
          max = val;
        }
      }

      M.Log("AI.ABombardmentState", "_GetBombCellFromMap. chosen: " + cc);
      return cc;
    }

    private Cell _GetBombCell() {
      Cell[] cellList = m_AttackGrid.cellList;

      List<Cell> possible = HasValidBombardmentLocation(m_Game, m_Player, m_Pattern, cellList);
      if (possible.Count > 0) {
        return _GetBombCellFromMap(m_Player, possible);
      }
      return null;
    }

    /// <summary>
    /// Gathers every cell in cellList that is a valid bombardment location; an empty list means
    /// none exists.
    /// </summary>
    public static List<Cell> HasValidBombardmentLocation(Game game, GamePlayer player, Coord[] pattern, Cell[] cellList) {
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

    /// <summary>
    /// True if some neighbour of c is a probe whose sonar is still active according to
    /// _HasActiveSonar.
    /// </summary>
    private bool _HasValidSonarCloseBy(Cell c) {
      foreach (Cell neighbour in GridLogic.CellNeighbours(c, true)) {
        if (_HasActiveSonar(neighbour)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// True if an attackable neighbour holds a known ship that is not sunk.
    /// </summary>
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
    /// For probe cells, the intact count within sonar range is cached on first sight and afterwards
    /// only lowered, never raised. The probe counts as active only while both the cached and
    /// current counts exceed 0, and non-probe cells return false.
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
