/*
 * Lets a player place one mine on a cell of their own grid that is unattacked and holds no ship.
 * Enter collects those cells, highlights them as one group, puts a mine preview on the first one
 * and selects it. Update moves the preview to whichever valid cell is clicked and tracks it in
 * m_SelectedCell. Accept turns that cell into an ActionMine and, if the game accepts it, logs
 * analytics and calls Exit. Exit removes the attachments and sets m_Exit, which Update then
 * returns as true.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Audio;
using Battleship.View;
using Battleship.View.Grid;

namespace Battleship.GameLogic.Player.States
{
    public class HMineState : PlayerState
    {
        private IGridView                   m_GridView              = null;
        /// <summary>
        /// The cell the mine goes on. Enter sets it to the first valid cell, so Accept is available
        /// at once, and Exit clears it.
        /// </summary>
        private Cell                        m_SelectedCell          = null;
        private IGridCellAttachment         m_PreviewMine           = null;
        private IGridCellGroupAttachment    m_Highlights            = null;
        private List<IGridAttachment>       m_HighlightedCells      = new List<IGridAttachment>();
        /// <summary>
        /// Set only by Exit; Update returns it, so Update reports true once Exit has run.
        /// </summary>
        private bool                        m_Exit                  = false;
        private Ability                     m_Ability               = null;
        /// <summary>
        /// Whether the current press began over a cell. It is recomputed on each click-down, and
        /// while it is false Update ignores clicks.
        /// </summary>
        private bool                        m_IsPointerActive       = false;

        public HMineState(Game game, GamePlayer player) : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();

            m_Exit              = false;
            m_IsPointerActive   = false;
            m_GridView = m_Player.UIGridView;

            // Kept for GetInstructions, which reads its accuracy.
            m_Ability = m_Player.FindAbility(ActionMine.TYPE_ID);

            Cell        cell    = null;
            List<Coord> coords  = new List<Coord>();


            // Scans the player's own grid in cellList order. The first valid cell becomes the
            // initial selection, and every valid cell's coord goes into the group highlight.
            for (int j = 0; j < m_Player.grid.cellList.Length; ++j)
            {
                Cell c = m_Player.grid.cellList[j];
                if (!_IsValidCell(c))
                {
                    continue;
                }

                if (cell == null)
                {
                    cell = c;
                }

                coords.Add(c.id);
            }

            // True when this state's player is the local player; it is passed to the preview
            // factory as isEnemy.
            bool isEnemy = m_Player.playerId == m_Game.GetLocalPlayer().playerId;

            m_PreviewMine   = m_GridView.attachmentFactory.CreateMinePreview(cell.id, isEnemy);
            m_Highlights    = m_GridView.attachmentFactory.CreateCellGroupHighlight(coords.ToArray());
            m_SelectedCell  = cell;

            // Gives UI focus to the initially selected cell's view. The cast requires the player's
            // UIGridView to be a UIGridView.
            GameObject cellObject = ((UIGridView)m_GridView).GetCellView(cell.id.row, cell.id.col).gameObject;
            (UnityEngine.EventSystems.EventSystem.current).SetSelectedGameObject(cellObject);
        }

        /// <summary>
        /// A cell can take the mine only if it is unattacked and no ship occupies it. The same test
        /// is used for the initial highlight and for each click.
        /// </summary>
        private bool _IsValidCell(Cell cell)
        {
            return cell.state == Cell.State.UNATTACKED && cell.ship == null;
        }

        public override bool Update()
        {
            if (m_Exit)
            {
                return true;
            }

            GameController gameController = FENLEREN.Singleton<GameController>.Instance;

            // The pointer state is latched at press time, so a press that starts off the grid
            // disables clicks until the next press.
            if(gameController.IsClickDown())
            {
                m_IsPointerActive = gameController.IsOverCell();
            }

            if(m_IsPointerActive == false)
            {
                return m_Exit;
            }

            if (gameController.IsClick())
            {
                IGridCellAttachment preview = m_PreviewMine;
                // A click on the preview itself only logs and leaves the selection unchanged.
                if (preview.Contains(gameController.GetCellScreenPosition()))
                {
                    FENLEREN.Debugging.M.Log("HMineState", "clicked on preview");
                }
                else
                {
                    ICellView cellView = m_GridView.GetCellByPosition(gameController.GetCellScreenPosition());
                    // The preview moves only to a different valid cell. Clicks on the current
                    // cell, on invalid cells or on empty space are ignored, so the sound plays
                    // only on a real change.
                    if (cellView != null && _IsValidCell(cellView.data) && cellView.data.id != m_SelectedCell.id)
                    {
                        preview.SetLocation(cellView.data.id);
                        m_SelectedCell = cellView.data;
                        FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(Battleship.Audio.EAudioFile.SoundButtonGeneralPress, true);
                    }
                }
            }

            return m_Exit;
        }

        public override void Accept()
        {
            // Fetches the mine ability again instead of using m_Ability. The action carries the
            // player's id, the ability and the chosen coordinate.
            Ability         ability = m_Player.FindAbility(ActionMine.TYPE_ID);
            ActionMine      action  = new ActionMine(m_Player.playerId, ability, m_SelectedCell.id);


            // Exit runs only when the game returns None. On any other error code the state stays
            // open with its selection intact.
            if (m_Game.ExecuteAction(action) == EActionErrorCode.None)
            {
                FENLEREN.Singleton<FENLEREN.Analytics.AnalyticsSystem>.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Mine")
                    .AddParameter("Commander", m_Player.commanderId));

                Exit();
            }
        }

        public override void Cancel()
        {
            Exit();
        }

        public override bool IsAcceptAvailable()
        {
            return m_SelectedCell != null;
        }

        public override bool IsCancelAvailable()
        {
            return true;
        }

        public override bool ShowOwnGrid()
        {
            return true;
        }

        /// <summary>
        /// Releases the attachments and clears the selection. The null checks let a repeated call
        /// skip attachments that were already released.
        /// </summary>
        public override void Exit()
        {
            for (int i = 0; i < m_HighlightedCells.Count; ++i)
            {
                m_HighlightedCells[i].Deactivate();
            }
            m_HighlightedCells.Clear();

            if (m_Highlights != null)
            {
                m_Highlights.Deactivate();
                m_Highlights = null;
            }

            if (m_PreviewMine != null)
            {
                m_PreviewMine.Deactivate();
            }

            m_PreviewMine   = null;
            m_SelectedCell  = null;
            m_Exit          = true;
        }

        public override string GetInstructions()
        {

           string targetType = "";
           string color = "#5cabff";

           // Picks the color argument for the translated text: one value for the local player and
           // another otherwise. The ability's accuracy is the second format argument.
           if (m_Game.GetLocalPlayer() != m_Player)
           {
               color = "#FF8013";
           }
           return string.Format(Utils.GetTranslation("General/Ability/Mine/Description" + targetType), color, m_Ability.accuracy);
        }
    }
}
