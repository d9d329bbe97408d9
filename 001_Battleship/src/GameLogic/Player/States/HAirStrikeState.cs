/*
 * Lets a player aim an air strike at one whole row or column of the opponent's grid and then fire
 * it. m_CurrentCoord and m_Horizontal together pick the line, and after each change to either one
 * GetPattern is rerun and the preview is refreshed, so the drawn cells match what Accept sends.
 * Enter scans forward, one line at a time, for a line that holds an attackable cell and creates
 * the preview attachment. Update moves the line while the pointer is held and dragged, and flips
 * it between row and column when a press and release land on the same preview cell. Accept leaves
 * the state only when the action succeeds, and after Exit, Update keeps returning true until Enter
 * runs again.
 */
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Audio;
using FENLEREN.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using Battleship.Data.Action;
using FENLEREN.Debugging;
using Battleship.View.Grid;

namespace Battleship.GameLogic.Player.States
{
    public class HAirStrikeState : PlayerState
    {
        /// <summary>
        /// Index of the pressed cell within the preview's coordinates. It is -1 when the press did
        /// not start on the preview or when a drag has cleared it, and a release uses it to find
        /// the pivot cell.
        /// </summary>
        private int m_SelectedGroupCellIndex = -1;
        /// <summary>
        /// True aims along a row, with x varying and y fixed; false aims along a column. Exit does
        /// not reset it, so the next Enter keeps the last orientation.
        /// </summary>
        private bool m_Horizontal = true;
        private int axis { get => m_Horizontal ? 0 : 1; }

        private IGridView m_GridView;
        private IGridCellGroupAttachment m_PreviewAirstrike;
        /// <summary>
        /// Cell view under the current press, kept only while the pointer stays on it. A release
        /// counts as a tap only on this same view.
        /// </summary>
        private ICellView m_SelectedCellView = null;
        /// <summary>
        /// Last cell the drag moved the line to during the current press. It is null at the start
        /// of each press.
        /// </summary>
        private ICellView m_LastCellView = null;
        private Data.Grid m_Grid;
        private Coord m_CurrentCoord;
        private Coord[] m_Pattern;
        /// <summary>
        /// Line index tried by Enter's scan: a row index when horizontal, a column index otherwise.
        /// </summary>
        private int m_CurrentPosition;
        private bool m_Exit = false;
        /// <summary>
        /// Decided when a press begins and kept until the next press.
        /// </summary>
        private bool m_IsPointerActive = false;

        public HAirStrikeState(Data.Game game, GamePlayer player)
            : base(game, player)
        {
        }

        private Coord NormalizeCoord(Coord coord, bool horizontal)
        {
            if (horizontal)
                return new Coord(0, coord.y);
            return new Coord(coord.x, 0);
        }

        private Coord NormalizeCoord(int position, bool horizontal)
        {
            if (horizontal)
                return new Coord(0, position);
            return new Coord(position, 0);
        }

        /// <summary>
        /// Walks the full width for a row, or the full height for a column, through m_CurrentCoord
        /// and keeps only coordinates whose cell exists. Example: horizontal, width 10, current
        /// (3,4), cell (7,4) missing, giving the nine coordinates (0,4) to (9,4) without (7,4).
        /// </summary>
        private Coord[] GetPattern()
        {
            Data.Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;

            List<Coord> coords = new List<Coord>();
            int access = (m_Horizontal) ? grid.bounds.w : grid.bounds.h;
            for (int i = 0; i < access; i++)
            {
                Coord coord = new Coord(m_Horizontal? i : m_CurrentCoord.x, m_Horizontal? m_CurrentCoord.y : i);
                if (grid[coord] != null)
                    coords.Add(coord);
            }

            return coords.ToArray();
        }

        public override void Enter()
        {
            base.Enter();

            m_Grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            m_Exit = false;
            m_IsPointerActive = false;
            // Pattern for the current line, which Exit reset to the first line.
            m_Pattern = GetPattern();
            // Find valid starting location
            int maxFailsafe = 20;
            // Each step moves to the next line, for example horizontal position 2 gives coord
            // (0,2), and rebuilds the pattern. At most 20 steps are taken.
            while (!_IsValidLocation() && maxFailsafe-- > 0)
            {
                ++m_CurrentPosition;
                m_CurrentCoord = NormalizeCoord(m_CurrentPosition, m_Horizontal);
                m_Pattern = GetPattern();
            }

            // Once the counter has run down, the last line tried is kept and an error is logged.
            if (maxFailsafe <= 0)
            {
                M.LogError(nameof(HAirStrikeState),
                    "Unable to find valid starting position for Air strike");
            }

            m_GridView = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;
            // True when this state's player is the local player. The value is passed on to the
            // preview factory.
            bool isOpponent = m_Player.playerId == m_Game.GetLocalPlayer().playerId;
            m_PreviewAirstrike = m_GridView.attachmentFactory.CreateAirstrikePreview(m_Pattern, Coord.Rotation.R0, isOpponent);
        }

        /// <summary>
        /// True when at least one existing cell of the current pattern is attackable. An empty
        /// pattern gives false.
        /// </summary>
        private bool _IsValidLocation()
        {
            bool hasAttackable = false;

            for (int i = 0; i < m_Pattern.Length; i++)
            {
                Cell cell = m_Grid[m_Pattern[i]];
                if (cell == null) continue;

                if (cell.IsAttackable(false, true))
                {
                    hasAttackable = true;
                }
            }

            return hasAttackable;
        }

        public override bool Update()
        {
            if (m_Exit)
            {
                return true;
            }

            //------
            GameController controller = GameController.Instance;

            // Click === TOUCH == NDS
            if (controller.IsClickDown())
            {
                // The press, hold and release steps below run only for presses that began over a
                // cell.
                m_IsPointerActive = controller.IsOverCell();
            }

            if (!m_IsPointerActive) return m_Exit;

            // Clicked down
            if (controller.IsClickDown())
            {
                // Gets the index of the preview cell under the pointer, or a negative value when
                // the pointer is outside the preview.
                m_SelectedGroupCellIndex = m_PreviewAirstrike.Contains(controller.GetCellScreenPosition());
                if (m_SelectedGroupCellIndex >= 0)
                {
                    m_SelectedCellView = m_GridView.GetCellByPosition(controller.GetCellScreenPosition());
                }
                else
                {
                    m_SelectedCellView = null;
                }
            }

            // Drag to location
            if (controller.IsClick())
            {
                ICellView cellView = m_GridView.GetCellByPosition(controller.GetCellScreenPosition());
                // Reacts only when the pointer reaches a cell other than the one it last moved to
                // in this press.
                if (cellView != null && cellView != m_LastCellView)
                {
                    // The line moves through the new cell: for a row only its y matters, and for a
                    // column only its x.
                    m_CurrentCoord = cellView.data.id;
                    m_Pattern = GetPattern();
                    m_PreviewAirstrike.SetCoordinates(m_Pattern);
                    // A second move within one press is a drag, so the release will no longer
                    // rotate.
                    if (m_LastCellView != null)
                    {
                        m_SelectedGroupCellIndex = -1;
                    }

                    // Leaving the pressed cell also cancels the tap and plays the move sound.
                    if (cellView != m_SelectedCellView)
                    {
                        m_SelectedCellView = null;
                        AudioSystem.Instance.PlayAudioFile(
                            EAudioFile.SoundButtonGeneralPress, true);
                    }

                    m_LastCellView = cellView;
                }
            }

            // Clicked up
            if (controller.IsClickUp())
            {
                ICellView cellView = m_GridView.GetCellByPosition(controller.GetCellScreenPosition());
                // A tap means the press started on a preview cell, no drag cleared it, and the
                // release lands on that same cell view.
                if (m_SelectedGroupCellIndex >= 0 && cellView != null && m_SelectedCellView == cellView)
                {
                    // Grid coordinate of the tapped preview cell, found from the preview location
                    // plus that cell's rotated offset. The flip then pivots through it, so tapping
                    // (5,4) on row 4 gives column 5.
                    m_CurrentCoord = m_PreviewAirstrike.location + m_PreviewAirstrike.coordinates[m_SelectedGroupCellIndex] * m_PreviewAirstrike.rotation;
                    m_Horizontal = !m_Horizontal;
                    m_Pattern = GetPattern();
                    m_PreviewAirstrike.SetCoordinates(m_Pattern);
                    AudioSystem.Instance.PlayAudioFile(
                            EAudioFile.SoundCarouselTicker, true);
                }

                // Press tracking is cleared on every release, whether or not it was a tap.
                m_SelectedCellView = null;
                m_LastCellView = null;
                m_SelectedGroupCellIndex = -1;
            }
            return m_Exit;
        }

        public override void Accept()
        {
            Ability ability = m_Player.FindAbility(ActionAirStrike.TYPE_ID);
            ActionAirStrike action = new ActionAirStrike(m_Player.playerId, ability, m_CurrentCoord, m_Horizontal);
            // Analytics and Exit follow only when the action reports no error. Otherwise the state
            // stays open on the same line.
            EActionErrorCode errorCode = m_Game.ExecuteAction(action, triggerChainedActions: true, notifySelf: false);
            if (errorCode == EActionErrorCode.None)
            {
                FENLEREN.Singleton<AnalyticsSystem>.Instance
                    .LogEvent(new AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "AirStrike")
                    .AddParameter("Commander", m_Player.commanderId));
                Exit();
            }
        }

        public override bool IsAcceptAvailable()
        {
            // Offered only while the current line holds an attackable cell.
            return !m_Exit && _IsValidLocation();
        }

        public override bool IsCancelAvailable()
        {
            return true;
        }

        public override void Cancel()
        {
            Exit();
        }

        private void _Rotate()
        {
            Exit();
            m_Horizontal = !m_Horizontal;
            Enter();
        }

        public override void Exit()
        {
            m_CurrentCoord = new Coord(0, 0);
            m_CurrentPosition = 0;
            if (m_PreviewAirstrike != null)
            {
                m_PreviewAirstrike.Deactivate();
                m_PreviewAirstrike = null;
            }

            m_Exit = true;
        }

        public override string GetInstructions()
        {
            string color = "#5cabff";
            // The first color is used when this state's player is the local player.
            if (m_Game.GetLocalPlayer() != m_Player)
            {
                color = "#FF8013";
            }
            // The chosen color fills the first placeholder of the translated text.
            return string.Format(Utils.GetTranslation("General/Ability/Airstrike/Description"), color);
        }

    }
}
