/*
 * Shows one opponent ship as a row of cell views, one per compartment of the ship. Init builds the
 * cells. Refresh, IsReady and Destroy pass through to every cell, and Destroy also removes this
 * object.
 */
using UnityEngine;

namespace Battleship.View
{
    public class OpponentShipView : MonoBehaviour, IView
    {
        [SerializeField] private GameObject m_CellViewPrefab = null;
        private OpponentShipCellView[] m_CellViews = null;
        /// <summary>
        /// Vertical distance between ship rows: ship index n is placed at y = -5.5 * n, so index 2
        /// sits at -11.
        /// </summary>
        private float m_ShipSpacingY = 5.5f;

        /// <summary>
        /// Must run before the other methods, which loop over m_CellViews. Each cell prefab is
        /// parented here at local zero with identity rotation, and receives its compartment through
        /// its own Init.
        /// </summary>
        public void Init(int index, Data.Ship ship)
        {
            m_CellViews = new OpponentShipCellView[ship.compartmentList.Length];
            transform.localPosition = new Vector3(0, index * m_ShipSpacingY * -1);
            transform.localScale = new Vector3(1, 1, 1);
            for (int i = 0; i < ship.compartmentList.Length; i++)
            {
                GameObject cell = Instantiate(m_CellViewPrefab);
                cell.transform.parent = transform;
                cell.transform.localPosition = Vector3.zero;
                cell.transform.localRotation = Quaternion.identity;
                m_CellViews[i] = cell.GetComponent<OpponentShipCellView>();
                m_CellViews[i].Init(ship.compartmentList[i]);
            }
        }

        /// <summary>
        /// Ready only when every cell reports ready.
        /// </summary>
        public bool IsReady()
        {
            for (int i = 0; i < m_CellViews.Length; i++)
            {
                if (!m_CellViews[i].IsReady())
                {
                    return false;
                }
            }
            return true;
        }

        public void Destroy()
        {
            for (int i = 0; i < m_CellViews.Length; i++)
            {
                m_CellViews[i].Destroy();
            }
            Destroy(gameObject);
        }

        public void Refresh(bool instant)
        {

            for (int i = 0; i < m_CellViews.Length; i++)
            {
                m_CellViews[i].Refresh(instant);
            }
        }
    }
}
