/*
 * Lets a player place a bombardment area on the opponent's grid and fire it, with the action
 * choosing random cells inside that area. m_CurrentLocation is the origin to which pattern offsets
 * are added. Enter's scan looks for an origin where every covered cell exists and one is
 * attackable, but Update sets the origin from the pointed cell shifted by _CenterShiftCoord,
 * without that check. Accept passes the origin and m_Rotation to the action, which picks its cells
 * before running, then logs analytics and exits only on success; Exit resets origin and rotation
 * and drops the preview.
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
    public class HBombardmentState : PlayerState
    {
        /// <summary>
        /// Pattern offsets from the ability. _IsValidLocation adds them to the origin, and
        /// _CenterShiftCoord reads the first and middle entries.
        /// </summary>
        private Coord[] m_Pattern;
        private Ability m_Ability;
        private IGridView m_GridView;
        private IGridCellGroupAttachment m_PreviewBomb;
        /// <summary>
        /// Pattern origin, not the pointed cell. Exit resets it to (0,0) so each Enter scans from
        /// the first cell.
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

        private IGridCellGroupAttachment m_Highlights;

        public HBombardmentState(Data.Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_Ability = m_Player.FindAbility(ActionBombardment.TYPE_ID);
            if (m_Ability != null)
            {
                m_Pattern = Utils.CreatePatternFromAbility(m_Ability);
            }

            m_Exit = false;
            m_IsPointerActive = false;

            m_GridView = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;
            bool isOpponent = m_Player.playerId == m_Game.GetLocalPlayer().playerId;
            // The preview is created at the old origin before the scan, then moved once the scan
            // has settled.
            m_PreviewBomb = m_GridView.attachmentFactory.CreateBombPreview(m_Pattern, m_CurrentLocation, m_Rotation, isOpponent);

            _FindValidLocation();
            m_PreviewBomb.SetLocation(m_CurrentLocation);

            m_CanFire = true;
        }

        /// <summary>
        /// Scans row by row for a placement whose whole pattern fits and contains an attackable
        /// cell, once more from the top past the last row; with none left it falls back to the
        /// first cell.
        /// </summary>
        private void _FindValidLocation()
        {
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
                // A missing cell at or beyond the right edge starts the next row; missing cells
                // inside the row are stepped over.
                if (grid[m_CurrentLocation] == null)
                    if (m_CurrentLocation.x >= grid.bounds.w)
                    {
                        m_CurrentLocation += new Coord(0, 1);
                        m_CurrentLocation.x = 0;
                    }
            }
        }

        /// <summary>
        /// Any missing covered cell rejects the origin at once; otherwise it is valid when at least
        /// one covered cell is attackable.
        /// </summary>
        private bool _IsValidLocation(Coord coord)
        {
            Data.Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            bool foundValid = false;
            for (int i = 0; i < m_Pattern.Length; i++)
            {
                Cell cell = grid[coord + m_Pattern[i]];
                if (cell == null) return false;

                if (cell.IsAttackable(false, true))
                {
                    foundValid = true;
                }
            }

            return foundValid;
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
            Coord[] patternCoords = _GetCellsFromLocation();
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
 
        private Coord[] _GetCellsFromLocation()
        {
            Data.Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            List<Coord> coords = new List<Coord>();
            for (int i = 0; i < m_PreviewBomb.coordinates.Length; i++)
            {
                Coord coord = (m_PreviewBomb.coordinates[i] * m_Rotation) + m_CurrentLocation;
                coords.Add(coord);
            }

            return coords.ToArray();
        }

        public override void Accept()
        {
            ActionBombardment action = new ActionBombardment(m_Player.playerId, m_Ability);
            // The action picks its random cells from the origin and rotation before it runs.
            action.GetRandomCellsFromLocation(m_Game, m_CurrentLocation, m_Rotation);
            EActionErrorCode errorCode = m_Game.ExecuteAction(action, triggerChainedActions: true, notifySelf: false);
            // Analytics and Exit follow only when no error is reported. Otherwise the state stays
            // open at the same origin.
            if (errorCode == EActionErrorCode.None)
            {
                FENLEREN.Singleton<AnalyticsSystem>.Instance
                    .LogEvent(new AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Bombardment")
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
        /// entries with pattern[0]=(0,0) and pattern[4]=(1,1) give (-1,-1).
        /// </summary>
        private Coord _CenterShiftCoord()
        {
            int l = m_Pattern.Length;
            Coord a = m_Pattern[0];
            Coord b = m_Pattern[l / 2];
            return a - b;
        }

        /// <summary>
        /// Turns a pointed cell into an origin. With the shift (-1,-1), pointing at (5,5) gives
        /// origin (4,4), whose offset (1,1) covers the pointed cell.
        /// </summary>
        private Coord _ShiftCenterToFirst(Coord id)
        {
            return id + _CenterShiftCoord();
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

            if (controller.IsClick())
            {
                ICellView cellView = m_GridView.GetCellByPosition(controller.GetCellScreenPosition());
                // Unlike Enter's scan, no placement check is made here.
                if (cellView != null && cellView.data != null)
                {
                    Coord c_loc = _ShiftCenterToFirst(cellView.data.id);
                    // The preview moves and the sound plays only when the origin changes.
                    if (c_loc != m_CurrentLocation)
                    {
                        m_CurrentLocation = c_loc;
                        m_PreviewBomb.SetLocation(m_CurrentLocation);
                        AudioSystem.Instance.PlayAudioFile(
                            EAudioFile.SoundButtonGeneralPress, true);
                    }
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
            m_Exit = true;
            m_CurrentLocation = new Coord(0, 0);
            // Rotation is reset so the next Enter starts at R0.
            m_Rotation = Coord.Rotation.R0;
            if (m_PreviewBomb != null)
            {
                m_PreviewBomb.Deactivate();
                m_PreviewBomb = null;
            }
        }

        public override string GetInstructions()
        {
            // Example: area {4,2} gives "4x2". The color fills the first placeholder and the area
            // the second.
            string area = string.Format("{0}x{1}", m_Ability.area[0], m_Ability.area[1]);

            string color = "#5cabff";
            if (m_Game.GetLocalPlayer() != m_Player)
            {
                color = "#FF8013";
            }
            return string.Format(Utils.GetTranslation("General/Ability/Bombardment/Description"), color, area);
        }
    }
}
