/*
 * Holds the colour palette for grid cells and ship compartments and picks a colour from a cell's
 * state. Each lookup appears twice with the same branches, once for scene views and once for UI
 * views; the UI cell version adds one end-of-game case. Cell colour follows a fixed priority: hits
 * first, then radar on the attack grid, then misses and exploded mines, then shields and hidden
 * contents that only the defence grid shows, with water as the fallback.
 */
using Battleship.Data;
using Battleship.Data.Logic;
using Battleship.View;
using FENLEREN;
using UnityEngine;

namespace Battleship.Style
{
    public class GridStyle : ScriptableObject
    {
        public Color32 m_WaterColour;
        public Color32 m_ShipColour;
        public Color32 m_OpponentShipColour;
        public Color32 m_ShipOutlineColour;
        public Material m_ShipOutlineMaterial;
        public Color32 m_GhostShipColour;
        public Color32 m_MissColour;
        public Color32 m_HitColour;
        public Color32 m_NearMissColour;
        public Color32 m_MineColour;
        public Color32 m_ExplodedMineColour;
        public Color32 m_DestroyedShipColour;
        public Color32 m_RadarColour;
        public Color32 m_ShieldColour;
        public Color32 m_BrokenShieldColour;
        public Color32 m_DecoyColour;

        /// <summary>
        /// A hit compartment takes the destroyed or hit colour depending on whether its whole ship
        /// is destroyed. Otherwise, the cell's shield state takes precedence over the plain ship
        /// colour.
        /// </summary>
        public Color32 GetShipCompartmentColour(UIPlayerShipCompartmentView view, Cell cell)
        {
            if (view.shipView.ship[view.compartmentIndex].state == ShipCompartment.State.HIT)
            {
                if (GridLogic.IsShipDestroyed(view.shipView.ship))
                {
                    return m_DestroyedShipColour;
                }
                return m_HitColour;
            }
            else
            {
                if (cell.state == Cell.State.BROKEN_SHIELD)
                {
                    return m_BrokenShieldColour;
                }
                else if (cell.state == Cell.State.SHIELD)
                {
                    return m_ShieldColour;
                }
                return m_ShipColour;
            }
        }

        /// <summary>
        /// Follows the same rules as the UI overload above, for scene compartment views.
        /// </summary>
        public Color32 GetShipCompartmentColour(PlayerShipCompartmentView view, Cell cell)
        {
            if (view.shipView.ship[view.compartmentIndex].state == ShipCompartment.State.HIT)
            {
                if (GridLogic.IsShipDestroyed(view.shipView.ship))
                {
                    return m_DestroyedShipColour;
                }
                return m_HitColour;
            }
            else
            {
                if (cell.state == Cell.State.BROKEN_SHIELD)
                {
                    return m_BrokenShieldColour;
                }
                else if (cell.state == Cell.State.SHIELD)
                {
                    return m_ShieldColour;
                }
                return m_ShipColour;
            }
        }

        /// <summary>
        /// defence selects the player's own grid. Checks run in order and the first match wins, so
        /// a HIT cell never shows radar or shield colours.
        /// </summary>
        public Color32 GetCellColour(bool defence, CellView cell)
        {
            if (cell.data.state == Cell.State.HIT)
            {
                // The destroyed colour applies to every hit cell of a fully destroyed ship, not
                // only to the final hit.
                if (GridLogic.IsShipDestroyed(cell.data.ship))
                {
                    return m_DestroyedShipColour;
                }
                return m_HitColour;
            }
            else if (cell.data.state == Cell.State.HIT_DECOY)
            {
                return m_HitColour;
            }

            else if (cell.data.ship != null 
                && cell.data.GetShipCompartment().state == ShipCompartment.State.RADAR
                && !defence)
            {
                // Compartments in RADAR state are coloured only on the attack grid. The ship null
                // check runs first, so GetShipCompartment is called only on ship cells.
                return m_RadarColour;
            }

            if (cell.data.state == Cell.State.EXPLODED_MINE)
            {
                return m_ExplodedMineColour;
            }
            else if (cell.data.state == Cell.State.MISS || cell.data.state == Cell.State.PROBE)
            {
                return m_MissColour;
            }
            else if (cell.data.state == Cell.State.NEAR_MISS)
            {
                return m_NearMissColour;
            }
            else if (cell.data.state == Cell.State.BROKEN_SHIELD
                && !defence) // hide for non defense tiles
            {
                return m_ShieldColour;
            }
            else
            {
                // Only the defence grid reaches these cases, so on the attack grid, mines, decoys,
                // intact shields and intact ships fall through to water. For example, a MINE cell
                // returns m_MineColour on defence and m_WaterColour on attack.
                if (defence)
                {
                    if (cell.data.state == Cell.State.MINE)
                    {
                        return m_MineColour;
                    }
                    else if (cell.data.state == Cell.State.DECOY)
                    {
                        return m_DecoyColour;
                    }
                    else if (cell.data.ship != null)
                    {
                        if (cell.data.state == Cell.State.SHIELD)
                        {
                            return m_ShieldColour;
                        }
                        else if (cell.data.state == Cell.State.BROKEN_SHIELD)
                        {
                            return m_BrokenShieldColour;
                        }
                        return m_ShipColour;
                    }
                }
            }

            return m_WaterColour;
        }
        /// <summary>
        /// Uses the same priority as the CellView overload, reading the data and state once into
        /// locals.
        /// </summary>
        public Color32 GetCellColour(bool defence, UICellView cell)
        {
            var cellData = cell.data;
            var cellState = cellData.state;

            if (cellState == Cell.State.HIT)
            {
                if (GridLogic.IsShipDestroyed(cell.data.ship))
                {
                    return m_DestroyedShipColour;
                }
                return m_HitColour;
            }
            else if (cellState == Cell.State.HIT_DECOY)
            {
                return m_HitColour;
            }

            else if (cellData.ship != null 
                && cellData.GetShipCompartment().state == ShipCompartment.State.RADAR
                && !defence)
            {
                return m_RadarColour;
            }

            if (cellState == Cell.State.EXPLODED_MINE)
            {
                return m_ExplodedMineColour;
            }
            else if (cellState == Cell.State.MISS || cellState == Cell.State.PROBE)
            {
                return m_MissColour;
            }
            else if (cellState == Cell.State.NEAR_MISS)
            {
                return m_NearMissColour;
            }
            else if (cellState == Cell.State.BROKEN_SHIELD
                && !defence) // hide for non defense tiles
            {
                return m_ShieldColour;
            }
            else
            {
                if (defence)
                {
                    if (cellState == Cell.State.MINE)
                    {
                        return m_MineColour;
                    }
                    else if (cellState == Cell.State.DECOY)
                    {
                        return m_DecoyColour;
                    }
                    else if (cellData.ship != null)
                    {
                        if (cellState == Cell.State.SHIELD)
                        {
                            return m_ShieldColour;
                        }
                        else if (cellState == Cell.State.BROKEN_SHIELD)
                        {
                            return m_BrokenShieldColour;
                        }
                        else if(Singleton<GameController>.Instance.GetGame().m_Ended)
                        {
                            // Once the game has ended, intact unshielded ship cells on the defence
                            // grid take the opponent ship colour. This needs a GameController
                            // singleton with a current game whenever such a cell is coloured.
                            return m_OpponentShipColour;
                        }
                        return m_ShipColour;
                    }
                }
            }

            return m_WaterColour;
        }
    }
}
