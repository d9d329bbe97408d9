/*
 * Holds the colours for a player's grid and for ship outlines and fills, with separate colours for
 * a ship in an invalid position.
 */
using UnityEngine;
using UnityEngine.UI;
    
namespace Battleship.Style
{
    public class PlayerGridColours : ScriptableObject
    {
        public Color32 m_GridOutlineColour;
        public Color32 m_GridCellOutlineColour;
        public Color32 m_CellPatternColour;
        public Color32 m_ShipOutlineColour;
        public Color32 m_ShipFillColour;
        public Color32 m_InvalidShipOutlineColour;
        public Color32 m_InvalidShipFillColour;
    }
}
