/*
 * Lets a player pick empty, unattacked cells on their own grid and submits them as decoy
 * positions. Enter caps the pick count at the number of unattacked cells and creates hidden
 * previews. Update toggles picks when the mouse is released, filling the first empty slot. Accept
 * sends the picked cells' coordinates unchanged as an ActionDecoy. Picks and previews share
 * indices, and Exit, called from Accept or Cancel, removes the previews and makes Update return
 * true.
 */
using UnityEngine;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Data.Descriptor;
using Battleship.Data.Logic;
using Battleship.View;
using Battleship.View.Grid;

using Analytics = FENLEREN.Analytics;

namespace Battleship.GameLogic.Player.States
{
    public class HDecoyState : PlayerState
    {
        IGridView m_GridView;
        Cell[] m_SelectedCells;
        Ability m_Ability;
        int m_NumDecoys;
        bool m_Exit;
        List<IGridCellAttachment> m_PreviewCells = new List<IGridCellAttachment>();
        private List<IGridAttachment> m_HighlightedCells = new List<IGridAttachment>();

        public HDecoyState(Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();

            m_Ability = m_Player.FindAbility(ActionDecoy.TYPE_ID);

            m_Exit = false;
            m_GridView = m_Player.UIGridView;
            // The pick count is capped at the number of unattacked cells: with accuracy 4 and 3
            // unattacked cells, only 3 picks are allowed.
            m_NumDecoys = m_Ability.accuracy;
            int numUnattackedCells = m_Player.grid.GetNumCellsWithState(Cell.State.UNATTACKED);
            if (m_NumDecoys > numUnattackedCells) m_NumDecoys = numUnattackedCells;
            m_SelectedCells = new Cell[m_NumDecoys];

            // This list is sized by the ability's accuracy, not the capped count. Only the first
            // m_NumDecoys previews are ever shown, and Exit deactivates all of them.
            m_PreviewCells = new List<IGridCellAttachment>(m_Ability.accuracy);
            for (int i = 0; i < m_Ability.accuracy; ++i)
            {
                IGridCellAttachment attachment = m_GridView.attachmentFactory.CreateDecoyPreview(new Coord());
                attachment.SetVisible(false);

                m_PreviewCells.Add(attachment);
            }
        }

        private bool _IsValidCell(Cell cell)
        {
            // Decoys go only on cells that have no ship and have not been attacked.
            return cell.ship == null && cell.state == Cell.State.UNATTACKED;
        }

        public override bool Update()
        {
            if (Input.GetMouseButtonUp(0))
            {
                ICellView cellView = m_GridView.GetCellByPosition(Input.mousePosition);
                Cell cell = (cellView != null) ? cellView.data : null;
                if (cell != null)
                {
                    // An already picked cell is un-picked first, so one cell can never fill two
                    // slots.
                    for (int i = 0; i < m_SelectedCells.Length; ++i)
                    {
                        if (m_SelectedCells[i] == cell)
                        {
                            m_SelectedCells[i] = null;
                            m_PreviewCells[i].SetVisible(false);
                            return false;
                        }
                    }

                    if (_IsValidCell(cell))
                    {

                        // Fills the first empty slot. Clicks are ignored once all slots are full.
                        for (int i = 0; i < m_SelectedCells.Length; ++i)
                        {
                            if (m_SelectedCells[i] == null)
                            {
                                m_SelectedCells[i] = cell;
                                m_PreviewCells[i].SetLocation(cell.id);
                                m_PreviewCells[i].SetVisible(true);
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
            Coord[] coords = new Coord[m_SelectedCells.Length];
            for (int i = 0; i < coords.Length; ++i)
            {
                // Every slot is filled here, because Accept is offered only when AllCellsSelected
                // holds.
                coords[i] = m_SelectedCells[i].id;
            }

            var action = new ActionDecoy(m_Player.playerId, m_Ability, coords);
            EActionErrorCode result = m_Game.ExecuteAction(action, true);
            // A result of None means the action was accepted. Only then is the use logged and the
            // state left.
            if (result == EActionErrorCode.None)
            {
                Analytics.AnalyticsSystem.Instance.LogEvent(new Analytics.AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Decoy")
                    .AddParameter("Commander", m_Player.commanderId));
                Exit();
            }
        }

        private bool AllCellsSelected()
        {
            for (int i = 0; i < m_SelectedCells.Length; ++i)
            {
                if (m_SelectedCells[i] == null)
                    return false;
            }
            return true;
        }

        public override void Cancel()
        {
            Exit();
        }

        public override bool IsAcceptAvailable()
        {
            return AllCellsSelected() && !m_Exit;
        }

        public override bool IsCancelAvailable()
        {
            return true;
        }

        /// <summary>
        /// The picks are made on the player's own grid, so that grid must be on screen.
        /// </summary>
        public override bool ShowOwnGrid()
        {
            return true;
        }

        public override void Exit()
        {
            for (int i = 0; i < m_HighlightedCells.Count; ++i)
            {
                m_HighlightedCells[i].Deactivate();
            }
            m_HighlightedCells.Clear();
            for (int i = 0; i < m_PreviewCells.Count; ++i)
            {
                m_PreviewCells[i].Deactivate();
            }
            m_PreviewCells.Clear();
            // Makes Update return true so the caller leaves the state.
            m_Exit = true;
        }

        public override string GetInstructions()
        {
            return "Decoy: Pick 4 cells to place decoy ships on.";
        }
    }
}
