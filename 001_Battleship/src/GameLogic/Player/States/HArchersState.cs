/*
 * Lets a player choose a target cell on the opponent's grid for the archers ability and fire it.
 * Enter builds the pattern from the ability and creates a preview attachment. It then scans for
 * the first attackable cell and draws the preview at that cell plus _CenterShiftCoord. Update
 * moves m_CurrentLocation only onto cells that exist and are attackable; only the pointed cell is
 * tested, not the whole area. Accept adds the same shift before the action picks its cells, so the
 * preview and the attack use one location, and Exit resets location and rotation and drops the
 * preview.
 */
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Audio;
using Battleship.Data.Action;
using FENLEREN.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using Battleship.View.Grid;

namespace Battleship.GameLogic.Player.States
{
    public class HArchersState : PlayerState
    {
        /// <summary>
        /// Pattern offsets built from the ability in Enter. _CenterShiftCoord reads its first and
        /// middle entries, so it must not be empty.
        /// </summary>
        private Coord[] m_Pattern;
        private Ability m_Ability;
        private IGridView m_GridView;
        /// <summary>
        /// Preview on the opponent's grid view, drawn at m_CurrentLocation plus the center shift.
        /// It is null after Exit.
        /// </summary>
        private IGridCellGroupAttachment m_PreviewBomb;
        /// <summary>
        /// The pointed, attackable cell, not the shifted preview location. Exit resets it to (0,0)
        /// so the next Enter scans from the first cell.
        /// </summary>
        private Coord m_CurrentLocation = new Coord(0, 0);
        private bool m_Exit = false;
        private bool m_IsPointerActive = false;
        /// <summary>
        /// Set true in Enter and never cleared in this class, so acceptance depends on m_Exit
        /// alone.
        /// </summary>
        private bool m_CanFire = true;
        /// <summary>
        /// Stays R0 in this class. It is passed to the preview and to the action, and Exit resets
        /// it.
        /// </summary>
        private Coord.Rotation m_Rotation = Coord.Rotation.R0;
        private int axis { get => m_Rotation == Coord.Rotation.R0 || m_Rotation == Coord.Rotation.R180 ? 0 : 1; }
        private int m_StartPatternIdx = 0;
        private IGridCellGroupAttachment m_Highlights;

        public HArchersState(Data.Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            // m_Pattern is rebuilt only when the player has the ability.
            m_Ability = m_Player.FindAbility(ActionArchers.TYPE_ID);
            if (m_Ability != null)
            {
                m_Pattern = Utils.CreatePatternFromAbility(m_Ability);
            }

            m_Exit = false;
            m_IsPointerActive = false;

            m_GridView = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;
            bool isOpponent = m_Player.playerId == m_Game.GetLocalPlayer().playerId;
            // The preview is created at the old location before the scan, then moved once the scan
            // has settled.
            m_PreviewBomb = m_GridView.attachmentFactory.CreateArchersPreview(m_Pattern, m_CurrentLocation, m_Rotation, isOpponent);

            _FindValidLocation();
            m_PreviewBomb.SetLocation(m_CurrentLocation + _CenterShiftCoord());
            
            m_CanFire = true;
        }

        /// <summary>
        /// Scans left to right, wrapping to the next row past the right edge, until an attackable
        /// cell is found, once more from the top past the last row; with no attackable cell left it
        /// falls back to the first cell.
        /// </summary>
        private void _FindValidLocation()
        {
            // Set on the first pass beyond the last row. A second pass ends the scan at (0,0).
            bool wrapped = false;
            while (!_IsValidLocation(m_CurrentLocation))
            {
                Data.Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
                if (m_CurrentLocation.y >= grid.bounds.h)
                {
                    // Past the last row the scan starts once more from the top.
                    m_CurrentLocation = new Coord(0, 0);
                    if (wrapped)
                        return;
                    wrapped = true;
                    continue;
                }
                m_CurrentLocation += new Coord(1, 0);
                // Only a missing cell at or beyond the right edge starts the next row; a missing
                // cell inside the row is stepped over. Example: on width 3, (2,0) steps to (3,0),
                // which is missing, so the scan goes to (0,1).
                if (grid[m_CurrentLocation] == null)
                    if (m_CurrentLocation.x >= grid.bounds.w)
                    {
                        m_CurrentLocation += new Coord(0, 1);
                        m_CurrentLocation.x = 0;
                    }
            }
        }

        /// <summary>
        /// Only this single cell is checked: it must exist and be attackable.
        /// </summary>
        private bool _IsValidLocation(Coord coord)
        {
            Data.Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            Cell cell = grid[coord];
            return cell != null && cell.IsAttackable(false, true);
        }

        public override bool IsAcceptAvailable()
        {
            return m_CanFire && !m_Exit;
        }

        public override bool IsCancelAvailable()
        {
            return true;
        }

        private bool _CellInPattern(Coord coord, out int index)
        {
            index = -1;
            Coord[] patternCoords = _GetCellsFromLocation(coord);
            int access = patternCoords.Length;
            for (int i = 0; i < access; i++)
            {
                if (patternCoords[i] == coord)
                {
                    index = i;
                    return true;
                }
            }

            return false;
        }
 
        private Coord[] _GetCellsFromLocation(Coord location)
        {
            Data.Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            List<Coord> coords = new List<Coord>();
            for (int i = 0; i < m_PreviewBomb.coordinates.Length; i++)
            {
                Coord coord = m_PreviewBomb.coordinates[i] * m_Rotation + location;
                coords.Add(coord);
            }

            return coords.ToArray();
        }

        public override void Accept()
        {
            ActionArchers action = new ActionArchers(m_Player.playerId, m_Ability);
            // Same shift as the preview, so the cells picked match what was drawn.
            Coord location = m_CurrentLocation + _CenterShiftCoord();
            // The action picks its cells from the shifted location and rotation before it runs.
            action.GetRandomCellsFromLocation(m_Game, location, m_Rotation);
            // Analytics and Exit follow only when no error is reported. Otherwise the state stays
            // open.
            EActionErrorCode errorCode = m_Game.ExecuteAction(action, triggerChainedActions: true, notifySelf: false);
            if (errorCode == EActionErrorCode.None)
            {
                FENLEREN.Singleton<AnalyticsSystem>.Instance
                    .LogEvent(new AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Archers")
                    .AddParameter("Commander", m_Player.commanderId));
                Exit();
            }
        }

        public override void Cancel()
        {
            Exit();
        }

        /// <summary>
        /// First pattern entry minus the middle one, at index Length/2 rounded down. Example: 9
        /// entries with pattern[0]=(0,0) and pattern[4]=(1,1) give (-1,-1), so pointing at (5,5)
        /// draws the preview at (4,4).
        /// </summary>
        private Coord _CenterShiftCoord()
        {
            int l = m_Pattern.Length;
            Coord a = m_Pattern[0];
            Coord b = m_Pattern[l / 2];
            return a - b;
        }

        private Coord _ShiftCenterToFirst(Coord id)
        {
            return id + _CenterShiftCoord();
        }

        private Coord _ShiftCoordToTopLeft(Coord coord, int patternIdx)
        {
            if (patternIdx == -1)
                return _ShiftCenterToFirst(coord); 
            return coord - m_Pattern[patternIdx];
        }

        public override bool Update()
        {
            if (m_Exit)
            {
                return true;
            }

            GameController controller = GameController.Instance;

            // Click === TOUCH == NDS
            if (controller.IsClickDown())
            {
                // Decided when a press begins and kept until the next press.
                m_IsPointerActive = controller.IsOverCell();
            }

            if (!m_IsPointerActive) return false;

            // Both the press frame and held frames retarget, so a single tap is enough to move the
            // target.
            if (controller.IsClickDown() || controller.IsClick())
            {
                ICellView cellView = m_GridView.GetCellByPosition(controller.GetCellScreenPosition());
                // Moves only onto an existing, attackable cell that differs from the current one.
                // Invalid cells leave the preview where it is.
                if (cellView != null && cellView.data != null &&
                    _IsValidLocation(cellView.data.id) &&
                    cellView.data.id != m_CurrentLocation)
                {
                    m_CurrentLocation = cellView.data.id;
                    Coord center = m_CurrentLocation + _CenterShiftCoord();
                    m_PreviewBomb.SetLocation(center);
                    AudioSystem.Instance.PlayAudioFile(
                        EAudioFile.SoundButtonGeneralPress, true);
                }
            }

            return m_Exit;
        }

        private void _TestHighlights()
        {
            if (m_Highlights != null)
            {
                m_Highlights.Deactivate();
            }

            m_Highlights = null;
            List<Coord> coords = new List<Coord>();
            for (int x = 0; x < m_Ability.area[0]; x++)
            {
                for (int y = 0; y < m_Ability.area[1]; y++)
                {
                    Coord coord = new Coord(x, y) * m_Rotation;
                    coord += m_CurrentLocation;
                    coords.Add(coord);
                }
            }

            m_Highlights = m_GridView.attachmentFactory.CreateCellGroupHighlight(coords.ToArray());
        }

        public override void Exit()
        {
            // Rotation is reset so the next Enter starts at R0.
            m_Exit = true;
            m_CurrentLocation = new Coord(0, 0);
            m_Rotation = Coord.Rotation.R0;
            if (m_PreviewBomb != null)
            {
                m_PreviewBomb.Deactivate();
                m_PreviewBomb = null;
            }
        }

        public override string GetInstructions()
        {
            // Shown count is the ability's accuracy minus one; for example, accuracy 4 shows 3.
            string amount = (m_Ability.accuracy - 1).ToString();

            string longcode = "";

            string color = "#5cabff";
            if (m_Game.GetLocalPlayer() != m_Player)
            {
                color = "#FF8013";
            }
            // The color fills the first placeholder and the count the second.
            return string.Format(Utils.GetTranslation(longcode + "General/Ability/Archers/Description"), color, amount);
        }
    }
}
