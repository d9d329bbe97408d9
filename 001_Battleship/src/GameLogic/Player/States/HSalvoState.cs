/*
 * Lets a player mark attackable cells on the opponent's grid, as many as the salvo ability's
 * accuracy, and fire them as one ActionSalvo. Enter highlights every attackable cell as a group
 * and creates one hidden preview per slot. Update toggles slots on click release through the
 * GameController. Accept needs every slot filled, builds the coordinates in slot order, and on
 * success logs analytics and calls Exit.
 */
using System.Collections.Generic;

using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Audio;
using Battleship.View.Grid;

namespace Battleship.GameLogic.Player.States
{
    public class HSalvoState : PlayerState
    {
        private IGridView                       m_GridView              = null;
        /// <summary>
        /// One slot per shot, matched by index to m_PreviewSalvo; null means the slot is empty.
        /// </summary>
        private Cell[]                          m_SelectedCells         = null;
        private IGridCellGroupAttachment        m_Highlights            = null;
        private List<IGridCellAttachment>       m_PreviewSalvo          = new List<IGridCellAttachment>();
        private Ability                         m_Ability               = null;

        private bool                            m_Exit                  = false;

        public HSalvoState(Game game, GamePlayer player) : base(game, player)
        {

        }

        public override void Enter()
        {
            base.Enter();
            m_Ability = m_Player.FindAbility(ActionSalvo.TYPE_ID);

            // The slot count is the ability's accuracy with no cap: accuracy 3 gives three slots
            // and three previews.
            m_SelectedCells = new Cell[m_Ability.accuracy];

            Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            m_GridView = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;

            m_Exit = false;
            List<Coord> availableCoords = new List<Coord>();
            // highlight AVAILABLE cells to attack
            for (int i = 0; i < grid.cellList.Length; ++i)
            {
                Cell c = grid.cellList[i];
                if (c.IsAttackable(false, true))
                {
                    availableCoords.Add(c.id);
                }
            }

            m_PreviewSalvo  = new List<IGridCellAttachment>(m_Ability.accuracy);
            m_Highlights    = m_GridView.attachmentFactory.CreateCellGroupHighlight(availableCoords.ToArray());

            // True when this state's player is the local player; it is passed to the preview
            // factory as isEnemy.
            bool isEnemy    = m_Player.playerId == m_Game.GetLocalPlayer().playerId;

            for (int i = 0; i < m_Ability.accuracy; ++i)
            {
                IGridCellAttachment preview     = m_GridView.attachmentFactory.CreateSalvoPreview(default(Coord), isEnemy);
                preview.SetVisible(false);
                m_PreviewSalvo.Add(preview);
            }
        }

        public override bool Update()
        {
            GameController gameController = FENLEREN.Singleton<GameController>.Instance;
            // Acts on release, and finds the cell from GameController's click position rather than
            // the raw mouse.
            if (gameController.IsClickUp())
            {
                ICellView cellView = m_GridView.GetCellByPosition(gameController.GetCellScreenPosition());
                Cell cell = cellView == null ? null : cellView.data;
                if (cell != null)
                {
                    // Clicking a cell that already holds a slot clears the slot and hides its
                    // preview, so one cell never fills two slots.
                    for (int i = 0; i < m_SelectedCells.Length; ++i)
                    {
                        if (m_SelectedCells[i] == cell)
                        {
                            m_SelectedCells[i] = null;
                            m_PreviewSalvo[i].SetVisible(false);
                            return false;
                        }
                    }
                    // A new cell must be attackable. It takes the first empty slot and plays a
                    // click sound; when every slot is full, the click is ignored.
                    if (cell.IsAttackable(false, true))
                    {
                        for (int i = 0; i < m_SelectedCells.Length; ++i)
                        {
                            if (m_SelectedCells[i] == null)
                            {
                                m_SelectedCells[i] = cell;
                                m_PreviewSalvo[i].SetLocation(cell.id);
                                m_PreviewSalvo[i].SetVisible(true);
                                FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(Battleship.Audio.EAudioFile.SoundButtonGeneralPress, true);
                                return false;
                            }
                        }
                    }

                }
            }

            return m_Exit;
        }

        public override void Accept()
        {
            // Accept reads every slot; IsAcceptAvailable reports true only once all slots are
            // filled and Exit has not run.
            Coord[] coords = new Coord[m_SelectedCells.Length];

            for(int i = 0; i < coords.Length; ++i)
            {
                coords[i] = m_SelectedCells[i].id;
            }

            ActionSalvo action = new ActionSalvo(m_Player.playerId, m_Ability, coords);
            if (m_Game.ExecuteAction(action) == EActionErrorCode.None)
            {
                FENLEREN.Singleton<FENLEREN.Analytics.AnalyticsSystem>.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Salvo")
                    .AddParameter("Commander", m_Player.commanderId));
                Exit();
            }
        }

        private bool AllCellsSelected()
        {
            for(int i = 0; i < m_SelectedCells.Length; ++i)
            {
                if(m_SelectedCells[i] == null)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool IsAcceptAvailable()
        {
            return AllCellsSelected() && !m_Exit;
        }

        public override bool IsCancelAvailable()
        {
            return true;
        }

        public override void Cancel()
        {
            Exit();
        }

        /// <summary>
        /// Removes the group highlight and all previews, then sets m_Exit so Update returns true.
        /// </summary>
        public override void Exit()
        {
            if (m_Highlights != null)
            {
                m_Highlights.Deactivate();
                m_Highlights = null;
            }

            for (int i = 0; i < m_PreviewSalvo.Count; ++i)
            {
                m_PreviewSalvo[i].Deactivate();
            }
            m_PreviewSalvo.Clear();
            m_Exit = true;
        }

        public override string GetInstructions()
        {
            string str          = m_Ability.accuracy.ToString();
            string color        = "#5cabff";

            if (m_Game.GetLocalPlayer() != m_Player)
            {
                color    = "#FF8013";
            }
            // The translated text receives the color, then the shot count twice; the color differs
            // for the local player and everyone else.
            return string.Format(Utils.GetTranslation("General/Ability/Salvo/Description"), color, str, str);
        }
    }
}
