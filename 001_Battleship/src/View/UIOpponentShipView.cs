/*
 * Builds a vertical strip of cell views for one opponent ship and passes readiness, refresh and
 * destruction on to every cell. Init must run first. It sizes the cell array from the ship's
 * compartment list, places the ship by its index, and creates and initialises one cell per
 * compartment.
 */
#define VALIDATE
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.UI;
using Battleship.Audio;
using Battleship.Style;

namespace Battleship.View {
    public class UIOpponentShipView : MonoBehaviour, IView {
        
        [SerializeField] private GameObject m_CellViewPrefab = null;
        
        private float m_ShipSpacingY = 5.5f; 
        
        private UIOpponentShipCellView[] m_CellViews = null;
        
        public void Init( int index, Ship ship ) {
            m_CellViews = new UIOpponentShipCellView[ ship.compartmentList.Length ];

            // Ships stack downward 5.5 units apart, so index 2 sits at y = -11.
            Vector3 pos = new Vector3( 0, index * m_ShipSpacingY * -1 );
            transform.localPosition = pos;
            transform.localScale = new Vector3( 1f, 1f, 1f );

            for (int i = 0; i < ship.compartmentList.Length; ++ i ) {
                GameObject cellObj = Instantiate( m_CellViewPrefab );
                cellObj.transform.parent = transform;
                // The position is zeroed here, and the cell's own Init then moves it to its
                // compartment coordinate inside this ship.
                cellObj.transform.localPosition = Vector3.zero;
                cellObj.transform.localRotation = Quaternion.identity;

                m_CellViews[ i ] = cellObj.GetComponent<UIOpponentShipCellView>();
                m_CellViews[ i ].Init( ship.compartmentList[ i ] );
            }
        }

        /// <summary>
        /// True only when every cell is ready, so a ship with no compartments counts as ready.
        /// </summary>
        public bool IsReady() {
            for (int i = 0; i < m_CellViews.Length; ++ i ) {
                if (!m_CellViews[i].IsReady()) {
                    return false;
                }
            }

            return true;
        }

        public void Destroy() {
            for (int i = 0; i < m_CellViews.Length; ++ i ) {
                m_CellViews[ i ].Destroy();
            }

            GameObject.Destroy( gameObject );
        }

        public void Refresh( bool instant ) {
            for (int i = 0; i < m_CellViews.Length; ++ i ) {
                m_CellViews[i].Refresh( instant );
            }
        }
    }

} // namespace Battleship.View
