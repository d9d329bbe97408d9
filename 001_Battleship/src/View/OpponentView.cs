/*
 * Shows the opponent's fleet as one OpponentShipView per ship. Init builds them from the
 * opponent's fleet. When the opponent's FleetDirty flag is set, Refresh first rebuilds them all
 * and clears the flag, then refreshes each ship view. IsReady reports false while the flag is set,
 * so readiness waits for a Refresh.
 */
using UnityEngine;

namespace Battleship.View
{
    public class OpponentView : MonoBehaviour, IView
    {
        /// <summary>
        /// Must carry an OpponentShipView component, which is read with GetComponent after each
        /// instantiation.
        /// </summary>
        [SerializeField] private GameObject m_OpponentShipViewPrefab;
        private OpponentShipView[] m_ShipViews;
        private Data.GamePlayer m_Opponent;

        /// <summary>
        /// Ship views are placed at local zero here; their Init then offsets each one by its fleet
        /// index.
        /// </summary>
        public void Init(Data.GamePlayer opponent)
        {
            m_Opponent = opponent;
            m_ShipViews = new OpponentShipView[opponent.fleet.Length];
            for (int i = 0; i < opponent.fleet.Length; i++)
            {
                GameObject newShip = Instantiate(m_OpponentShipViewPrefab);
                newShip.transform.parent = transform;
                newShip.transform.localRotation = Quaternion.identity;
                newShip.transform.localPosition = Vector3.zero;
                m_ShipViews[i] = newShip.GetComponent<OpponentShipView>();
                m_ShipViews[i].Init(i, opponent.fleet[i]);
            }
        }

        public bool IsReady()
        {
            if (m_Opponent.FleetDirty)
            {
                return false;
            }
            for (int i = 0; i < m_ShipViews.Length; i++)
            {
                if (!m_ShipViews[i].IsReady())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Old ship views are destroyed before new ones are made from the current fleet, and the
        /// flag is reset only after the rebuild. This way a fleet whose length changed is handled
        /// too.
        /// </summary>
        public void Refresh(bool instant)
        {
            if (m_Opponent.FleetDirty)
            {
                for (int i = 0; i < m_ShipViews.Length; i++)
                {
                    m_ShipViews[i].Destroy();
                }
                m_ShipViews = new OpponentShipView[m_Opponent.fleet.Length];
                for (int i = 0; i < m_Opponent.fleet.Length; i++)
                {
                    GameObject newShip = Instantiate(m_OpponentShipViewPrefab);
                    newShip.transform.parent = transform;
                    newShip.transform.localRotation = Quaternion.identity;
                    newShip.transform.localPosition = Vector3.zero;
                    m_ShipViews[i] = newShip.GetComponent<OpponentShipView>();
                    m_ShipViews[i].Init(i, m_Opponent.fleet[i]);
                }
                m_Opponent.FleetDirty = false;
            }
            for (int i = 0; i < m_ShipViews.Length; i++)
            {
                m_ShipViews[i].Refresh(instant);
            }
        }

        /// <summary>
        /// Destroys every ship view, each of which removes its own object, then removes this
        /// object.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < m_ShipViews.Length; i++)
            {
                m_ShipViews[i].Destroy();
            }
            Destroy(gameObject);
        }
    }
}
