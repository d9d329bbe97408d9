using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	/// <summary>
	/// This Component will resize the cells of a GridLayoutGroup according to the dimensions of the parent RectTransform.
	/// </summary>
	public class CustomGridLayoutGroup : GridLayoutGroup
	{
		#region INNER_CLASSES
		public enum Orientation
		{
			Rows = 0,
			Columns = 1
		}
		#endregion

		#region PRIVATE_MEMBERS
		/// <summary>
		/// When false, the cell size set in the inspector is kept untouched.
		/// </summary>
		[SerializeField]
		private bool m_EnableAutoLayout;

		[SerializeField]
		private Orientation m_Orientation;

		[SerializeField]
		private int m_NumRows;

		[SerializeField]
		private int m_NumCols;

		/// <summary>
		/// The name says width to height, but the code multiplies this value by the computed side.
		/// In Columns mode it yields the height, in Rows mode the width.
		/// </summary>
		[SerializeField]
		private float m_CellWidthToHeightRatio;

		[SerializeField]
		private RectTransform m_ParentRectTransform;
		#endregion

		#region MONOBEHAVIOUR
		protected override void Start()
		{
			base.Start();
			this.RecalculateLayout();
		}
		#endregion

		#region PUBLIC_METHODS
		public void RecalculateLayout()
		{
			if(this.m_EnableAutoLayout == true)
			{
				this._SetupEntrySize();
			}
		}
		#endregion

		#region PRIVATE_METHODS
		private void _SetupEntrySize()
		{
			// Ignore scale
			float parentW = m_ParentRectTransform.rect.width;
			float parentH = m_ParentRectTransform.rect.height;

			float cellWidth = 0;
			float cellHeight = 0;

			// There is a bug in this.base version of Unity (5.6.0) that prevent us to modify the cellSize after changing the constraint :"/
			this.constraint = Constraint.Flexible;

			if(this.m_Orientation == Orientation.Columns)
			{
				// Parent width 1000, spacing 10, padding 20+20 and 4 columns gives a cell width of
				// (1000 - 30 - 40) / 4 = 232.5. A column or row count of 0 divides by zero.
				cellWidth = (parentW - (base.spacing.x * (this.m_NumCols - 1)) - (base.padding.left + base.padding.right)) / this.m_NumCols;
				cellHeight = cellWidth * m_CellWidthToHeightRatio;

				this.constraint = Constraint.FixedColumnCount;
				this.constraintCount = this.m_NumCols;
			}
			else if(this.m_Orientation == Orientation.Rows)
			{
				cellHeight = (parentH - (base.spacing.y * (this.m_NumRows - 1)) - (base.padding.top + base.padding.bottom)) / this.m_NumRows;
				cellWidth = cellHeight * m_CellWidthToHeightRatio;

				this.constraint = Constraint.FixedRowCount;
				this.constraintCount = this.m_NumRows;
			}

			this.cellSize = new Vector2(cellWidth, cellHeight);
		}
		#endregion
	}
}
