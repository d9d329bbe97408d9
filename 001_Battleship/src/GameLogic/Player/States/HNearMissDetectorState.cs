/*
 * Lets a player pick missed shots on the opponent's grid, up to the ability's accuracy, and submit
 * them as an ActionNearMissDetector. Enter highlights every miss cell and creates one hidden
 * preview for each selection slot. Update fills or clears slots on mouse release, and Accept is
 * available once every slot is filled. Exit releases all highlights and previews and sets m_Exit.
 */
using System.Collections.Generic;

using Battleship.Data;
using Battleship.Audio;
using Battleship.Data.Action;
using Battleship.View;
using Battleship.View.Grid;

namespace Battleship.GameLogic.Player.States
{
    public class HNearMissDetectorState : PlayerState
    {
        private IGridView                       m_GridView              = null;
        /// <summary>
        /// Selection slots, each matched by index to a preview in m_PreviewNearMissDetector; a null
        /// entry is an empty slot.
        /// </summary>
        private Cell[]                          m_SelectedCells         = null;
        private List<IGridAttachment>           m_HighlightedCells      = new List<IGridAttachment>();
        private List<IGridCellAttachment>       m_PreviewNearMissDetector = new List<IGridCellAttachment>();
        private Ability                         m_Ability               = null;
        private bool                            m_Exit                  = false;

        public HNearMissDetectorState(Game game, GamePlayer player) : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_Ability       = m_Player.FindAbility(ActionNearMissDetector.TYPE_ID);
            m_Exit          = false;
            Grid grid       = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            m_GridView      = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;
            int accuracy    = m_Ability.accuracy;

            // The slot count is capped at the opponent's number of misses: accuracy 3 with 2
            // misses gives 2 slots. With no misses there are no slots, and Accept is available at
            // once with an empty coordinate array.
            if(accuracy > m_Game.GetOpponentForPlayer(m_Player.playerId).grid.GetNumMisses())
            {
                accuracy = m_Game.GetOpponentForPlayer(m_Player.playerId).grid.GetNumMisses();
            }

            m_SelectedCells = new Cell[accuracy];

            for (int i = 0; i < grid.cellList.Length; ++i)
            {
                Cell c = grid.cellList[i];

                // Each miss gets its own highlight, kept in m_HighlightedCells so Exit can remove
                // it.
                if(c.state == Cell.State.MISS)
                {
                    IGridCellAttachment attachment = m_GridView.attachmentFactory.CreateCellHighlight(c.id);
                    m_HighlightedCells.Add(attachment);
                }
            }

            m_PreviewNearMissDetector = new List<IGridCellAttachment>(accuracy);

            for (int i = 0; i < accuracy; ++i)
            {
                // Previews start hidden at the default coordinate; Update moves and shows one when
                // its slot is filled.
                IGridCellAttachment preview     = m_GridView.attachmentFactory.CreateNearMissDetectorPreview(default(Coord));
                preview.SetVisible(false);
                m_PreviewNearMissDetector.Add(preview);
            }
        }

        public override bool Update()
        {
            if (UnityEngine.Input.GetMouseButtonUp(0))
            {
                // Reads the raw mouse position and acts on button release.
                ICellView cellView = m_GridView.GetCellByPosition(UnityEngine.Input.mousePosition);
                Cell cell = cellView == null ? null : cellView.data;
                if (cell != null)
                {
                    // This check comes first, so clicking a selected cell clears its slot and
                    // hides its preview instead of filling a second slot.
                    for (int i = 0; i < m_SelectedCells.Length; ++i)
                    {
                        if (m_SelectedCells[i] == cell)
                        {
                            m_SelectedCells[i] = null;
                            m_PreviewNearMissDetector[i].SetVisible(false);
                            return false;
                        }
                    }
                    // Only miss cells fill a slot, taking the first empty one. When every slot is
                    // full, further misses are ignored until one is cleared.
                    if(cell.state == Cell.State.MISS)
                    {
                        for (int i = 0; i < m_SelectedCells.Length; ++i)
                        {
                            if (m_SelectedCells[i] == null)
                            {
                                m_SelectedCells[i] = cell;
                                m_PreviewNearMissDetector[i].SetLocation(cell.id);
                                m_PreviewNearMissDetector[i].SetVisible(true);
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
            // Coordinates follow slot order. Accept reads every slot, and IsAcceptAvailable
            // reports true only once all of them are filled.
            Coord[] coords = new Coord[m_SelectedCells.Length];

            for (int i = 0; i < coords.Length; ++i)
            {
                coords[i] = m_SelectedCells[i].id;
            }

            ActionNearMissDetector action = new ActionNearMissDetector(m_Player.playerId, m_Ability, coords);
            if (m_Game.ExecuteAction(action) == EActionErrorCode.None)
            {

                FENLEREN.Singleton<FENLEREN.Analytics.AnalyticsSystem>.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "NearMissDetector")
                    .AddParameter("Commander", m_Player.commanderId));
                Exit();
            }
        }

        /// <summary>
        /// True only when no slot is empty; a zero-length array counts as filled.
        /// </summary>
        private bool AllCellsSelected()
        {
            for (int i = 0; i < m_SelectedCells.Length; ++i)
            {
                if (m_SelectedCells[i] == null)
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
        /// Deactivates the highlights and previews and clears both lists, so a repeated call has
        /// nothing left to release.
        /// </summary>
        public override void Exit()
        {
            for (int i = 0; i < m_HighlightedCells.Count; ++i)
            {
                m_HighlightedCells[i].Deactivate();
            }
            m_HighlightedCells.Clear();

            for (int i = 0; i < m_PreviewNearMissDetector.Count; ++i)
            {
                m_PreviewNearMissDetector[i].Deactivate();
            }
            m_PreviewNearMissDetector.Clear();
            m_Exit = true;
        }

        public override string GetInstructions()
        {
            // The text uses the ability's accuracy, not the capped slot count.
            return "Near Miss Detector: Pick " + m_Ability.accuracy + " missed shot cells. If they are near misses, they will turn yellow";
        }
    }
}
