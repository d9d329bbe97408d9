/*
 * Lays out an arena grid inside a UI RectTransform. Calculate measures the placeholder's world
 * corners, fits a whole-unit cell size to the arena's bounds, centres the grid, converts its start
 * points into the placeholder's local space, and then fills the public arrays for the border
 * outlines, cell separators, crosshairs, sub-cell pattern lines and optional rulers with label
 * points. The other Calculate methods read the sizes, start points and adjusted parameters that
 * Calculate leaves in fields, so they give meaningful results only after it. The ruler, separator,
 * crosshair and pattern arrays hold their points in pairs, one pair per line segment.
 */
using UnityEngine;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Descriptor;

namespace Battleship.View {

	public class UIGridViewLayout {
		/// <summary>
		/// Working copy of the caller's parameters; Calculate replaces it and may shrink values in
		/// it, and the later Calculate methods read it.
		/// </summary>
		private Params adjustedParams = new Params();

		/// <summary>
		/// Output geometry, rebuilt on every Calculate; the point arrays are in the placeholder's
		/// local space.
		/// </summary>
		public LineUtils.Outline[] gridBorderOutline = new LineUtils.Outline[0];
		public List<Vector2[]> gridOutlines = new List<Vector2[]>();
		public Vector2[] cellOutline = new Vector2[0];
		public Vector2[] cellPattern = new Vector2[0];
		public Vector2[] cellCrosshairs = new Vector2[0];
		public Vector2[] gridRulers = new Vector2[0];
		public Vector2[] gridSmallRulers = new Vector2[0];

        public bool smallGridView;
        /// <summary>
        /// Serializable so it can be edited as a nested field in the Unity inspector; its sizes,
        /// thicknesses and offsets are world-unit distances that Calculate scales to local units.
        /// </summary>
        [System.Serializable]
        public class Params {
            public bool SmallGridView;

            public bool AutoAdjustSizes = true;
			public bool GridOutlineBorder = true;
			public float GridOutlineBorderOffset = 5;
			public float GridOutlineBorderThickness = 5;

			public bool CellOutline = true;
			public float CellOutlineThickness = 2;

			public bool CellSeperator = true;
			public float CellSeperatorThickness = 2;

			public bool CellPattern = true;
			public float CellPatternThickness = 1;
			public int CellPatternNumDivisions = 3; // How many times each cell-line is divided

			public bool CellCroshairs = true;
			public float CellCrosshairsSize = 5;
			public float CellCrosshairsThickness = 4;

			public bool GridRulers = true;
			public float GridRulersSpace = 25;
			public float GridRulersOffset = 5;
			public float GridRulersSize = 8;
			public float GridRulersThickness = 2;
			public float GridSmallRulersSize = 4;
			public float GridSmallRulersThickness = 1;
			public int GridRulersNumSmall = 5;

			public Params() {}
			/// <summary>
			/// Copy constructor that copies each field; Calculate works on such a copy, so the
			/// auto-adjust step never changes the caller's object.
			/// </summary>
			public Params(Params other) {
				AutoAdjustSizes = other.AutoAdjustSizes;
                SmallGridView = other.SmallGridView;

				GridOutlineBorder = other.GridOutlineBorder;
				GridOutlineBorderOffset = other.GridOutlineBorderOffset;
				GridOutlineBorderThickness = other.GridOutlineBorderThickness;
				
				CellOutline = other.CellOutline;
				CellOutlineThickness = other.CellOutlineThickness;
				
				CellSeperator = other.CellSeperator;
				CellSeperatorThickness = other.CellSeperatorThickness;
				
				CellPattern = other.CellPattern;
				CellPatternThickness = other.CellPatternThickness;
				CellPatternNumDivisions = other.CellPatternNumDivisions;
				
				CellCroshairs = other.CellCroshairs;
				CellCrosshairsSize = other.CellCrosshairsSize;
				CellCrosshairsThickness = other.CellCrosshairsThickness;
				
				GridRulers = other.GridRulers;
				GridRulersSpace = other.GridRulersSpace;
				GridRulersOffset = other.GridRulersOffset;
				GridRulersSize = other.GridRulersSize;
				GridRulersThickness = other.GridRulersThickness;
				GridSmallRulersSize = other.GridSmallRulersSize;
				GridSmallRulersThickness = other.GridSmallRulersThickness;
				GridRulersNumSmall = other.GridRulersNumSmall;
			}
		}


		/// <summary>
		/// Sizes below are in the placeholder's local units, made by multiplying world-unit values
		/// by scaleCompensation.
		/// </summary>
		public float cellSize;
		public float cellSpacing;

		public float cellOutlineThickness;
		public float cellPatternSize;
		public float cellPatternThickness;

		public float cellCrosshairThickness;

		public float gridRulersThickness;
		public float gridRulersSpacing;
		public float gridRulersOffset;
		public float gridRulersSize;

		public float gridSmallRulersThickness;
		public float gridSmallRulersSize;
		public float gridRulersLabelSize;

		/// <summary>
		/// Local units per world unit: the placeholder's rect width over its world width.
		/// </summary>
		public float scaleCompensation;


		public Vector2 cellStartPos;
		public Vector2 borderStartPos;
		public Vector2 cellOutlineStartPos;
		public Vector2 gridRulersStart;
		public float gridBorderOutlineThickness;
		public Vector2[] gridRulersLabelsH = new Vector2[0];
		public Vector2[] gridRulersLabelsV = new Vector2[0];

		/// <summary>
		/// Rounds to the nearest whole number with System.Math.Round's default to-even rule, so 2.5
		/// gives 2 and 3.5 gives 4.
		/// </summary>
		public static float Adjust(float value) {
			return (float) System.Math.Round(value);
		}

		/// <summary>
		/// Replaces each output array with an empty one so results from an earlier call don't
		/// linger, for example rulers after GridRulers has been turned off.
		/// </summary>
		private void _Clear() {
			gridBorderOutline = new LineUtils.Outline[0];
			gridOutlines = new List<Vector2[]>();
			cellOutline = new Vector2[0];
			cellPattern = new Vector2[0];
			cellCrosshairs = new Vector2[0];

			gridRulers = new Vector2[0];
			gridSmallRulers = new Vector2[0];
			gridRulersLabelsH = new Vector2[0];
			gridRulersLabelsV = new Vector2[0];
		}

		/// <summary>
		/// A null inputParams means default Params. Width and height come from the world corners,
		/// which Unity orders bottom-left, top-left, top-right, bottom-right.
		/// </summary>
		public void Calculate(RectTransform placeholder, ArenaDesc grid, Params inputParams = null) {
			_Clear();

			//placeholder is used as a size/pos holder - it cannot really be made invisible so we created this.
			RectTransform placeholderRect = placeholder.transform as RectTransform;
			Vector3[] fourCornersArray = new Vector3[4];
			placeholderRect.GetWorldCorners(fourCornersArray);

			Vector3[] lCorners = new Vector3[4];
			placeholderRect.GetLocalCorners(lCorners);

			if (inputParams == null) inputParams = new Params();
			adjustedParams = new Params(inputParams);

			float allWidth = Adjust(fourCornersArray[2].x - fourCornersArray[0].x);
			float allHeight = Adjust(fourCornersArray[2].y - fourCornersArray[0].y);

			// Uses the unrounded world width, so the ratio maps world distances to local ones
			// exactly.
			float scaleFactor = placeholder.rect.width / (fourCornersArray[2].x - fourCornersArray[0].x);
			scaleCompensation = scaleFactor;

			Vector2 topLeft = new Vector2(Adjust(fourCornersArray[1].x), Adjust(fourCornersArray[1].y));

			// The border takes 2 * (5 + 5) = 20 with defaults, and rulers another 2 * 25 = 50, so
			// a 600 by 500 world rect leaves 530 by 430 for the cells.
			float gridOutlineSize = 2 * (adjustedParams.GridOutlineBorderOffset + adjustedParams.GridOutlineBorderThickness);
			float gridRulersSize = 0;
			if (adjustedParams.GridRulers) gridRulersSize = 2 * adjustedParams.GridRulersSpace;
			float adjWidth = allWidth - gridOutlineSize - gridRulersSize;
			float adjHeight = allHeight - gridOutlineSize - gridRulersSize;

			int gridWidth = grid.bounds.w;
			int gridHeight = grid.bounds.h;
			
			// calculate cell size
			float widthDims = adjWidth / gridWidth;
			float heightDims = adjHeight / gridHeight;

			// pick one that works
			float longer = adjHeight;
			int numDivs = gridHeight;
			// Takes the axis with the smaller per-cell size so the grid fits both ways: for a 10
			// by 10 arena in 530 by 430, height gives 43 against 53, so longer = 430 and numDivs =
			// 10.
			if (widthDims < heightDims) {
				numDivs = gridWidth;
				longer = adjWidth;
			}

			// calculate the maximum sized cell
			float preCellSize = longer / numDivs;

			// Below 35 units per cell, thin every line, drop the subdivisions and rulers, and
			// switch to the small grid view. The cell size still leaves out the ruler space; only
			// the centring space is worked out again.
			if (adjustedParams.AutoAdjustSizes) {
				if (preCellSize < 35) {
					adjustedParams.CellSeperatorThickness = 1;
					adjustedParams.CellPatternThickness = 1;
					adjustedParams.CellPatternNumDivisions = 1;
					adjustedParams.GridOutlineBorderThickness = 3;
					adjustedParams.CellCrosshairsThickness = adjustedParams.CellSeperatorThickness + 2;
					adjustedParams.GridOutlineBorderOffset = 3;
					adjustedParams.CellCrosshairsSize = 3;
					adjustedParams.SmallGridView = true;
                    adjustedParams.GridRulers = false;
					gridOutlineSize = 2 * (adjustedParams.GridOutlineBorderOffset + adjustedParams.GridOutlineBorderThickness);
					adjWidth = allWidth - gridOutlineSize;
					adjHeight = allHeight - gridOutlineSize;
				}
			}

			cellOutlineThickness = adjustedParams.CellSeperatorThickness;

			// calculate the size of a cell pattern
			float preCellPatternSize = ((longer - (numDivs + 1) * adjustedParams.CellSeperatorThickness) / numDivs - (adjustedParams.CellPatternNumDivisions - 1) * adjustedParams.CellPatternThickness) / adjustedParams.CellPatternNumDivisions;
			// The line above removes the numDivs + 1 separators, splits the rest into cells,
			// removes the pattern lines and splits into bands; with defaults (430 - 11 * 2) / 10 =
			// 40.8, minus 2 * 1 = 38.8, over 3 = 12.93, which floors to 12.
			preCellPatternSize = (float) System.Math.Floor(preCellPatternSize);

			cellPatternThickness = adjustedParams.CellPatternThickness * scaleCompensation;
			cellPatternSize = preCellPatternSize * scaleCompensation;

			// calculate the actual cell size
			float preCellSizeActual = preCellPatternSize * adjustedParams.CellPatternNumDivisions + (adjustedParams.CellPatternNumDivisions - 1) * adjustedParams.CellPatternThickness;

			// calculate the entire grid size (borders not included)
			float gridWidthActual = preCellSizeActual * gridWidth + adjustedParams.CellSeperatorThickness * (gridWidth + 1);
			// The cell is rebuilt from whole bands, 12 * 3 + 2 * 1 = 38, and the grid from cells
			// plus separators, 38 * 10 + 2 * 11 = 402, so pattern lines land on whole units.
			float gridHeightActual = preCellSizeActual * gridHeight + adjustedParams.CellSeperatorThickness * (gridHeight + 1);
            
			// calculate the centering offset
			float xOffset = 0;
			float yOffset = 0;
			
			// Half the leftover space centres the grid: round(265 - 201) = 64 across and round(215
			// - 201) = 14 down in the running example.
			xOffset = Adjust(((adjWidth / 2) - (gridWidthActual / 2)));
			yOffset = Adjust((((adjHeight / 2) - (gridHeightActual / 2))));

			// cellSize and cellSpacing are now local; the positions below stay in world units
			// until the InverseTransformPoint calls.
			this.cellSize = preCellSizeActual * scaleFactor;
			this.cellSpacing = adjustedParams.CellSeperatorThickness * scaleFactor;
			// World y grows upward, so the vertical offset is negated to move down from the
			// top-left corner; rulers, when on, push the start further in by their space.
			this.gridRulersStart = topLeft + new Vector2(xOffset, yOffset * -1);
            if (adjustedParams.GridRulers) {
			    this.gridRulersStart += new Vector2(adjustedParams.GridRulersSpace, -adjustedParams.GridRulersSpace);
            }

			
			Vector2 start = gridRulersStart;
			gridRulersStart -= new Vector2(2,-2);
			
			// borderStartPos is the outer corner of the border area; stepping in by thickness plus
			// offset reaches the grid, then half a separator gives the centre of the first
			// separator line and a separator plus half a cell gives the centre of the first cell.
			borderStartPos = start;
			start.x += adjustedParams.GridOutlineBorderThickness + adjustedParams.GridOutlineBorderOffset;
			start.y -= adjustedParams.GridOutlineBorderThickness + adjustedParams.GridOutlineBorderOffset;
			this.cellOutlineStartPos = start + new Vector2(adjustedParams.CellSeperatorThickness / 2, - adjustedParams.CellSeperatorThickness / 2);
			this.cellStartPos = start + new Vector2(adjustedParams.CellSeperatorThickness + preCellSizeActual / 2, - adjustedParams.CellSeperatorThickness - preCellSizeActual / 2);

			// Moves the start points into the placeholder's local space to match the local sizes.
			borderStartPos = placeholder.InverseTransformPoint(borderStartPos);
			cellOutlineStartPos = placeholder.InverseTransformPoint(cellOutlineStartPos);
			cellStartPos = placeholder.InverseTransformPoint(cellStartPos);
			gridRulersStart = placeholder.InverseTransformPoint(gridRulersStart);

            // Rulers are measured from the cell-outline origin in local space.
            gridRulersStart = cellOutlineStartPos;

			// set size variables
			this.cellOutlineThickness = adjustedParams.CellSeperatorThickness * scaleCompensation;
			this.gridRulersSize = adjustedParams.GridRulersSize * scaleCompensation;
			this.gridRulersThickness = adjustedParams.GridRulersThickness * scaleCompensation;
			this.gridSmallRulersSize = adjustedParams.GridSmallRulersSize * scaleCompensation;
			this.gridSmallRulersThickness = adjustedParams.GridSmallRulersThickness * scaleCompensation;

			// These read the local sizes and start points set above, so they have to come after
			// them; with GridRulers off, which the small-grid switch also sets, the ruler arrays
			// stay empty from _Clear.
			if (adjustedParams.GridRulers) CalculateGridRulers(grid);
			CalculateGridOutline(grid);
			CalculateCellOutline(grid, true);
			CalculateCellPattern(grid);

			// Reports whether the auto-adjust switched to the small view, or the caller's
			// SmallGridView when it did not.
			this.smallGridView = adjustedParams.SmallGridView;
		}
		
		
		/// <summary>
		/// Builds ruler ticks on all four sides: a major tick pair at each row and column boundary,
		/// GridRulersNumSmall minor ticks inside each cell, and one label point per row and per
		/// column, all relative to gridRulersStart with y negative downward.
		/// </summary>
		public void CalculateGridRulers(ArenaDesc grid) {			
			List<Vector2> gridRulersNew = new List<Vector2>();
			List<Vector2> gridSmallRulersNew = new List<Vector2>();
			gridRulersLabelsH = new Vector2[grid.bounds.w];
			gridRulersLabelsV = new Vector2[grid.bounds.h];

			this.gridRulersOffset = adjustedParams.GridRulersOffset * scaleCompensation;
			// Label room is the ruler space less the minor tick and the offset, 25 - 4 - 5 = 16
			// before scaling.
			this.gridRulersLabelSize = (adjustedParams.GridRulersSpace - adjustedParams.GridSmallRulersSize - adjustedParams.GridRulersOffset) * scaleCompensation;

			// Gap from the grid to the ticks: border offset, border thickness, cell outline and
			// ruler offset, 5 + 5 + 2 + 5 = 17 by default; margin is that gap to the left
			// (negative x), marginNeg the same gap above (positive y).
			float margin = -(adjustedParams.GridOutlineBorderOffset + adjustedParams.GridOutlineBorderThickness + adjustedParams.CellOutlineThickness + adjustedParams.GridRulersOffset) * scaleCompensation;
			float marginNeg = (adjustedParams.GridOutlineBorderOffset + adjustedParams.GridOutlineBorderThickness + adjustedParams.CellOutlineThickness + adjustedParams.GridRulersOffset) * scaleCompensation;

			// stop_x is the y that same gap below the last row, and stop_y the x that same gap
			// right of the last column.
			float stop_x = -marginNeg - (cellSize + cellSpacing) * grid.bounds.h;
			float stop_y = -margin + (cellSize + cellSpacing) * grid.bounds.w;

			// h + 1 boundaries for h rows; each adds a left tick running outward from margin and a
			// mirrored right tick from stop_y, two points each.
			for (int i = 0; i < grid.bounds.h + 1; i++) {
				float pos_y = -(i * (cellSize + cellSpacing));

				gridRulersNew.Add(gridRulersStart + new Vector2(margin - gridRulersSize, pos_y));
				gridRulersNew.Add(gridRulersStart + new Vector2(margin, pos_y));
				gridRulersNew.Add(gridRulersStart + new Vector2(stop_y + gridRulersSize, pos_y));
				gridRulersNew.Add(gridRulersStart + new Vector2(stop_y, pos_y));
				
				if (i < grid.bounds.h) {
					// This local cellSize shadows the field and splits a cell, without its
					// spacing, into GridRulersNumSmall + 1 steps, so 5 minor ticks sit at 1/6
					// through 5/6 of the cell.
					float cellSize = this.cellSize / (adjustedParams.GridRulersNumSmall + 1);
					for (int j = 0; j < adjustedParams.GridRulersNumSmall; j++) {
						float pos_y_ = pos_y - cellSize * (j + 1);
						
						gridSmallRulersNew.Add(gridRulersStart + new Vector2(margin - gridSmallRulersSize, pos_y_));
						gridSmallRulersNew.Add(gridRulersStart + new Vector2(margin, pos_y_));
						gridSmallRulersNew.Add(gridRulersStart + new Vector2(stop_y + gridSmallRulersSize, pos_y_));
						gridSmallRulersNew.Add(gridRulersStart + new Vector2(stop_y, pos_y_));
					}

					// The row label sits level with the row centre, left of the ticks by 1.5 minor
					// tick sizes plus half the label size.
					gridRulersLabelsV[i] = gridRulersStart + new Vector2(margin - gridSmallRulersSize * 1.5f, pos_y - this.cellSize / 2) + new Vector2(-gridRulersLabelSize / 2,0);
				}
			}
			
			// Columns mirror the rows: ticks above the grid at marginNeg and below it at stop_x,
			// with labels above.
			for (int i = 0; i < grid.bounds.w + 1; i++) {
				float pos_x = i * (cellSize + cellSpacing);
				
				gridRulersNew.Add(gridRulersStart + new Vector2(pos_x, marginNeg + gridRulersSize));
				gridRulersNew.Add(gridRulersStart + new Vector2(pos_x, marginNeg));
				gridRulersNew.Add(gridRulersStart + new Vector2(pos_x, stop_x - gridRulersSize));
				gridRulersNew.Add(gridRulersStart + new Vector2(pos_x, stop_x));
				
				if (i < grid.bounds.w) {
					float cellSize = this.cellSize / (adjustedParams.GridRulersNumSmall + 1);
					for (int j = 0; j < adjustedParams.GridRulersNumSmall; j++) {
						float pos_x_ = pos_x + cellSize * (j + 1);
						
						gridSmallRulersNew.Add(gridRulersStart + new Vector2(pos_x_, marginNeg + gridSmallRulersSize));
						gridSmallRulersNew.Add(gridRulersStart + new Vector2(pos_x_, marginNeg));
						gridSmallRulersNew.Add(gridRulersStart + new Vector2(pos_x_, stop_x - gridSmallRulersSize));
						gridSmallRulersNew.Add(gridRulersStart + new Vector2(pos_x_, stop_x));
					}

					// Subtracting a negative y lifts the label by half its size above the ticks.
					gridRulersLabelsH[i] = gridRulersStart + new Vector2(pos_x + this.cellSize / 2, marginNeg + gridSmallRulersSize * 1.5f) - new Vector2(0, -gridRulersLabelSize / 2);
				}
			}


			
			gridRulers = gridRulersNew.ToArray();
			gridSmallRulers = gridSmallRulersNew.ToArray();
		}
		
		
		/// <summary>
		/// Collects every arena cell's id, has LineUtils build outlines from them and offsets each
		/// into a point list around the cells; the first outline gets the full border margin, any
		/// further ones only half the border thickness.
		/// </summary>
		public void CalculateGridOutline(ArenaDesc grid) {
			Coord[] cells = new Coord[grid.cells.Length];
			for (int i = 0; i < grid.cells.Length; i++) {
				cells[i] = grid.cells[i].id;
			}
			
			gridOutlines.Clear();
			gridBorderOutline = LineUtils.CreateNormalisedOutline(cells);
			
			if (gridBorderOutline.Length > 0) {
				// Default margin before scaling is 5 + 0.5 * 5 + 2 = 9.5: the gap, half the border
				// line and one separator.
				float margin = (adjustedParams.GridOutlineBorderOffset + 0.5f * adjustedParams.GridOutlineBorderThickness + adjustedParams.CellSeperatorThickness) * scaleCompensation;
				
				Vector2[] points = gridBorderOutline[0].Offset(cellStartPos, cellSize, cellSpacing, margin);
				gridOutlines.Add(points);
				
				// Set only when at least one outline exists; otherwise it keeps its earlier value.
				gridBorderOutlineThickness = adjustedParams.GridOutlineBorderThickness * scaleCompensation;
				for (int i = 1; i < gridBorderOutline.Length; i++) {
					points = gridBorderOutline[i].Offset(cellStartPos, cellSize, cellSpacing, 0.5f * gridBorderOutlineThickness);
					gridOutlines.Add(points);
				}
			}
		}


		/// <summary>
		/// Builds separator lines as runs: a boundary piece counts where a cell lies on either side
		/// of it, and each run's start and end are stored as one point pair. With doCrosshairs,
		/// each corner inside a run gets a full arm and each run end a half-length stub, which with
		/// the arms of the other pass form crosses.
		/// </summary>
		public void CalculateCellOutline(ArenaDesc grid, bool doCrosshairs) {
			List<Vector2> all_verts = new List<Vector2>();
			List<Vector2> all_verts_2 = new List<Vector2>();

			float crosshairSize = adjustedParams.CellCrosshairsSize * scaleCompensation;
			
			// y starts at -1 for the line above row 0 and x runs to w, the boundary after the last
			// column; grid is read at these outside indices too.
			for (int y = -1; y < grid.bounds.h; y++) {
				bool began = false;
				for (int x = 0; x < grid.bounds.w + 1; x++) {
					// The first x where the cell above or below exists opens a run.
					if (grid[y,x] != null || grid[y+1,x] != null) {
						if (!began) {
							began = true;
							Vector2 p1 = cellOutlineStartPos + new Vector2(x * (cellSize + cellSpacing), -(y+1) * (cellSize + cellSpacing));
							all_verts.Add(p1);
							
							if (doCrosshairs) {
								Vector2 p1_ = cellOutlineStartPos + new Vector2(x * (cellSize + cellSpacing), -(y+1) * (cellSize + cellSpacing));
								Vector2 p2_ = p1_ + new Vector2(cellOutlineThickness / 2 + crosshairSize, 0);
								
								all_verts_2.Add(p1_);
								all_verts_2.Add(p2_);
							}
						}
						else {
							if (doCrosshairs) {
								// Corners inside a run get a full horizontal arm: crosshairSize on
								// each side plus the separator thickness.
								Vector2 p1_ = cellOutlineStartPos + new Vector2(x * (cellSize + cellSpacing), -(y+1) * (cellSize + cellSpacing)) - new Vector2(crosshairSize, 0) - new Vector2(cellOutlineThickness / 2, 0);
								Vector2 p2_ = p1_ + new Vector2(2 * crosshairSize + cellOutlineThickness, 0);
									
								all_verts_2.Add(p1_);
								all_verts_2.Add(p2_);
							}
						}
					}
					else if (began) {
						// The first x with no cell on either side closes the run at its left edge,
						// and the crosshair ends in a leftward stub.
						Vector2 p1 = cellOutlineStartPos + new Vector2(x * (cellSize + cellSpacing), -(y+1) * (cellSize + cellSpacing));
						all_verts.Add(p1);
						began = false;
						
						if (doCrosshairs) {
							Vector2 p1_ = cellOutlineStartPos + new Vector2(x * (cellSize + cellSpacing), -(y+1) * (cellSize + cellSpacing)) - new Vector2(crosshairSize, 0) - new Vector2(cellOutlineThickness / 2, 0);
							Vector2 p2_ = p1;
							
							all_verts_2.Add(p1_);
							all_verts_2.Add(p2_);
						}
					}
				}
			}

			// Vertical boundaries mirror the pass above, with x from -1, y running to h and arms
			// pointing along y.
			for (int x = -1; x < grid.bounds.w; x++) {
				bool began = false;
				for (int y = 0; y < grid.bounds.h + 1; y++) {
					if (grid[y,x] != null || grid[y,x+1] != null) {
						if (!began) {
							began = true;
							Vector2 p1 = cellOutlineStartPos + new Vector2((x+1) * (cellSize + cellSpacing), -y * (cellSize + cellSpacing));
							all_verts.Add(p1);
							
							if (doCrosshairs) {			
								Vector2 p1_ = cellOutlineStartPos + new Vector2((x+1) * (cellSize + cellSpacing), -y * (cellSize + cellSpacing));
								Vector2 p2_ = p1_ - new Vector2(0, cellOutlineThickness / 2 + crosshairSize);
									
								all_verts_2.Add(p1_);
								all_verts_2.Add(p2_);
							}
						}
						else {
							if (doCrosshairs) {							
								Vector2 p1_ = cellOutlineStartPos + new Vector2((x+1) * (cellSize + cellSpacing), -y * (cellSize + cellSpacing)) + new Vector2(0, cellOutlineThickness / 2) + new Vector2(0, crosshairSize);
								Vector2 p2_ = p1_ - new Vector2(0, cellOutlineThickness + 2 * crosshairSize);
									
								all_verts_2.Add(p1_);
								all_verts_2.Add(p2_);
							}
						}
					}
					else if (began) {
						Vector2 p1 = cellOutlineStartPos + new Vector2((x+1) * (cellSize + cellSpacing), -y * (cellSize + cellSpacing)) + new Vector2(0, cellOutlineThickness / 2);
						all_verts.Add(p1);
						began = false;
						
						if (doCrosshairs) {						
							Vector2 p1_ = p1 + new Vector2(0, crosshairSize);
							Vector2 p2_ = p1;
						
							all_verts_2.Add(p1_);
							all_verts_2.Add(p2_);
						}
					}
				}
			}
			
			
			cellOutlineThickness = adjustedParams.CellSeperatorThickness * scaleCompensation;
			cellOutline = all_verts.ToArray();

			// Crosshairs are assigned only when requested; otherwise cellCrosshairs keeps its
			// previous contents.
			if (doCrosshairs) {
				cellCrosshairThickness = adjustedParams.CellCrosshairsThickness * scaleCompensation;
				cellCrosshairs = all_verts_2.ToArray();
			}
		}
		
		
		/// <summary>
		/// Adds the lines that split cells into CellPatternNumDivisions bands across each run of
		/// consecutive cells in a row or column; unlike the separators, a run here needs the cell
		/// itself, so with one division, as in the small view, no lines are added.
		/// </summary>
		public void CalculateCellPattern(ArenaDesc grid) {
			List<Vector2> all_verts = new List<Vector2>();
			
			// Steps from the centre of the first separator to the inner top-left corner of cell
			// (0, 0).
			Vector2 start = cellOutlineStartPos + new Vector2(cellOutlineThickness / 2, - cellOutlineThickness / 2);
			
			for (int y = -1; y < grid.bounds.h; y++) {
				bool began = false;
				Vector2 dpx = new Vector2();
				for (int x = 0; x < grid.bounds.w + 1; x++) {
					if (grid[y,x] != null) {
						if (!began) {
							began = true;
							// dpx is the bottom-left corner of the run's first cell; d below is
							// the bottom-right corner of its last cell.
							dpx = start + new Vector2(x * (cellSize + cellSpacing), -y * (cellSize + cellSpacing) - cellSize);
						}
					}
					else if (began) {
						Vector2 d = start + new Vector2((x-1) * (cellSize + cellSpacing) + cellSize, -y * (cellSize + cellSpacing) - cellSize);
						
						for (int j = 1; j < adjustedParams.CellPatternNumDivisions; j++) {
							Vector2 p1 = dpx + new Vector2(-cellPatternThickness / 2, (cellPatternSize + cellPatternThickness) * j - cellPatternThickness / 2);
							Vector2 p2 = d + new Vector2(cellPatternThickness / 2, (cellPatternSize + cellPatternThickness) * j - cellPatternThickness / 2);
							
							all_verts.Add(p1);
							all_verts.Add(p2);
						}
						
						began = false;
					}
				}
			}
			
			// Columns mirror rows: dpx is the top-left corner of the run's first cell, d the
			// bottom-left corner of its last, and lines are spaced along x.
			for (int x = -1; x < grid.bounds.w; x++) {
				bool began = false;
				Vector2 dpx = new Vector2();
				for (int y = 0; y < grid.bounds.h + 1; y++) {
					if (grid[y,x] != null) {
						if (!began) {
							began = true;
							dpx = start + new Vector2(x * (cellSize + cellSpacing), -y * (cellSize + cellSpacing));
						}
					}
					else if (began) {
						Vector2 d = start + new Vector2(x * (cellSize + cellSpacing), -(y-1) * (cellSize + cellSpacing) - cellSize);
						began = false;
						
						for (int j = 1; j < adjustedParams.CellPatternNumDivisions; j++) {
							Vector2 p1 = dpx + new Vector2((cellPatternSize + cellPatternThickness) * j - cellPatternThickness / 2, cellPatternThickness / 2);
							Vector2 p2 = d + new Vector2((cellPatternSize + cellPatternThickness) * j - cellPatternThickness / 2, -cellPatternThickness / 2);
							
							all_verts.Add(p1);
							all_verts.Add(p2);
						}
					}
				}
			}
			
			cellPatternThickness = scaleCompensation * adjustedParams.CellPatternThickness;
			cellPattern = all_verts.ToArray();
		}
	}

}
