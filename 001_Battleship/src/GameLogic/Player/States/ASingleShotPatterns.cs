/*
 * The AI uses this helper to judge a cell on the opponent's grid against hits already made.
 * FitsAttackPattern returns 1 when a straight line of at least two HIT cells runs out from the
 * cell. It returns 2 when destroyed compartments sit on both sides of the cell along one axis, and
 * 0 otherwise. CanBePartOfShip asks whether any active ship, shifted by the offset between the
 * cell and a destroyed neighbour, would land its hit compartments on attackable cells.
 */
using UnityEngine;
using BD    = Battleship.Data;
using BL    = Battleship.Data.Logic;
using FENLEREN.Debugging;
using BS = Battleship.Data;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Player.States
{
    public class ASingleShotPatterns
    {
        private BD.Game     m_Game;
        private BD.Grid     m_AttackGrid;

        public ASingleShotPatterns(Game game, GamePlayer player)
        {
            m_Game      = game;
            m_AttackGrid = m_Game.GetOpponentForPlayer(player.playerId).grid;
        }

        // this is a pretty dumb route, considering that this entire class is so poorly architected
        // because of time constraints, we have to go this route, but we should be keeping track
        // of whether other compartments in a sequence are destroyed. applying this branched logic here
        // is not the way forward - it's just to fit in shit when we need to
        // 
        public int FitsAttackPattern( BD.Cell cell, List<ShipCompartment> destroyedComps)
        {
            Coord cid           = cell.id;
            Coord left          = new Coord(cid.col - 1, cid.row);
            Coord right         = new Coord(cid.col + 1, cid.row);
            Coord bot           = new Coord(cid.col, cid.row+1);
            Coord top           = new Coord(cid.col, cid.row-1);
            int hzDestroyed     = 0;
            int vtDestroyed     = 0;

            // A run of hits is checked first, so a cell beside two HITs in a row scores 1 even
            // when destroyed compartments would also give 2.
            if (_CompartmentsInSequence(cell))
            {
                return 1;
            }

            // The counters carry across iterations. Destroyed compartments at both left and right
            // bring hzDestroyed to 2 and return 2, while one neighbour on each axis leaves both
            // counters at 1 and gives 0.
            foreach (ShipCompartment comparter in destroyedComps)
            {

                Cell c = m_AttackGrid[comparter.GetGridCoord()];
                if (_GapInCompartments( c.id, left, right, top, bot, ref hzDestroyed, ref vtDestroyed))
                    return 2;
            }

            return 0; // no destroyed comps left or right/top/bot
        }

        public bool CanBePartOfShip(BD.Cell c, ShipCompartment neighbourDestroyed)
        {
            M.LogF
            (
                "AI.SingleShotPatterns", 
                "canbepartofship " + c.id+ " " + neighbourDestroyed.GetGridCoord()
            );
            List<Ship>  ships = m_AttackGrid.player.GetActiveShips();
            foreach (Ship s in ships)
            {
                if (_CellsFitShip(s, c, neighbourDestroyed))
                    return true;
            }
            M.LogF
            (
                "AI.SingleShotPatterns",
                "canbepartofship " + c.id + " " + neighbourDestroyed.GetGridCoord()+ " return False"
            );
            return false;
            
        }

        private bool _CellsFitShip(BD.Ship s, BD.Cell neighbour, ShipCompartment compDestroyed)
        {
            // get cell for destroyed

            Cell    destroyedCell = m_AttackGrid[ compDestroyed.GetGridCoord()];
            // The offset is the step from the destroyed cell to the neighbour. For a neighbour one
            // column right of the destroyed cell, each hit compartment is tested one column
            // further right.
            BD.Coord distance = neighbour.id - destroyedCell.id;

            List<ShipCompartment>   comps = new List<ShipCompartment>( s.compartmentList);
            foreach (ShipCompartment c in comps)
            {
                if (c.IsHit())
                {
                    Coord id = c.id;
                    Coord coord = c.GetGridCoord() + distance;
                    Cell c2 = m_AttackGrid[ coord];
                    // The null check covers coordinates for which the grid indexer gives no cell.
                    // Only an attackable cell at the shifted spot counts as room for the ship.
                    if (c2!=null && c2.IsAttackable(false,true))
                        return true;
                }
            }
            return false;
        }

        private bool _CompartmentsInSequence( Cell c)
        {
            Coord id = c.id;
            // crawl the four compass directions
            if (_CompartmentsInSequence( c, 0, -1)>1)
                return true;
            if (_CompartmentsInSequence( c, 0, 1)>1)
                return true;

            if (_CompartmentsInSequence(c, -1, 0) > 1)
                return true;
            if (_CompartmentsInSequence(c, 1, 0) > 1)
                return true;

            return false;
        }

        private int _CompartmentsInSequence( Cell c, int rowIncr, int colIncr)
        {
            Coord newCoord = new Coord(c.id.col + colIncr, c.id.row + rowIncr);
            Cell c2 = m_AttackGrid[newCoord];
            // Recursion stops at the first cell that is missing or not HIT, so the result is the
            // length of the unbroken run.
            if (c2 != null && (c2.state == Cell.State.HIT))
                return 1 + _CompartmentsInSequence(c2, rowIncr, colIncr);

            return 0;
        }


        private bool _GapInCompartments(Coord cid, Coord left, Coord right, Coord top, Coord bot, ref int hzDestroyed, ref int vtDestroyed)
        {
            // A destroyed compartment that is not a direct neighbour increments neither counter.
            if (cid == left || cid == right)
                hzDestroyed += 1;
            else if (cid == top || cid == bot)
                vtDestroyed += 1;

            return hzDestroyed == 2 || vtDestroyed == 2;
        }

        
    }
}
