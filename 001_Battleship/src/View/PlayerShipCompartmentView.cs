/*
 * One clickable, coloured cell of a player ship model, tied back to its PlayerShipView and
 * compartment index by Init. Its colour comes either from the ship view's style for a given cell
 * or directly from SetColour. The last colour applied is cached for IsUpdated.
 */
using UnityEngine;

namespace Battleship.View
{
    public class PlayerShipCompartmentView : MonoBehaviour, IView
    {
        private PlayerShipView m_ShipView;
        private int m_CompartmentIndex;
        private Collider m_Collider;
        private Color m_Colour;

        public PlayerShipView shipView
        {
            get { return m_ShipView; }
        }

        public int compartmentIndex
        {
            get { return m_CompartmentIndex; }
        }

        /// <summary>
        /// Caches the object's Collider, so EnableInput works only after Init.
        /// </summary>
        public void Init(PlayerShipView shipView, int compartmentIndex)
        {
            m_ShipView = shipView;
            m_CompartmentIndex = compartmentIndex;
            m_Collider = gameObject.GetComponent<Collider>();
        }

        public void EnableInput(bool enable)
        {
            m_Collider.enabled = enable;
        }

        public void Refresh(bool instant)
        {
        }

        /// <summary>
        /// True when the cached colour equals what the style would now give for this cell, so a
        /// call to UpdateColour can be skipped.
        /// </summary>
        public bool IsUpdated(Data.Cell cell)
        {
            return m_Colour == m_ShipView.style.GetShipCompartmentColour(this, cell);
        }

        public void UpdateColour(Data.Cell cell)
        {
            m_Colour = m_ShipView.style.GetShipCompartmentColour(this, cell);
            GetComponent<MeshRenderer>().material.color = m_Colour;
        }

        public void SetColour(Color colour)
        {
            m_Colour = colour;
            GetComponent<MeshRenderer>().material.color = colour;
        }

        public bool IsReady()
        {
            return true;
        }

        public void Destroy()
        {
        }
    }
}
