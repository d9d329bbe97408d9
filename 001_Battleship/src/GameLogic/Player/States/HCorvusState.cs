/*
 * Lets a player pick hit cells on the opponent's grid for the Corvus ability, then submits one
 * random nearby attack per pick. Enter caps the number of picks at the opponent's hit compartment
 * count, highlights every eligible cell and creates one hidden preview per pick slot. Update
 * toggles picks when the mouse is released, and Accept turns the picks into coordinates and runs
 * the action through the game. The pick array and the preview list share indices, so preview i
 * always shows m_SelectedCells[i]. Exit is reached through Accept or Cancel; it removes the
 * attachments and makes Update report the state as finished.
 */
using UnityEngine;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Data.Logic;
using Battleship.View;
using Battleship.View.Grid;

using Facebook.Unity;

using Analytics = FENLEREN.Analytics;

namespace Battleship.GameLogic.Player.States
{
    public class HCorvusState : PlayerState
    {
        IGridView m_GridView;
        /// <summary>
        /// One slot per allowed pick. A null entry is an empty slot, and Enter fixes the length.
        /// </summary>
        Cell[] m_SelectedCells;
        private int m_NumAttacks;
        private bool m_Exit;
        private List<IGridAttachment> m_HighlightedCells = new List<IGridAttachment>();
        private List<IGridCellAttachment> m_PreviewCorvus = new List<IGridCellAttachment>();

        public HCorvusState(Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_Exit = false;
            Grid grid = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            m_GridView = m_Game.GetOpponentForPlayer(m_Player.playerId).UIGridView;
           
            m_NumAttacks = m_Player.FindAbility(ActionCorvus.TYPE_ID).accuracy;
            // The pick count is capped at the opponent's hit compartment count. With accuracy 3
            // and only 2 hit compartments, 2 picks are allowed. If that count is 0, the array is
            // empty and AllCellsSelected reports true at once.
            if (m_NumAttacks > m_Game.GetOpponentForPlayer(m_Player.playerId).GetNumHitCompartments())
            {
                m_NumAttacks = m_Game.GetOpponentForPlayer(m_Player.playerId).GetNumHitCompartments();
            }
            m_SelectedCells = new Cell[m_NumAttacks];

            for (int i = 0; i < grid.cellList.Length; ++i)
            {
                Cell cell = grid.cellList[i];
                if(_IsValidCell(cell))
                {
                    IGridCellAttachment attachment = m_GridView.attachmentFactory.CreateCellHighlight(cell.id);
                    m_HighlightedCells.Add(attachment);
                }
            }

            m_PreviewCorvus = new List<IGridCellAttachment>(m_NumAttacks);
            for (int i = 0; i < m_NumAttacks; ++i)
            {
                // Each preview starts at a default Coord and hidden; Update moves it and shows it
                // when its slot is filled.
                IGridCellAttachment attachment = m_GridView.attachmentFactory.CreateCorvusPreview(new Coord());
                attachment.SetVisible(false);

                m_PreviewCorvus.Add(attachment);
            }
        }
        
        public override bool Update()
        {
            if (Input.GetMouseButtonUp(0))
            {
                ICellView cellView = m_GridView.GetCellByPosition(Input.mousePosition);
                Cell cell = (cellView != null) ? cellView.data : null;
                if(cell != null)
                {
                    // Clicking a cell that is already picked clears its slot and hides its
                    // preview, even if the cell is no longer valid. Checking this first also stops
                    // one cell from filling two slots.
                    for(int i = 0; i < m_SelectedCells.Length; ++i)
                    {
                        if(m_SelectedCells[i] == cell)
                        {
                            m_SelectedCells[i] = null;
                            m_PreviewCorvus[i].SetVisible(false);
                            return false;
                        }
                    }

                    if (_IsValidCell(cell))
                    {

                        // A valid cell fills the first empty slot. Once every slot is full,
                        // further clicks are ignored until one is cleared.
                        for (int i = 0; i < m_SelectedCells.Length; ++i)
                        {
                            if (m_SelectedCells[i] == null)
                            {
                                m_SelectedCells[i] = cell;
                                m_PreviewCorvus[i].SetLocation(cell.id);
                                m_PreviewCorvus[i].SetVisible(true);
                                return false;
                            }
                        }
                    }
                }
            }
            // Returns true only after Exit has run, which tells the caller the state is done.
            return m_Exit;
        }

        public override void Accept()
        {
            Coord[] coords = new Coord[m_SelectedCells.Length];
            for (int i = 0; i < coords.Length; ++i)
            {
                // Each pick is replaced by a random attackable cell near it, chosen by GridLogic,
                // so the coordinates sent are not the picked cells themselves. Every slot must be
                // filled at this point, which IsAcceptAvailable ensures.
                var cell = GridLogic.GetRandomAttackableCellNearCell(m_SelectedCells[i]);
                coords[i] = cell.id;
            }

            Ability ability = m_Player.FindAbility(ActionCorvus.TYPE_ID);
            var action = new ActionCorvus(m_Player.playerId, ability, coords);
            EActionErrorCode result = m_Game.ExecuteAction(action, true);
            // A result of None means the action was accepted. Only then is the use logged and the
            // state left; any other result keeps the picks so the player can retry.
            if (result == EActionErrorCode.None)
            {
                FENLEREN.Analytics.AnalyticsSystem.Instance.LogEvent(new FENLEREN.Analytics.AnalyticsEvent("AbilityUsed")
                    .AddParameter("Type", "Corvus")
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

        private bool _IsValidCell(Cell cell)
        {
            // A cell is eligible if it is a hit, its ship is not destroyed, and GridLogic does not
            // report it as enclosed by unattackable cells.
            return cell.state == Cell.State.HIT && GridLogic.CellIsEnclosedByUnattackableCells(cell) == false && GridLogic.IsShipDestroyed(cell.ship) == false;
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

        public override void Exit()
        {
            // Deactivates and clears both lists. A second Exit then has nothing left to remove,
            // and the next Enter starts with an empty highlight list.
            for (int i = 0; i < m_HighlightedCells.Count; ++i)
            {
                m_HighlightedCells[i].Deactivate();
            }
            m_HighlightedCells.Clear();

            for (int i = 0; i < m_PreviewCorvus.Count; ++i)
            {
                m_PreviewCorvus[i].Deactivate();
            }
            m_PreviewCorvus.Clear();

            m_Exit = true;
        }

        public override string GetInstructions()
        {
            // Shows the capped pick count, not the raw accuracy.
            return "Corvus: Pick " + m_NumAttacks +" hit cells. Legionaries will attack one random cell per selected target.";
        }
    }
}
