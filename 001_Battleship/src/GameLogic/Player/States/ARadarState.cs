/*
 * The AI uses the radar ability on one randomly chosen enemy ship cell. Enter casts the player's
 * logic to AIPlayerLogic and leaves at once unless the difficulty is Easy or the reasoning holds
 * no enemy cells. Each Update rebuilds the candidate list from the opponent's grid and draws one
 * candidate into m_SelectedCell. Accept then submits an ActionRadar for that cell and exits when
 * the game reports no error.
 */
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Logic;
using FENLEREN.Debugging;
using BS = Battleship.Data;
using BL = Battleship.Data.Logic;
using System.Collections.Generic;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States
{
    public class ARadarState : PlayerState
    {
        private Cell m_SelectedCell;
        private bool m_Exit;

        public ARadarState(Game game, GamePlayer player)
            : base(game, player)
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_Exit = false;

            AIPlayerLogic logic     = (AIPlayerLogic) m_Player.Logic;
            AIPlayerLogic.EAIDifficulty diff  = logic.aiDiff;

            // A non-Easy AI that already has known enemy cells skips the radar. Exit sets m_Exit,
            // so the first Update returns true without firing.
            if ( diff!=AIPlayerLogic.EAIDifficulty.Easy &&
                 logic.reasoning.enemyCells.Count > 0)
            {
                Exit();
            }
        }

        /// <summary>
        /// A candidate must be attackable under these IsAttackable flags, hold a ship that is still
        /// active, and not already have its compartment in the RADAR state. The ship null check
        /// comes first, so GetShipCompartment is only reached for cells with a ship.
        /// </summary>
        private bool _IsValidCell( Cell cell)
        {
            bool attackable = cell.IsAttackable(false, true);
            bool hasShip    = (cell.ship != null) && cell.ship.IsActive();
            bool alreadyRadared = (cell.ship != null) && (cell.GetShipCompartment().state == ShipCompartment.State.RADAR);
            return attackable && hasShip && !alreadyRadared;
        }



        private void _GetRadarCell()
        {
            m_SelectedCell  = null;
            Grid enemyGrid  = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
            Cell[] cells    = enemyGrid.cellList;

            int num = cells.Length;
            List<Cell> candidateCells = new List<Cell>();
            for (int i1 = 0; i1<num; i1++)
            {
                if(_IsValidCell(cells[i1]))
                    candidateCells.Add(cells[i1]);
            }
            
            if(candidateCells.Count>0)
                m_SelectedCell = candidateCells[ Random.Range(0, candidateCells.Count) ];
        }

        public override bool Update()
        {
            _GetRadarCell();

            // With no candidate, m_Exit stays false and the state keeps polling until something
            // calls Cancel. A state that Enter has already left fires nothing.
            if (!m_Exit && m_SelectedCell != null)
            {
                Accept();
            }

            return m_Exit;
        }

        public override void Accept()
        {
            Ability ability = m_Player.FindAbility(BS.Action.ActionRadar.TYPE_ID);

            BS.Action.ActionRadar doc = new BS.Action.ActionRadar(
                m_Player.playerId,
                ability,
                m_SelectedCell.id
            );

            EActionErrorCode result = m_Game.ExecuteAction(doc);

            if (result == EActionErrorCode.None)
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

        public override void Cancel()
        {
            Exit();
        }

        public override void Exit()
        {
            m_SelectedCell  = null;
            m_Exit          = true;
        }

        public override string GetInstructions()
        {
            return "Radar: Will reveal a random ship piece of your opponent";
        }
    }
}
