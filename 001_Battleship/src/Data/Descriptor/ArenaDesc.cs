/*
 * ArenaDesc.cs
 *
 */

namespace Battleship.Data.Descriptor {
	using System;
	using System.Linq;
	using UnityEngine;
	using FENLEREN;

	using Newtonsoft.Json;


	[Serializable]
	public class ArenaDesc {
		[SerializeField]
		public string id;

		[SerializeField]
		private string name;

		[SerializeField]
		public CellDesc [] cells;

		[NonSerialized]
		private Bounds m_Bounds;

		[NonSerialized]
		[JsonIgnore]
		public string assetId;

		public Bounds bounds {
			get {
				return m_Bounds;
			}
		}

		/// <summary>
		/// Returns null for a row or column outside bounds, and for an in-bounds position that no
		/// cell lists. The lookup is a linear scan comparing Coord(c, r), so the column is x and
		/// the row is y.
		/// </summary>
		public CellDesc this[int r, int c] {
			get {
				if (r < 0 || r >= m_Bounds.h) {
					return null;
				}

				if (c < 0 || c >= m_Bounds.w) {
					return null;
				}

				Coord id = new Coord(c, r);
				for (int i = 0; i < cells.Length; i++) {
					if (cells[i].id == id) {
						return cells[i];
					}
				}

				return null;
			}
		}

		public string description {
			get {
				return string.Format(
					"{0} {1}x{2} {3} cells", 
					name, m_Bounds.w, m_Bounds.h,
					cells.Length);
			}
		}

		/// <summary>
		/// Must run before bounds, the indexer or description are used, because m_Bounds is set
		/// only here. Example: cells spanning x 0..9 and y 0..7 give bounds 10 wide and 8 high.
		/// assetId is set only when "Classic" appears after index 0, and it takes the prefix before
		/// it.
		/// </summary>
		public void Resolve() {
			Coord min, max;
			this.CalculateMinMaxCoord(out min, out max);
			m_Bounds = new Bounds(max.x + 1 - min.x, max.y + 1 - min.y);

			int i = this.id.IndexOf("Classic");
			if (i > 0) {
				this.assetId = this.id.Substring(0,i);
			}
		}

		/// <summary>
		/// Starts min at int.MaxValue and max at int.MinValue so that the first cell sets both
		/// corners.
		/// </summary>
		private void CalculateMinMaxCoord(out Coord min, out Coord max) {
			min = new Coord(int.MaxValue, int.MaxValue);
			max = new Coord(int.MinValue, int.MinValue);

			for (int i = 0; i < this.cells.Length; ++i) {
				Coord id = this.cells[i].id;

				min.x = System.Math.Min(min.x, id.x);
				min.y = System.Math.Min(min.y, id.y);

				max.x = System.Math.Max(max.x, id.x);
				max.y = System.Math.Max(max.y, id.y);
			}
		}

		/// <summary>
		/// Creates one UNATTACKED Cell per CellDesc, in the same order as cells, and keeps the
		/// descriptor on the grid.
		/// </summary>
		public static Grid CreateGridInstance(ArenaDesc arenaDesc) {
			var grid = new Grid();

			grid.cellList = new Cell[arenaDesc.cells.Length];
			grid.descriptor = arenaDesc;

			for (var i = 0; i < grid.cellList.Length; i++) {
				var cellDesc = arenaDesc.cells[i];
				grid.cellList[i] = new Cell(cellDesc.id.x, cellDesc.id.y, Cell.State.UNATTACKED);
			}

			return grid;
		}
	}
}
