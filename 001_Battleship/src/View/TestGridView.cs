/*
 * Builds and maintains the 3D board for one player's grid: one CellView for each non-null cell
 * and, on the local player's grid only, one PlayerShipView for each ship in the fleet. Refresh
 * rebinds cells and ships when the grid data is dirty, rebuilds the fleet views when FleetDirty is
 * set, and then refreshes every cell and ship view. IsReady is true only when the grid is clean
 * and every cell and ship view is ready. CellView reaches back through playerShipView to update
 * compartment colours.
 */
using UnityEngine;
using Random = UnityEngine.Random;

using Battleship.Data;
using Battleship.Data.Logic;
using Battleship.View.Grid;
using Battleship.Style;

namespace Battleship.View
{
    public class TestGridView : MonoBehaviour, IGridView, IView
    {
        public Data.Bounds m_GridBounds;

        private bool m_Defence = false;

        public Transform m_CellPrefab;
        public Transform m_ShipCompartmentPrefab;
        public Transform m_DeployShipSlotPrefab;

        float m_CellSize = 0.95f;
        float m_CellSpacing = 0.05f;

        [SerializeField]
        GridStyle m_GridStyle;

        public GridStyle gridStyle { get { return m_GridStyle; } }

        public CellView[] m_Cells = null;

        // Player owner for this grid.
        private GamePlayer m_Player;
        private PlayerShipView[] m_PlayerFleet = new PlayerShipView[0];

        public PlayerShipView[] playerShipView
        {
            get { return m_PlayerFleet; }
        }

        // Id of the grid.
        private int m_Id;
        public IGridAttachmentFactory attachmentFactory { get { return null; } }

        public void Construct(int id, bool defence, GamePlayer player, EClientType clientType, int playerIdx = 0)
        {
            m_Id = id;
            m_Player = player;
            Data.Grid grid = player.grid;
            this.m_Defence = defence;

            // Move grid view accordingly.
            Vector3 pos = transform.position;
            // Grid id 0 sits at x = 0 and any other id at x = 20.
            pos.x = (m_Id == 0) ? 0 : 20;
            transform.position = pos;

            m_GridBounds = grid.bounds;
            // Cells are stored row-major with i = r * w + c; for example w = 10 and i = 23 give r
            // = 2 and c = 3.
            int gridSize = m_GridBounds.w * m_GridBounds.h;

            m_Cells = new CellView[gridSize];

            // Raises the origin by the grid's full height so that row 0 is drawn at the top and
            // later rows step downward.
            Vector3 offsetPos = new Vector3(0, (m_CellSize + m_CellSpacing) * m_GridBounds.h);
            for (int i = 0; i < gridSize; i++)
            {
                int r = i / m_GridBounds.w;
                int c = i % m_GridBounds.w;

                // A null grid entry leaves a null slot in m_Cells, and the loops over m_Cells skip
                // null slots.
                if (grid[r, c] == null)
                    continue;
                
                m_Cells[i] = Instantiate(m_CellPrefab, transform).GetComponent<CellView>();
                m_Cells[i].transform.localPosition = offsetPos + new Vector3((m_CellSize + m_CellSpacing) * c, -(m_CellSize + m_CellSpacing) * r);
                m_Cells[i].transform.localScale = new Vector3(m_CellSize, m_CellSize, m_Cells[i].transform.localScale.z);
                m_Cells[i].data = grid[r, c];
                m_Cells[i].defence = this.m_Defence;
                m_Cells[i].gridStyle = m_GridStyle;
                // An instant refresh paints the starting colour without a projectile animation.
                m_Cells[i].Refresh(true);
            }

            // Playershipview creation. This shouldnt be created for double player.
            CreatePlayerFleet();
        }
        private void CreatePlayerFleet()
        {
            // Only the local player's grid gets ship views; other grids keep an empty array, so
            // the fleet loops do nothing for them.
            if (m_Player.playerId != FENLEREN.Singleton<GameController>.Instance.GetGame().GetLocalPlayer().playerId)
                return;

            // Destroys the old ship views before the array is replaced, so repeated rebuilds do
            // not leave orphaned objects behind.
            ClearPlayerFleet();

            m_PlayerFleet = new PlayerShipView[m_Player.fleet.Length];
            for (int i = 0; i < m_Player.fleet.Length; ++i)
            {
                PlayerShipView s = new GameObject("Ship")
                {
                    transform = {
                        parent = transform,
                        rotation = new Quaternion(),
                        localPosition = new Vector3(0f,0f,0f),
                        localScale = new Vector3(1f, 1f, 1f)
                    }
                }.AddComponent<PlayerShipView>();

                s.Init(this, m_Player.fleet[i]);
                // These ship views only display the fleet, so their input is turned off.
                s.EnableInput(false);
                m_PlayerFleet[i] = s;
            }
        }
        private void ClearPlayerFleet()
        {
            for (int i = 0; i < m_PlayerFleet.Length; ++i)
            {
                Destroy(m_PlayerFleet[i].gameObject);
            }
        }
        public void Destroy()
        {
            // Destroy all cells.
            for (int i = 0; i < m_Cells.Length; ++i)
            {
                if (m_Cells[i] != null)
                {
                    m_Cells[i].Destroy();
                }
            }

            // Clean up player fleet.
            for (int i = 0; i < m_PlayerFleet.Length; ++i)
            {
                m_PlayerFleet[i].Destroy();
            }

            Destroy(this.gameObject);
        }
        /// <summary>
        /// Linear search over all cells by coordinate; returns null when no cell matches.
        /// </summary>
        public ICellView GetCellByCoordinate(Coord coord)
        {
            for (int i = 0; i < m_Cells.Length; ++i)
            {
                if (m_Cells[i] != null && m_Cells[i].data.id == coord)
                    return m_Cells[i];
            }

            return null;
        }

        public CellView GetCellByLocation(Coord coord)
        {
            for (int i = 0; i < m_Cells.Length; ++i)
            {
                if (m_Cells[i] != null && m_Cells[i].data.id == coord)
                    return m_Cells[i];
            }

            return null;
        }

        public ICellView GetCellByPosition(Vector2 worldPosition)
        {
            return null;
        }

        public bool IsReady()
        {
            // A dirty grid means new data has not yet been pushed into the cell views, so the grid
            // is not ready whatever the cells report.
            if (m_Player.grid.IsDirty)
                return false;

            for (int i = 0; i < m_Cells.Length; ++i)
            {
                if (m_Cells[i] != null && !m_Cells[i].IsReady())
                    return false;
            }

            for (int i = 0; i < m_PlayerFleet.Length; ++i)
            {
                if (!m_PlayerFleet[i].IsReady())
                    return false;
            }

            return true;
        }

        public void Refresh(bool instant)
        {
            // When the grid is dirty, bounds are re-read and each cell and ship view is rebound to
            // the current data objects; the flag is then cleared so IsReady can succeed.
            if (m_Player.grid.IsDirty)
            {
                m_GridBounds = m_Player.grid.bounds;

                int gridSize = m_GridBounds.w * m_GridBounds.h;
                for (int i = 0; i < gridSize; ++i)
                {
                    int r = i / m_GridBounds.w;
                    int c = i % m_GridBounds.w;

                    if (m_Player.grid[r, c] != null)
                    {
                        m_Cells[i].data = m_Player.grid[r, c];
                        m_Cells[i].Refresh(instant);
                    }
                }

                for (int i = 0; i < m_PlayerFleet.Length; ++i)
                {
                    m_PlayerFleet[i].SetShip(m_Player.fleet[i]);
                }

                m_Player.grid.IsDirty = false;
            }

            // A FleetDirty flag on the local player rebuilds all ship views from the current
            // fleet.
            if (m_Player.playerId == FENLEREN.Singleton<GameController>.Instance.GetGame().GetLocalPlayer().playerId)
            {
                if (m_Player.FleetDirty)
                {
                    CreatePlayerFleet();
                    m_Player.FleetDirty = false;
                }
            }

            // Every cell is refreshed on each call, even when the grid is clean, so a pending
            // colour change or animation in a cell keeps moving forward.
            for (int i = 0; i < m_Cells.Length; ++i)
            {
                if (m_Cells[i] != null)
                    m_Cells[i].Refresh(instant);
            }

            for (int i = 0; i < m_PlayerFleet.Length; ++i)
            {
                m_PlayerFleet[i].Refresh(instant);
            }
        }

        public GridStyle GetStyle()
        {
            return m_GridStyle;
        }
    }
}
