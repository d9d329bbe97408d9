/*
 * Lets a player place a bomb's area on the opponent's grid and fire it at that spot.
 * m_CurrentLocation is the origin to which every pattern offset is added. A placement is valid
 * only when every covered cell exists and at least one is attackable, and both Enter's start scan
 * and Update's pointer moves keep to that rule. Enter scans before creating the preview, which is
 * drawn at the scan's result, then makes that cell's UI object the EventSystem selection; Accept
 * sends the origin to the bomb action and exits on success.
 */
using Battleship.Data;
using Battleship.Audio;
using Battleship.Data.Action;
using FENLEREN.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using Battleship.View.Grid;

namespace Battleship.GameLogic.Player.States
{
    public class HBombState : PlayerState
    {
        /// <summary>
        /// Pattern offsets from the ability. It must be set before _FindValidLocation, which adds
        /// these offsets to each candidate origin.
        /// </summary>
        private Coord[] m_Pattern;
        private Ability m_Ability;
        private IGridView m_GridView;
        private IGridCellGroupAttachment m_PreviewBomb;
        /// <summary>
        /// Pattern origin. Exit resets it to (0,0) so each Enter scans from the first cell.
        /// </summary>
        private Coord m_CurrentLocation = new Coord(0, 0);
        private bool m_Exit = false;
        private bool m_IsPointerActive = false;
        /// <summary>
        /// Set true in Enter and never cleared in this class, so acceptance depends on m_Exit
        /// alone.
        /// </summary>
        private bool m_CanFire = true;

        public HBombState(Data.Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_Ability = m_Player.FindAbility(ActionBomb.TYPE_ID);
            if (m_Ability != null)
            {
                m_Pattern = Utils.CreatePatternFromAbility(m_Ability);
            }

            m_Exit = false;
            m_IsPointerActive = false;

            _FindValidLocation();

            m_GridView = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;
            bool isOpponent = m_Player.playerId == m_Game.GetLocalPlayer().playerId;
            m_PreviewBomb = m_GridView.attachmentFactory.CreateBombPreview(m_Pattern, m_CurrentLocation, Coord.Rotation.R0, isOpponent);

            // The cell view is cast to View.UICellView to reach its GameObject, so the grid view
            // must return that type here. Selecting it gives the EventSystem a starting cell.
            GameObject eventSystemStartLocation = ((View.UICellView)m_GridView.GetCellByCoordinate(m_CurrentLocation)).gameObject;
            EventSystem.current.SetSelectedGameObject(eventSystemStartLocation);
            m_CanFire = true;
        }

        /// <summary>
        /// Scans left to right, wrapping to the next row past the right edge, once more from the top
        /// past the last row; when no placement is valid it falls back to the first cell.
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
        /// Any missing covered cell rejects the placement at once; otherwise it is valid when one
        /// covered cell is attackable. Example: offsets (0,0),(1,0),(0,1),(1,1) at (9,0) on a
        /// 10-wide grid reach (10,0), which is missing, so the result is false.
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

        public override void Accept()
        {
            // Sends the pattern origin, the same value _IsValidLocation checked.
            ActionBomb action = new ActionBomb(m_Player.playerId, m_Ability, m_CurrentLocation);
            EActionErrorCode errorCode = m_Game.ExecuteAction(action, triggerChainedActions: true, notifySelf: false);
            // Analytics and Exit follow only when no error is reported.
            if (errorCode == EActionErrorCode.None)
            {
                FENLEREN.Singleton<AnalyticsSystem>.Instance
                    .LogEvent(new AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Bomb")
                    .AddParameter("Commander", m_Player.commanderId));
                Exit();
            }
        }

        public override void Cancel()
        {
            Exit();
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

            // Only held frames move the bomb. An invalid placement under the pointer is ignored,
            // so the last valid one stays.
            if (controller.IsClick())
            {
                ICellView cellView = m_GridView.GetCellByPosition(controller.GetCellScreenPosition());
                if (cellView != null)
                {
                    Coord coord = cellView.data.id;
                    if (_IsValidLocation(coord))
                    {
                        m_CanFire = true;
                        // The preview moves and the sound plays only when the origin changes.
                        if (m_CurrentLocation != coord)
                        {
                            m_CurrentLocation = coord;
                            m_CurrentLocation = coord;
                            m_PreviewBomb.SetLocation(coord);
                            AudioSystem.Instance.PlayAudioFile(
                                EAudioFile.SoundButtonGeneralPress, true);
                        }
                    }
                }
            }

            return m_Exit;
        }

        public override void Exit()
        {
            m_Exit = true;
            m_CurrentLocation = new Coord(0, 0);
            if (m_PreviewBomb != null)
            {
                m_PreviewBomb.Deactivate();
                m_PreviewBomb = null;
            }
        }

        public override string GetInstructions()
        {
            // Example: area {3,2} gives "3x2" and an amount of 6.
            string area = string.Format("{0}x{1}", m_Ability.area[0], m_Ability.area[1]);
            string amount = (m_Ability.area[0] * m_Ability.area[1]).ToString();

            string color = "#5cabff";
            if (m_Game.GetLocalPlayer() != m_Player)
            {
                color = "#FF8013";
            }
            // The color, amount and area fill the first, second and third placeholders.
            return string.Format(Utils.GetTranslation("General/Ability/Bomb/Description"), color, amount, area);
        }
    }
}
