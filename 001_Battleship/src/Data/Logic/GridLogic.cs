/*
 * GridLogic.cs
 *
 */

namespace Battleship.Data.Logic {
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using FENLEREN;
	using FENLEREN.Debugging;
	using Battleship.Data;
	using Battleship.Audio;

	/// <summary>
	/// Stateless helpers over Grid, Cell and Ship. The placement checks return ErrorCode values
	/// cast to int, and the random helpers draw from GameController.s_Random.
	/// </summary>
	public static class GridLogic {
		/// <summary>
		/// A grid coordinate paired with the unit steps along which travel from it is possible;
		/// built by GetTorpedoCells.
		/// </summary>
		public class CoordDirectionPair {
			public Coord coordinate;
			public Coord [] directions = new Coord[0];
			public CoordDirectionPair(Coord coordinate, Coord [] directions) {
				this.coordinate = coordinate;
				this.directions = directions;
			}
		}

		public enum ErrorCode {
			NONE,
			ATTACH_OUT_OF_BOUNDS,
			ATTACH_NON_EMPTY_CELL,
			ATTACH_NON_UNATTACKED_CELL,
			DETACH_SHIP_WAS_HIT
		}

		/// <summary>
		/// Checks each compartment in turn and returns the first failure. The order of checks
		/// decides the code returned: out of bounds first, then occupied, then attacked. A cell
		/// already holding a ship with the same fleetIndex counts as free, so a ship can be
		/// re-checked at a spot that overlaps its own cells.
		/// </summary>
		public static int CanAttachShip(Grid grid, Ship ship) {
			for (int i = 0; i < ship.compartmentList.Length; i++) {
				Coord id = ship.compartmentList[i].GetGridCoord();
				Cell cell = grid[id];
				if (cell == null) { return (int)GridLogic.ErrorCode.ATTACH_OUT_OF_BOUNDS; }
				if (cell.ship != null && cell.ship.fleetIndex != ship.fleetIndex) { return (int)GridLogic.ErrorCode.ATTACH_NON_EMPTY_CELL; }
				if (cell.state != Cell.State.UNATTACKED) { return (int)GridLogic.ErrorCode.ATTACH_NON_UNATTACKED_CELL; }
			}

			return (int)GridLogic.ErrorCode.NONE;
		}

		/// <summary>
		/// Writes the ship into each cell, with its compartment index, only after the whole check
		/// has passed, so a failed attach leaves the grid untouched.
		/// </summary>
		public static int AttachShip(Grid grid, Ship ship) {
			int errorCode = (int)GridLogic.ErrorCode.NONE;
			if ((errorCode = CanAttachShip(grid, ship)) != (int)GridLogic.ErrorCode.NONE) { return errorCode; }

			for (int i = 0; i < ship.compartmentList.Length; i++) {
				Coord id = ship.compartmentList[i].GetGridCoord();
				Cell cell = grid[id];
				if (cell != null) {
					cell.SetShip(ship, i);
				}
			}

			return errorCode;
		}

		/// <summary>
		/// True for a ship with at least one hit compartment that is not fully sunk; false for an
		/// empty cell.
		/// </summary>
		public static bool HasKnownButUnsunkShip(Cell c) {
			return (c.ship != null) && (!IsShipDestroyed(c.ship)) && ShipCompartmentsDestroyed(c.ship) > 0;
		}

		/// <summary>
		/// Any hit compartment blocks detaching. The grid argument is not consulted.
		/// </summary>
		public static int CanDetachShip(Grid grid, Ship ship) {
			for (int i = 0; i < ship.compartmentList.Length; i++) {
				if (ship.compartmentList[i].IsHit()) { return (int)GridLogic.ErrorCode.DETACH_SHIP_WAS_HIT; }
			}

			return (int)GridLogic.ErrorCode.NONE;
		}

		/// <summary>
		/// grid[id] is dereferenced without a null check, so every compartment coordinate has to be
		/// inside the grid when this runs.
		/// </summary>
		public static int DetachShip(Grid grid, Ship ship) {
			int errorCode = (int)GridLogic.ErrorCode.NONE;
			if ((errorCode = CanDetachShip(grid, ship)) != (int)GridLogic.ErrorCode.NONE) { return errorCode; }

			for (int i = 0; i < ship.compartmentList.Length; i++) {
				Coord id = ship.compartmentList[i].GetGridCoord();

				grid[id].ClearShip();
			}

			return errorCode;
		}

		/// <summary>
		/// A ship with no compartments counts as destroyed, since the loop finds nothing to reject.
		/// </summary>
		public static bool IsShipDestroyed(Ship ship) {
			for (int i = 0; i < ship.compartmentList.Length; i++) {
				if (ship.compartmentList[i].state != ShipCompartment.State.HIT) { return false; }
			}

			return true;
		}

		/// <summary>
		/// Adds left and right first, then the cells above and below for column offsets -1..1, up
		/// to 8 cells in all. With includeDiagonals false only offset 0 is used, giving up to 4.
		/// Missing cells are skipped, so a cell on an edge gets fewer.
		/// </summary>
		public static Cell[] CellNeighbours(Cell c, bool includeDiagonals = true) {
			List<Cell> c_l = new List<Cell>();

			Coord cID = c.id;
			Grid g = c.grid;

			Cell c0, c1;
			c0 = g[cID.row, cID.col + 1];
			c1 = g[cID.row, cID.col - 1];

			if (c0 != null) { c_l.Add(c0); }
			if (c1 != null) { c_l.Add(c1); }

			int minIndex = -1;
			int maxIndex = 2;

			if (!includeDiagonals) {
				minIndex = 0;
				maxIndex = 1;
			}

			for (int i = minIndex; i < maxIndex; i++) {
				Cell c2, c3;

				c2 = g[cID.row - 1, cID.col + i];
				c3 = g[cID.row + 1, cID.col + i];

				if (c2 != null) { c_l.Add(c2); }
				if (c3 != null) { c_l.Add(c3); }
			}

			return c_l.ToArray();
		}

		/// <summary>
		/// Counts the cells in the (2*radius+1) square around location, centre excluded, whose
		/// state matches. Radius 1 examines 8 cells, and radius 0 always gives 0.
		/// </summary>
		public static int GetNumCellsNearLocation(Grid grid, Coord location, Cell.State state, int radius) {
			int num = 0;
			for (int row = -radius; row <= radius; row++) {
				for (int col = -radius; col <= radius; col++) {
					if (row != 0 || col != 0) {
						Coord idx = location + new Coord(row, col);
						Cell cell = grid[idx];

						if (cell != null && cell.state == state) {
							num++;
						}
					}
				}
			}

			return num;
		}

		/// <summary>
		/// One cell can add 2: once for an unhit ship compartment and once for the MINE state when
		/// includeMines is true.
		/// </summary>
		public static int GetNumIntactCompartmentsNearLocation(Grid grid, Coord location, int radius, bool includeMines = true) {
			int num = 0;
			for (int row = -radius; row <= radius; row++) {
				for (int col = -radius; col <= radius; col++) {
					if (row != 0 || col != 0) {
						Coord idx = location + new Coord(row, col);
						Cell cell = grid[idx];

						if (cell != null) {
							if (cell.ship != null && cell.GetShipCompartment().state != ShipCompartment.State.HIT) {
								num++;
							}

							if (includeMines && cell.state == Cell.State.MINE) {
								num++;
							}
						}
					}
				}
			}

			return num;
		}

		/// <summary>
		/// Any ship in the square counts, hit or not, and the method returns on the first one
		/// found.
		/// </summary>
		public static bool IsShipNearby(Grid grid, Coord location, int radius) {
			for (int row = -radius; row <= radius; row++) {
				for (int col = -radius; col <= radius; col++) {
					if (row != 0 || col != 0) {
						Coord idx = location + new Coord(row, col);
						Cell cell = grid[idx];

						if (cell != null) {
							if (cell.ship != null) {
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Collects every PROBE cell in the square, centre excluded. The list is new on each call
		/// and is empty when false is returned.
		/// </summary>
		public static bool IsSonarNearby(Grid grid, Coord location, int radius, out List<Cell> sonars) {
			sonars = new List<Cell>();
			for (int row = -radius; row <= radius; row++) {
				for (int col = -radius; col <= radius; col++) {
					if (row != 0 || col != 0) {
						Coord idx = location + new Coord(row, col);
						Cell cell = grid[idx];

						if (cell != null && cell.state == Cell.State.PROBE) {
							sonars.Add(cell);
						}
					}
				}
			}

			return (sonars.Count > 0);
		}

		/// <summary>
		/// Looks only at the four orthogonal neighbours and the cell itself. An edge is any
		/// orthogonal neighbour missing from the grid, whether at the outer border or beside a gap.
		/// </summary>
		public static bool CellHasEdge(Cell cell) {
			Grid grid = cell.grid;
			for (int row = -1; row <= 1; row++) {
				for (int col = -1; col <= 1; col++) {
					if (row == 0 || col == 0) {
						if (grid[cell.id.y + col, cell.id.x + row] == null) {
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns offsets pointing outward toward the missing neighbours, with the x offset first.
		/// A cell at x 0 whose left neighbour is absent gets (-1, 0).
		/// </summary>
		public static Coord[] GetCellEdges(Cell cell) {
			List<Coord> list = new List<Coord>();
			Grid grid = cell.grid;
			for (int row = -1; row <= 1; row++) {
				for (int col = -1; col <= 1; col++) {
					if (row == 0 || col == 0) {
						if (grid[cell.id.y + col, cell.id.x + row] == null) {
							list.Add(new Coord(row, col));
						}
					}
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Each axis is drawn from -range..range inclusive, and draws repeat until the offset is
		/// non-zero and lands on a cell. The caller must make sure such a cell exists within range,
		/// because the loop ends only on finding one.
		/// </summary>
		public static Coord GetRandomCoordNearCell(Cell cell, int range = 1) {
			Grid grid = cell.grid;
			int randomX = GameController.s_Random.Next(-range, range + 1);
			int randomY = GameController.s_Random.Next(-range, range + 1);

			Coord delta = new Coord(randomX, randomY);

			while ((randomX == 0 && randomY == 0) || grid[cell.id + delta] == null) {
				randomX = GameController.s_Random.Next(-range, range + 1);
				randomY = GameController.s_Random.Next(-range, range + 1);

				delta = new Coord(randomX, randomY);
			}

			return cell.id + delta;
		}

		/// <summary>
		/// Always checks a 3x3 area, not range, when called from GetRandomAttackableCellNearCell.
		/// The centre cell is not included in the check.
		/// </summary>
		public static bool CellIsEnclosedByUnattackableCells(Cell cell, int range = 1) {
			Grid grid = cell.grid;
			for (int x = -range; x <= range; x++) {
				for (int y = -range; y <= range; y++) {
					if (x == 0 && y == 0) { continue; }
					Coord delta = new Coord(cell.id.x + x, cell.id.y + y);

					// Positions outside the grid are skipped, so a border cell is enclosed when
					// all of its in-grid neighbours are unattackable.
					if (grid[delta] != null
						&& grid[delta].IsAttackable(false, true)) {
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Logs and returns null when no neighbour is attackable; otherwise redraws until
		/// IsAttackable(false, true) holds.
		/// </summary>
		public static Cell GetRandomAttackableCellNearCell(Cell cell, int range = 1) {
			if (CellIsEnclosedByUnattackableCells(cell)) {
				M.LogError("GridLogic", "GetRandomAttackableCellNearCell: Cell was enclosed by unattackable cells!");
				return null;
			}

			Coord nextTarget = GetRandomCoordNearCell(cell, range);
			while (!cell.grid[nextTarget].IsAttackable(false, true)) {
				nextTarget = GetRandomCoordNearCell(cell, range);
			}

			return cell.grid[nextTarget];
		}

		/// <summary>
		/// Picks uniformly among the attackable cells; returns null when there are none.
		/// </summary>
		public static Cell GetRandomShootableCell(Grid grid, bool allowMines = true) {
			List<Cell> cellList = new List<Cell>();
			for (int i = 0; i < grid.cellList.Length; i++) {
				if (grid.cellList[i].IsAttackable(false, allowMines)) {
					cellList.Add(grid.cellList[i]);
				}
			}

			if (cellList.Count == 0) { return null; }
			int idx = GameController.s_Random.Next(cellList.Count);

			return cellList[idx];
		}

		/// <summary>
		/// Keeps the attackable cells not listed in exclude and returns all of them, in grid order,
		/// if there are num or fewer. Otherwise it picks num distinct cells with a partial
		/// Fisher–Yates shuffle: each pick is swapped into the shrinking tail so it cannot be drawn
		/// again. Example: with 5 candidates and num 2, it draws from 5, swaps the pick to index 4,
		/// then draws from the first 4.
		/// </summary>
		public static List<Cell> GetRandomShootableCells(Grid grid, bool allowMines = true, int num = 1, Coord[] exclude = null) {
			List<Cell> cellList = new List<Cell>();

			for (int i = 0; i < grid.cellList.Length; i++) {
				if (grid.cellList[i].IsAttackable(false, allowMines)) {
					bool excluded = false;
					if (exclude != null) {
						for (int j = 0; j < exclude.Length; j++) {
							if (exclude[j] == grid.cellList[i].id) {
								excluded = true;
							}
						}
					}

					if (!excluded) {
						cellList.Add(grid.cellList[i]);
					}
				}
			}

			if (cellList.Count <= num) { return cellList; }

			List<Cell> c_l = new List<Cell>();

			int remaining = cellList.Count;
			while (c_l.Count < num) {
				int rand = GameController.s_Random.Next(remaining);
				c_l.Add(cellList[rand]);
				remaining--;
				Cell temp = cellList[remaining];
				cellList[remaining] = cellList[rand];
				cellList[rand] = temp;
			}

			return c_l;
		}

		/// <summary>
		/// Counts the compartments whose IsHit is true.
		/// </summary>
		public static int ShipCompartmentsDestroyed(Ship ship) {
			ShipCompartment[] sc_arr = ship.compartmentList;
			int numCompartments = sc_arr.Length;
			int num = 0;

			for (int i = 0; i < numCompartments; i++) {
				if (sc_arr[i].IsHit()) {
					num++;
				}
			}

			return num;
		}

		/// <summary>
		/// True when the squared diagonal of a's bounding box is strictly smaller than b's.
		/// </summary>
		public static bool _CompareShipSizes(Ship a, Ship b) {
			Coord aMin, aMax;
			a.CalculateMinMaxCoord(out aMin, out aMax);
			Coord bMin, bMax;
			b.CalculateMinMaxCoord(out bMin, out bMax);

			return (((aMax - aMin).MagnitudeSquared() - (bMax - bMin).MagnitudeSquared()) < 0);
		}

		/// <summary>
		/// Size is the squared distance between the bounding corners, so a straight ship four cells
		/// long scores 9 and a 2x2 ship scores 2.
		/// </summary>
		public static int _ShipSize(Ship a) {
			Coord aMin, aMax;
			a.CalculateMinMaxCoord(out aMin, out aMax);
			return (aMax - aMin).MagnitudeSquared();
		}

		/// <summary>
		/// Coordinates of cells with no ship attached, used as candidate anchor positions.
		/// </summary>
		private static Coord [] _CreateCellList(Grid grid){
			List<Coord> cellList = new List<Coord>();
			for (int i = 0; i < grid.cellList.Length; i++) {
				if (grid.cellList[i].ship == null) {
					cellList.Add (grid.cellList [i].id);
				}
			}

			return cellList.ToArray ();
		}

		//This method checks that all ships before ship[i] in ships array are not colliding with it
		//in addition with the checks that the current ship is positioned in the grid and it's compartments are not occupied
		//(which is the same as VirtualAttachShip)
		//It could be used when setting up the location of the NPC/random ships at a game start, since it's guaranteed that ships[0 - i-1] array's
		//locations are already resolved
		//Or in the Editor, where it checks if all ships have their respective locations valid
		private static int VirtualAttachShip(Grid grid, int i, Ship [] ships){
			Ship ship = ships [i];
			int errorCode = GridLogic.ShipPositionedInGrid (grid, ship);
			if (errorCode != (int)GridLogic.ErrorCode.NONE) {
				return errorCode;
			}
			
			for (int j = 0; j < i; j++) {
				errorCode = GridLogic.ShipsNotColliding (ship, ships [j]);
				if (errorCode != (int)GridLogic.ErrorCode.NONE) {
					return errorCode;
				}
			}

			return (int)GridLogic.ErrorCode.NONE;
		}

		//This method checks a ship w.r.t. all other ships in a fleet. Inefficient because it iterates through
		//the whole fleet and does one additional comparison when called in a loop.
		//It could be used when setting up the locations of the PLAYER ships, since ships[0-j] i.e. (j-1) the fleet to the left of the current 
		//ship will have their locations undecided which causes overlapping checks to be not complete
		private static int VirtualAttachShip(Grid grid, List<Ship> shipsOnGrid, Ship ship) {
			int errorCode = GridLogic.ShipPositionedInGrid (grid, ship);
			if (errorCode != (int)GridLogic.ErrorCode.NONE) {
				return errorCode;
			}

			for (int i = 0; i < shipsOnGrid.Count; i++) {
				errorCode = GridLogic.ShipsNotColliding (ship, shipsOnGrid[i]);
				if (errorCode != (int)GridLogic.ErrorCode.NONE) {
					return errorCode;
				}
			}

			return (int)GridLogic.ErrorCode.NONE;
		}

		/// <summary>
		/// Selection sort into a new array with the largest _ShipSize first, so the biggest ships
		/// are placed while the most room is left. The sort is not stable, so ships of equal size
		/// have no fixed order.
		/// </summary>
		private static Ship[] SortShipsBySize(Ship[] ships) {
			Ship[] shipsCopy = new Ship[ships.Length];

			for (int i = 0; i < ships.Length; i++)
            {
                shipsCopy[i] = ships[i];
            }

			int maxIndex;
			int tmp, val;
			Ship sw;

			for (int i = 0; i < shipsCopy.Length - 1; i++) {
				maxIndex = i;
				val = _ShipSize(shipsCopy[i]);

				for (int j = i + 1; j < shipsCopy.Length; j++) {
					tmp = _ShipSize(shipsCopy[j]);

					if (tmp > val) {
						maxIndex = j;
						val = tmp;
					}
				}

				sw = shipsCopy[i];
				shipsCopy[i] = shipsCopy[maxIndex];
				shipsCopy[maxIndex] = sw;
			}
			return shipsCopy;
		}

		/// <summary>
		/// Sets location and rotation only and attaches nothing. Each ship is checked against
		/// shipsOnGrid and against the ships placed earlier in this call. Candidate anchors come
		/// from _CreateCellList, which sees only ships already attached to the grid.
		/// </summary>
		public static void FindRandomLocationForShips(Grid grid, Ship[] shipsOnGrid, Ship[] shipsToPlaceRandomly){
			Ship[] ships = SortShipsBySize (shipsToPlaceRandomly);

			List<Ship> virtualShipsOnGrid = new List<Ship> (shipsOnGrid);

			for (int i = 0; i < ships.Length; i++) {
				Coord [] cellList = _CreateCellList (grid);
				int l = cellList.Length;
				bool found = false;
				// Draws anchor cells without replacement: before l shrinks, the tried cell is
				// overwritten with the last untried one.
				for ( ; l > 0 && !found; l--) {
					int cellIdx = GameController.s_Random.Next (l);
					Coord coord = cellList[cellIdx];

					Coord.Rotation [] r_l = new Coord.Rotation[4];
					ships [i].location = coord;

					for (int n = 0; n < r_l.Length; n++) {
						r_l [n] = (Coord.Rotation)n;
					}

					// Tries the four rotations in random order and removes each tried one the same
					// way.
					for (int k = r_l.Length; k > 0 && !found; k--) {
						int rIdx = GameController.s_Random.Next (k);
						Coord.Rotation rot = (Coord.Rotation)r_l [rIdx];
						ships [i].rotation = rot;
						if (VirtualAttachShip(grid, virtualShipsOnGrid, ships [i]) == (int)GridLogic.ErrorCode.NONE) {
							found = true;
							virtualShipsOnGrid.Add (ships[i]);
						}

						r_l [rIdx] = r_l [k - 1];
					}

					cellList [cellIdx] = cellList [l - 1];
				}

				// On failure the ship keeps the last location and rotation it tried.
				if (!found) {
					M.LogErrorF ("GridLogic", "unable to place ship in grid");
				}
			}
		}

		/// <summary>
		/// Runs the same search as FindRandomLocationForShips over all ships. With attach true each
		/// success is written into the grid, so later candidate lists exclude its cells. With
		/// attach false each ship is checked only against those earlier in the sorted copy, whose
		/// positions are already chosen.
		/// </summary>
		public static void RandomPlaceShips(Grid grid, Ship [] ships, bool attach = true) {
			Ship [] shipsCopy = new Ship[ships.Length];
			for (int i = 0; i < ships.Length; i++) {
				shipsCopy [i] = ships [i];
			}

			int maxIndex;
			int tmp, val;
			Ship sw;

			for (int i = 0; i < shipsCopy.Length - 1; i++) {
				maxIndex = i;
				val = _ShipSize (shipsCopy [i]);

				for (int j = i + 1; j < shipsCopy.Length; j++) {
					tmp = _ShipSize (shipsCopy [j]);

					if (tmp > val) {
						maxIndex = j;
						val = tmp;
					}
				}

				sw = shipsCopy [i];
				shipsCopy [i] = shipsCopy [maxIndex];
				shipsCopy [maxIndex] = sw;
			}

			for (int i = 0; i < shipsCopy.Length; i++) {
				Coord [] cellList = _CreateCellList (grid);
				int l = cellList.Length;
				bool found = false;
				for ( ; l > 0 && !found; l--) {
					int cellIdx = GameController.s_Random.Next (l);
					Coord coord = cellList[cellIdx];

					Coord.Rotation [] r_l = new Coord.Rotation[4];
					shipsCopy [i].location = coord;

					for (int n = 0; n < r_l.Length; n++) {
						r_l [n] = (Coord.Rotation)n;
					}

					for (int k = r_l.Length; k > 0 && !found; k--) {
						int rIdx = GameController.s_Random.Next (k);
						Coord.Rotation rot = (Coord.Rotation)r_l [rIdx];
						shipsCopy [i].rotation = rot;

						if (attach) {
							if (AttachShip (grid, shipsCopy [i]) == (int)GridLogic.ErrorCode.NONE) {
								found = true;
							}
						} else {
							if (VirtualAttachShip (grid, i, shipsCopy) == (int)GridLogic.ErrorCode.NONE) {
								found = true;
							}
						}

						r_l [rIdx] = r_l [k - 1];
					}

					cellList [cellIdx] = cellList [l - 1];
				}

				if (!found) {
					M.LogErrorF ("GridLogic", "unable to place ship in grid");
				}
			}
		}

		/// <summary>
		/// All ships are detached before any is reattached, so a ship can move into a cell another
		/// relocated ship just left. A ship that fails to detach, such as a hit ship, stays
		/// where it is; attach errors are ignored.
		/// </summary>
		public static void RelocateShips(Grid grid, Ship [] originalFleet, Ship [] relocatedShips) {
			bool [] detached = new bool[relocatedShips.Length];
			for (int i = 0; i < relocatedShips.Length; i++) {
				// relocatedShips entries serve only as lookups by fleetIndex into originalFleet,
				// and only the original ships move.
				detached [i] = DetachShip (grid, originalFleet [relocatedShips [i].fleetIndex]) == (int)GridLogic.ErrorCode.NONE;
			}

			for (int i = 0; i < relocatedShips.Length; i++) {
				if (!detached [i]) { continue; }
				Ship oS = originalFleet [relocatedShips [i].fleetIndex];
				oS.location = relocatedShips [i].location;
				oS.rotation = relocatedShips [i].rotation;
				AttachShip (grid, oS);
			}
		}

		/// <summary>
		/// Unlike CanAttachShip, this ignores ships already in cells; only bounds and cell state
		/// count.
		/// </summary>
		public static int ShipPositionedInGrid(Grid grid, Ship ship) {
			foreach (var compartment in ship.compartmentList) {
				var idx = compartment.GetGridCoord();
				var cell = grid[idx];
				if (cell == null) {
					return (int)ErrorCode.ATTACH_OUT_OF_BOUNDS;
				}

				if (cell.state != Cell.State.UNATTACKED) {
					return (int)ErrorCode.ATTACH_NON_UNATTACKED_CELL;
				}
			}

			return (int)ErrorCode.NONE;
		}

		/// <summary>
		/// Compares every pair of compartments. The same fleetIndex means the same ship, which
		/// never collides with itself.
		/// </summary>
		public static int ShipsNotColliding(Ship a, Ship b) {
			if (a.fleetIndex == b.fleetIndex) {
				return (int)ErrorCode.NONE; //ship's positions are not checked against itself
			}

			ShipCompartment [] c_lA = a.compartmentList;
			ShipCompartment [] c_lB = b.compartmentList;

			for (int i = 0; i < c_lA.Length; i++) {
				for (int j = 0; j < c_lB.Length; j++) {
					if (c_lA[i].GetGridCoord() == c_lB[j].GetGridCoord()) {
						return (int)ErrorCode.ATTACH_NON_EMPTY_CELL; //ships are colliding
					}
				}
			}

			return (int)ErrorCode.NONE;
		}

		public static int ShipNotCollidingWithOtherShips(Ship ship, Ship [] ships) {
			int errorCode = (int)ErrorCode.NONE;
			for (int i = 0; i < ships.Length; i++) {
				if (ships [i].fleetIndex != ship.fleetIndex) {
					errorCode = GridLogic.ShipsNotColliding (ship, ships[i]);
					if (errorCode != (int)ErrorCode.NONE) {
						return errorCode;
					}
				}
			}

			return errorCode;
		}

		/// <summary>
		/// Checks bounds and cell state first, then overlap with the other ships' current
		/// compartment positions, whether or not those ships are attached.
		/// </summary>
		public static int ShipPositionValid(Grid grid, Ship ship, Ship[] ships) {
			int errorCode = ShipPositionedInGrid (grid, ship);
			if (errorCode != (int)ErrorCode.NONE) {
				return errorCode;
			}

			errorCode = ShipNotCollidingWithOtherShips(ship, ships);
			return errorCode;
		}

		/// <summary>
		/// Lists edge cells with inward directions by negating each outward edge offset. With
		/// filter on, a direction is kept only if a walk along it from the cell itself reaches an
		/// attackable cell before leaving the grid.
		/// </summary>
		public static List<CoordDirectionPair> GetTorpedoCells(Grid grid, bool filter = true) {
			List<CoordDirectionPair> list = new List<CoordDirectionPair>();

			for (int i = 0; i < grid.cellList.Length; i++) {
				var cell = grid.cellList[i];

				if (CellHasEdge(cell)) {
					Coord [] edges = GetCellEdges(cell);
					for (int j = 0; j < edges.Length; j++) {
						edges[j] = -edges[j];
					}

					list.Add(new CoordDirectionPair(cell.id, edges));
				}
			}

			if (!filter) {
				return list;
			}

			List<CoordDirectionPair> filteredList = new List<CoordDirectionPair>();
			for (int i = 0; i < list.Count; i++) {
				CoordDirectionPair pair = list[i];
				List<Coord> directions = new List<Coord>();

				for (int j = 0; j < pair.directions.Length; j++) {
					bool found = false;
					Cell cell = grid[pair.coordinate];
					Coord direction = pair.directions[j];
					//check for viable target
					while (!found && cell != null) {
						if (cell.IsAttackable(false, true)) {
							found = true;
						}

						cell = grid[cell.id + direction];
					}

					if (found) {
						directions.Add(direction);
					}
				}

				if (directions.Count > 0) {
					filteredList.Add(new CoordDirectionPair(pair.coordinate, directions.ToArray()));
				}
			}

			return filteredList;
		}
	}
}
