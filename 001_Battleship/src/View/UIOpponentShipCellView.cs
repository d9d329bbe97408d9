/*
 * Colours one compartment cell of an opponent's ship by that compartment's state and places the
 * cell at its compartment coordinate. Init stores the compartment, positions the cell, caches its
 * Image and paints it. Refresh recomputes the colour, and IsReady reports whether the painted
 * colour still matches the current state.
 */
#define VALIDATE

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Battleship.Data;
using Battleship.Data.Logic;
using Battleship.UI;
using Battleship.Audio;
using Battleship.Style;

namespace Battleship.View {
    public class UIOpponentShipCellView : MonoBehaviour, IView {

        private ShipCompartment m_Compartment = null;
        private Color m_Color = Color.white;

        [SerializeField] private GridStyle m_GridStyle = null;

        private Image m_Image = null;
        
        private float m_CellSize = 0.95f;
        private float m_CellSpacing = 0.05f;

        /// <summary>
        /// True when the colour set at the last Refresh still matches the compartment state; it
        /// turns false when the compartment changes and stays false until Refresh runs again.
        /// </summary>
        public bool IsReady() {
            return m_Color == GetColorForCompartment();
        }

        private Color32 GetColorForCompartment() {
            // A destroyed ship paints every one of its cells in the hit colour, which overrides
            // RADAR.
            if (GridLogic.IsShipDestroyed(m_Compartment.ship)) {
                return m_GridStyle.m_HitColour;
            }

            switch (m_Compartment.state) {
                case ShipCompartment.State.RADAR: return m_GridStyle.m_RadarColour;
            }
            return Color.white;
        }

        public void Refresh(bool instant) {

            m_Color = GetColorForCompartment();
            m_Image.color = m_Color;
        }

        public void Init(ShipCompartment compartment) {
            m_Compartment = compartment;

            Vector3 pos = transform.localPosition;
            // Cells step by size plus spacing, which is 1.0 units, so id (2,3) lands at (2, -3),
            // with rows growing downward.
            pos.x = (m_CellSize + m_CellSpacing) * compartment.id.x;
            pos.y = -(m_CellSize + m_CellSpacing) * compartment.id.y;
 
            transform.localPosition = pos; 
            transform.localScale = new Vector3( 1f, 1f, 0.1f );

            m_Image = GetComponent<Image>();
            Refresh( true );
        }

        public void Destroy() {
            GameObject.Destroy( gameObject );
        }

        // Use this for initialization
        void Start () {
		
        }

        // Update is called once per frame
        void Update () {
		
        }
    }

} // namespace Battleship.View
