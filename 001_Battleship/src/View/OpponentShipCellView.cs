/*
 * Shows one compartment of an opponent ship as a flat coloured tile. Init places the tile from the
 * compartment's coordinates and paints it; Refresh repaints it, and IsReady checks that the
 * painted colour still matches the one the compartment state calls for.
 */
using Battleship.Data;
using Battleship.Data.Logic;
using Battleship.Style;
using UnityEngine;

namespace Battleship.View
{
    public class OpponentShipCellView : MonoBehaviour, IView
    {
        private ShipCompartment m_Compartment = null;

        private Color m_Color = Color.white;

        float m_CellSize = 0.95f;
        float m_CellSpacing = 0.05f;

        [SerializeField]
        GridStyle m_GridStyle;

        public bool IsReady()
        {
            return m_Color == GetColorForCompartment();
        }

        private Color GetColorForCompartment()
        {
            // A destroyed ship takes precedence, so its compartments show the hit colour even if
            // they were radar-revealed.
            if (GridLogic.IsShipDestroyed(m_Compartment.ship))
                return m_GridStyle.m_HitColour;
            else if (m_Compartment.state == ShipCompartment.State.RADAR)
                return m_GridStyle.m_RadarColour;
            // By default show normal
            return Color.white;
        }

        public void Refresh(bool instant)
        {
            m_Color = GetColorForCompartment();
            GetComponent<MeshRenderer>().material.color = m_Color;
        }
        public void Init(ShipCompartment compartment)
        {
            m_Compartment = compartment;

            // Fix position.
            Vector3 compPos = gameObject.transform.localPosition;
            // Each cell step is 1.0 unit, with x growing right and y growing downward; compartment
            // (2, 3) lands at (2, -3).
            compPos.x = (m_CellSize + m_CellSpacing) * compartment.id.x;
            compPos.y = -(m_CellSize + m_CellSpacing) * compartment.id.y;
            gameObject.transform.localPosition = compPos;
            gameObject.transform.localScale = new Vector3(1f, 1f, 0.1f);

            Refresh(true);
        }
        public void Destroy()
        {
            Destroy(this.gameObject);
        }
        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
