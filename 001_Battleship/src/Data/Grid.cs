/*
 * Holds one player's arena grid as a serializable flat cell list, and turns it at runtime into a
 * two-dimensional lookup with bounds. Resolve must run first: it binds the player, loads the arena
 * descriptor from the player's ArenaDescId, measures the bounds, and fills the row/column array.
 * The indexers and bounds depend on that work. The counting methods walk the flat list, so they
 * work on cell states whether or not Resolve has run.
 */
using UnityEngine;

using Battleship.Data.Descriptor;

namespace Battleship.Data
{
	[System.Serializable]
	public class Grid
	{
		[System.NonSerialized, Newtonsoft.Json.JsonIgnore]
		private ArenaDesc m_Descriptor;
		[SerializeField]
		private Cell[] m_CellList;

		// probably should be in a separate runtime data class

		private Bounds m_Bounds;
		private Cell[,] m_Cells;
		[System.NonSerialized]
		private GamePlayer m_Player;
		private bool m_IsDirty;

		[Newtonsoft.Json.JsonIgnore]
		public ArenaDesc descriptor
		{
			get{ return m_Descriptor; }
			set{ m_Descriptor = value; }
		}

		public Bounds bounds
		{
			get{ return m_Bounds; }
		}

		[Newtonsoft.Json.JsonIgnore]
		public GamePlayer player
		{
			get{ return m_Player; }
		}

		public Cell[] cellList
		{
			get { return m_CellList; }
			set { m_CellList = value; }
		}

		public bool IsDirty
		{
			get{ return m_IsDirty; }
			set{ m_IsDirty = value; }
		}

		/// <summary>
		/// Returns true when every cell that holds a ship has a hit compartment, and also when the
		/// list is empty or holds no ships at all.
		/// </summary>
		public bool AllShipsDestroyed()
		{
			for( int i = 0; i < m_CellList.Length; i++ )
			{
				if( m_CellList[i].ship != null && m_CellList[i].GetShipCompartment().IsHit() == false )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Resolve order matters: the bounds must be calculated before the array is sized, and each
		/// cell is bound to this grid only after it is stored.
		/// </summary>
		public void Resolve( GamePlayer player )
		{
			m_Player = player;
			descriptor = DataStore.LoadArenaDesc( m_Player.ArenaDescId );

			m_Bounds = CalculateBounds();

			// Cells are stored at their raw row/col ids with no offset by the minimum coordinate,
			// so the ids are expected to start at zero.
			m_Cells = new Cell[ m_Bounds.h, m_Bounds.w ];
            int cCellListLengeth = m_CellList.Length;
			for( int i = 0; i < cCellListLengeth; i++ )
			{
				Cell cell = m_CellList[i];
				m_Cells[ cell.id.row, cell.id.col ] = cell;
				cell.Resolve(this);
			}
		}

		public Cell this[Coord c]
		{
			get{ return this[c.row, c.col]; }
		}

		/// <summary>
		/// Returns null for any row or column outside the resolved bounds instead of throwing, so
		/// callers can probe neighbouring cells freely.
		/// </summary>
		[SerializeField]
		public Cell this[int r, int c]
		{
			get
			{
				if( r < 0 || c < 0 ){ return null; }
				if( r >= m_Bounds.h ){ return null; }
				if( c >= m_Bounds.w ){ return null; }
				return m_Cells[r, c];
			}
		}

		/// <summary>
		/// Scans x and y separately, so min and max may come from different cells and need not be
		/// real cell coordinates.
		/// </summary>
		public void CalculateMinMaxCoord( out Coord min, out Coord max )
		{
            min = new Coord(int.MaxValue, int.MaxValue);
            max = new Coord(int.MinValue, int.MinValue);
			for( int i = 0; i < m_CellList.Length; i++ )
			{
				Coord c = m_CellList[i].id;
				min.x = Mathf.Min( min.x, c.x );
				min.y = Mathf.Min( min.y, c.y );
				max.x = Mathf.Max( max.x, c.x );
				max.y = Mathf.Max( max.y, c.y );
			}
		}

		/// <summary>
		/// Width and height are inclusive spans. For example, x from 0 to 9 gives w = 9 - 0 + 1 =
		/// 10.
		/// </summary>
		public Bounds CalculateBounds()
		{
			Coord min, max;
			CalculateMinMaxCoord( out min, out max );

			return new Bounds()
			{
				w = (max.x - min.x) + 1,
				h = (max.y - min.y) + 1,
			};
		}

        /// <summary>
        /// Counts MINE, PROBE and SHIELD cells as not yet attacked, together with UNATTACKED.
        /// </summary>
        private int _GetNumUnattackedCells()
        {
            int unAttacked = 0;
            int cCellListLenght = m_CellList.Length;
            for (int i = 0; i < cCellListLenght; i++)
            {
                var state = m_CellList[i].state;
                if (state == Cell.State.MINE || state == Cell.State.PROBE || state == Cell.State.SHIELD || state == Cell.State.UNATTACKED)
                {
                    unAttacked++;
                }
            }
            return unAttacked;
        }

		public int GetNumCellsWithState( Cell.State state )
		{
			int num = 0;
			for( int i = 0; i < m_CellList.Length; i++ )
			{
				if( m_CellList[i].state == state )
				{
					++num;
				}
			}
			return num;
		}

		public int GetNumMisses()
		{
			int numMisses = 0;
			for( int i = 0; i < m_CellList.Length; i++ )
			{
				if( m_CellList[i].state == Cell.State.MISS )
				{
					++numMisses;
				}
			}
			return numMisses;
		}

        /// <summary>
        /// One minus the unattacked share. For example, 100 cells with 30 unattacked give 1 - 0.3 =
        /// 0.7. An empty list gives 0/0 and so NaN.
        /// </summary>
        public float GetAreaDestroyedPercentage()
        {
			return 1f-(_GetNumUnattackedCells()/(float)(m_CellList.Length));
        }
    }
}
