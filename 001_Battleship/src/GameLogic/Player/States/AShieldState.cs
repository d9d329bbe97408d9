/*
 * The AI places shields on cells of its own grid. Enter sets the number of shields to the smaller
 * of the ability's accuracy and the player's intact compartments, and sizes m_SelectedCells to
 * match. Each Update draws a random own cell whose ship is not destroyed and toggles it: a
 * selected cell is removed, and a valid cell fills the first empty slot. Either change ends that
 * frame with false. Once every slot is filled, the shield action is submitted, and success clears
 * the slots and sets m_Exit.
 */
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Logic;
using FENLEREN.Debugging;
using BS = Battleship.Data;
using System.Collections.Generic;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States
{
    public class AShieldState : PlayerState
    {
        private Cell[] m_SelectedCells;
        private bool m_Exit;
        private Ability m_Ability;
        private int m_NumShields            = 0;    // target number of shields to add
        private Grid m_DefenseGrid;

        public AShieldState(Game game, GamePlayer player)
            : base(game, player)
        {
            // The grid is read once at construction and comes from the AI player itself, not the
            // opponent.
            m_DefenseGrid = player.grid;
        }

        public override void Enter()
        {
            base.Enter();

            M.Log("AI.ShieldState", "Enter");
            m_Ability               = m_Player.FindAbility(BS.Action.ActionShield.TYPE_ID);
            m_Exit                  = false;
            m_NumShields            = m_Ability.accuracy;
            // Example: accuracy 4 with only 2 intact compartments gives two slots, so the state
            // never waits for shields it cannot place.
            if (m_NumShields > m_Player.GetNumIntactCompartments(false))
                m_NumShields = m_Player.GetNumIntactCompartments(false);

            // With zero slots, AllCellsSelected is true at once, so the first Update that changes
            // no slot submits an action with no coordinates.
            m_SelectedCells         = new Cell[ m_NumShields];
        }



        /// <summary>
        /// The ship check runs first, so GetShipCompartment is only called on cells that hold a
        /// ship.
        /// </summary>
        private bool _IsValidCell(Cell cell)
        {
            return  (cell.ship != null) &&
                    (cell.GetShipCompartment().state == ShipCompartment.State.INTACT) &&
                    (cell.state != Cell.State.SHIELD) &&
                    (cell.state != Cell.State.BROKEN_SHIELD);
        }

        public override bool Update()
        {
            Cell c;
            if (_DoShield(out c))
            {
                if (c!=null)
                {
                    // first end is cell already selected?
                    for(int i1=0; i1<m_SelectedCells.Length; i1++)
                    {
                        // should be able to remove it
                        if (m_SelectedCells[i1] == c)
                        {
                            m_SelectedCells[i1] = null;
                            return false;
                        }
                    }
                    // A drawn cell that fails _IsValidCell, or arrives when no slot is empty,
                    // falls through to the completion check instead of returning.
                    if (_IsValidCell(c))
                    {
                        for (int i1 = 0; i1 < m_SelectedCells.Length; i1++)
                        {
                            if (m_SelectedCells[i1] == null)
                            {
                                m_SelectedCells[i1] = c;
                                return false;
                            }
                        }
                    }
                }
                

                // otherwise, continue...
                if (AllCellsSelected())
                    Accept();
            }
            return m_Exit;
        }


        /// <summary>
        /// This always reports true. A null cell means the own grid has no ship that is not
        /// destroyed.
        /// </summary>
        private bool _DoShield( out Cell cell)
        {
            cell = _GetShieldCell();
            return true;
        }

        private Cell _GetShieldCell()
        {
            Cell[] cells = m_DefenseGrid.cellList;
            int num = cells.Length;
            List<Cell> candidateCells = new List<Cell>();
            for (int i1 = 0; i1 < num; i1++)
            {
                Cell c = cells[i1];
                if (_HasActiveShip(c) && !candidateCells.Contains( c))
                    candidateCells.Add( c);
            }
            // Candidates pass only _HasActiveShip, so shielded or hit compartments can still be
            // drawn; Update filters them out with _IsValidCell.
            if (candidateCells.Count > 0)
                return candidateCells[ Random.Range(0, candidateCells.Count) ];

            return null;
        }

        private bool _HasActiveShip( Cell c)
        {
            return (c.ship != null) && (!GridLogic.IsShipDestroyed(c.ship));
        }

        public override void Accept()
        {
            // Update reaches Accept only when AllCellsSelected holds, so every slot has a cell
            // here.
            Coord[] coords      = new Coord[m_SelectedCells.Length];
            for (int i1 = 0; i1 < coords.Length; i1++)
            {
                if( m_SelectedCells[i1]!=null)
                    coords[i1] = m_SelectedCells[i1].id;
            }
            
            BS.Action.ActionShield doc = new BS.Action.ActionShield(
                m_Player.playerId,
                m_Ability,
                coords
            );

            EActionErrorCode result = m_Game.ExecuteAction(doc);

            if (result == EActionErrorCode.None)
                Exit();
        }

        private bool AllCellsSelected()
        {
            for (int i1 = 0; i1 < m_SelectedCells.Length; i1++)
            {
                if (m_SelectedCells[i1] == null)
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


        public override bool ShowOwnGrid()
        {
            return true;
        }

        public override void Exit()
        {
            for (int i1 = 0; i1 < m_SelectedCells.Length; i1++)
                m_SelectedCells[i1] = null;

            m_Exit = true;
        }

        public override string GetInstructions()
        {
            return "Shield: Pick 4 cells to place a shield over - protecting each cell from 1 attack.";
        }

    }
}
