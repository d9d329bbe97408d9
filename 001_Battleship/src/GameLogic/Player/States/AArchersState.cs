/*
 * Picks and fires a computer-controlled archers attack: each Update scans every opponent cell,
 * keeps those where the ability's pattern fits, scores them from the AI reasoning probability map
 * and attacks the best one. Enter must run first, as it caches the attack grid, ability and
 * pattern the scan uses. Accept executes the archers action at the chosen location, and Exit marks
 * the state done and resets that location.
 */
using System.Collections.Generic;

using UnityEngine;

using FENLEREN.Debugging;

using Battleship.Data;


using Battleship.Data.Logic;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States {
  public class AArchersState : PlayerState {
    private Coord[] m_Pattern;
    private Ability m_Ability;
    private bool m_Exit;
    private Grid m_AttackGrid;
    private Coord m_CurrentLocation = new Coord(0, 0);
    /// <summary>
    /// Lowest intact-compartment count seen per probe cell; filled by _HasActiveSonar and never
    /// cleared by Enter or Exit.
    /// </summary>
    private Dictionary<Cell, int> m_Sonars;
    private GamePlayer m_AIPlayer;

    public AArchersState(Game game, GamePlayer player) : base(game, player) {
      m_AIPlayer = player;
      m_Sonars = new Dictionary<Cell, int>();
    }
    public override void Enter() {
      base.Enter();
      m_AttackGrid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
      m_Ability = m_Player.FindAbility(ActionArchers.TYPE_ID);
      // Without the ability, m_Pattern keeps its earlier value, which is null on first entry.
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
      return validCells >= pattern.Length - 1;
    }
    public override bool IsAcceptAvailable() {
      return true;
    }

    public override bool IsCancelAvailable() {
      return true;
    }

    /// <summary>
    /// Returns up to accuracy shuffled attackable coordinates from the area[0] by area[1] rectangle
    /// at m_CurrentLocation; a 3x3 area with 7 attackable cells and accuracy 4 yields four.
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
      ActionArchers action = new ActionArchers(m_Player.playerId, m_Ability);

      // The action picks its own targets around m_CurrentLocation, which Update must set first.
      action.GetRandomCellsFromLocation(m_Game, m_CurrentLocation, Coord.Rotation.R0);

      m_Game.ExecuteAction(action);
      Exit();
    }

    public override void Cancel() {
      Exit();
    }
    /// <summary>
    /// _DoBomb always returns true, so each call either attacks or aborts. Both paths call Exit, so
    /// the result is true after one Update.
    /// </summary>
    public override bool Update() {
      Cell bombedCell;
      if (_DoBomb(out bombedCell)) {
        if (bombedCell != null) {
          m_CurrentLocation = bombedCell.id;
          Accept();
        } else {
          M.Log("AI.AArchersState", "AI didn't find acceptable archers position. Aborting move.");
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
      return "Archers: Select an area to attack";
    }

    private bool _DoBomb(out Cell cell) {
      cell = _GetBombCell();
      return true;
    }

    /// <summary>
    /// Out-of-range indexes read as 0, and a positive value bumps validCells.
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
    /// Sums the 2x2 block whose top-left is [h, w]. With applyMinValid and at most two positive
    /// values it scores 0, so 5, 3, 0, 0 scores 8 without the rule and 0 with it.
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
    private Cell _GetBombCellFromMap(List<Cell> possible) {
      M.Log("AI.AArchersState", "_GetBombCellFromMap. possible: " + possible.Count);
      AIPlayerLogic logic = m_AIPlayer.Logic as AIPlayerLogic;
      int[,] map = logic.reasoning.probMap;

      int max = 0;

      Cell cc = null;

      int len = possible.Count;

      bool applyMinValid = (possible.Count > 4);

      for (int i = 0; i < len; i++) {
        Cell c = possible[i];

        int w = c.id.y;
        int h = c.id.x;
        // The map is read at [id.y, id.x], with rows first.
        int val = _CellBombValue(w, h, map, applyMinValid);
        // With >= and max starting at 0, ties go to the later candidate, all-zero scores pick the
        // last one, and negative scores are never picked.
        if (val >= max) {
          cc = c;
          max = val;
        }
      }

      M.Log("AI.AArchersState", "_GetBombCellFromMap. chosen: " + cc);
      return cc;
    }

    public static bool HasValidArchersLocation(Game game, GamePlayer player, Coord[] pattern, Cell[] cellList) {
      int size = cellList.Length;
      List<Cell> possible = new List<Cell>();
      for (int i = 0; i < size; i++) {
        Cell c = cellList[i];

        if (_IsValidLocation(game, player, pattern, c.id)) {
          possible.Add(c);
        }
      }
      return possible.Count > 0;
    }

    /// <summary>
    /// Returns null when no cell fits the pattern, so Update logs and aborts.
    /// </summary>
    private Cell _GetBombCell() {
      Cell[] cellList = m_AttackGrid.cellList;
      int size = cellList.Length;

      List<Cell> possible = new List<Cell>();
      for (int i = 0; i < size; i++) {
        Cell c = cellList[i];

        if (_IsValidLocation(m_Game, m_Player, m_Pattern, c.id)) {
          possible.Add(c);
        }
      }

      if (possible.Count > 0) {
        return _GetBombCellFromMap(possible);
      }
      return null;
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
    /// For a probe cell, caches the first intact-compartment count within sonar range and
    /// afterwards keeps the minimum. It counts as active only while the cached and current counts
    /// are both positive, so a sonar that once read 0 stays inactive.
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
