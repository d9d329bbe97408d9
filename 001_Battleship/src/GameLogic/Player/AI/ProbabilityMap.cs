/*
 * Scores each cell of the opponent's grid for an AI attacker, with -1 marking cells not to attack.
 * BuildProbabilityMap runs three passes in one call and then invokes the callback. The first pass
 * counts the ship placements that fit over each attackable cell, collects hit cells of
 * still-active ships into the reasoning's enemy cell list, and records probe cells. The second
 * adds 100 to cells in placements that cover a known hit, and the third rescales scores around
 * probe cells. The query methods then read the finished map to pick a cell, neighbour or line.
 */
using System;
using UnityEngine;
using Battleship.Data;
using Battleship.Data.Logic;
using System.Collections.Generic;
using FENLEREN.Debugging;


namespace Battleship.GameLogic.Player.AI
{
	public class ProbabilityMap
	{
		public int[,] map { get { return m_ProbMap; } }

		private Game m_Game;
		private List<Cell> m_EnemyCells;
		/// <summary>
		/// Kept across builds: each probe cell keeps the smallest intact-compartment count seen for
		/// it so far.
		/// </summary>
		private Dictionary<Cell, int> m_Sonars;
		private GamePlayer m_Player;
		/// <summary>
		/// Indexed [row, col] at the opponent grid's size; it is reused between builds and never
		/// cleared.
		/// </summary>
		private int[,] m_ProbMap;


		public ProbabilityMap(AIReasoning reasoning)
		{
			m_Player = reasoning.player;
			m_Game = reasoning.game;
			m_EnemyCells = reasoning.enemyCells;
			m_Sonars = new Dictionary<Cell, int>();
			Grid gridOpponent = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
			int h = gridOpponent.bounds.h;
			int w = gridOpponent.bounds.w;
			m_ProbMap = new int[h, w];
		}

		public void BuildProbabilityMap(Action callback)
		{
			M.Log("AI.ProbabilityMap", "_BuildProbabilityMap");
			ProbMapThread(callback);
		}

		void ProbMapThread(Action callback)
		{
			// The list belongs to the reasoning object, so clearing it also empties what the
			// targeting code reads until this scan refills it.
			m_EnemyCells.Clear();
			HashSet<SRotAndShip> possibleCombinations = new HashSet<SRotAndShip>();
			Grid gridOpponent = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;

			int h = gridOpponent.bounds.h;
			int w = gridOpponent.bounds.w;

			M.Log("AI.ProbabilityMap", "bounds: " + h + " " + w);

			// First pass - Raw probability map, and sonar data ...
			List<Ship> activeShips = gridOpponent.player.GetActiveShips();
			for (int rr = 0; rr < h; ++rr)
			{
				for (int cc = 0; cc < w; ++cc)
				{
					Cell currentCell = gridOpponent[rr, cc];
					if (currentCell != null)
					{
						// Hit cells of active ships are recorded and set to -1 before the next
						// test, so they are never scored as targets themselves.
						if (currentCell.state == Cell.State.HIT && currentCell.ship.IsActive())
						{
							m_EnemyCells.Add(currentCell);
							m_ProbMap[rr, cc] = -1;
						}
						// For cells not just marked, the > -1 test reads the value left by an
						// earlier build, so an attackable cell set to -1 once stays -1 in later
						// builds; on the first build the array holds 0.
						if (currentCell.IsAttackable() && m_ProbMap[rr, cc] > -1)
						{
							m_ProbMap[rr, cc] = _PossibleHits(currentCell, gridOpponent, activeShips, possibleCombinations);
						}
						else if (currentCell.state == Cell.State.PROBE)
						{
							// The count uses a range of 1 and is stored for _SonarPass; the probe
							// cell itself is never a target.
							int sonarValue = GridLogic.GetNumIntactCompartmentsNearLocation(gridOpponent, currentCell.id, 1);

							if (!m_Sonars.ContainsKey(currentCell))
							{
								m_Sonars.Add(currentCell, sonarValue);
							}
							else if (sonarValue < m_Sonars[currentCell])
							{
								m_Sonars[currentCell] = sonarValue;
							}

							m_ProbMap[rr, cc] = -1; // we should not try to attack this cell
						}
						else
						{
							m_ProbMap[rr, cc] = -1; // we should not try to attack this cell
						}
					}
					else
					{
						m_ProbMap[rr, cc] = -1; // we should not try to attack this cell
					}
				}
			}

			// second pass - all the hitted cells add + 100 to all his permutations...
			// compartments in the same permutations are the only ones with a high probability...
			if (m_EnemyCells.Count > 0)
			{
				_ProbMapSecondPass(possibleCombinations);
			}

			// third pass - sonar cells remove probability to their neighbour cells...
			_SonarPass();

			// Builds a text dump for the log only: one line per row ending with its index, then
			// the column indices underneath.
			string str = "";
			for (int rr = 0; rr < h; ++rr)
			{
				for (int cc = 0; cc < w; ++cc)
				{
					string toLog = "" + m_ProbMap[rr, cc] + "";
					toLog = toLog.PadLeft(2, '0');
					str += toLog + ",";
				}
					
				str += " : " + rr + "\n";
			}
			str += "----------------------------------------\n";
			for (int i = 0; i < w; i++)
			{
				string toLog = "" + i + "";
				toLog = toLog.PadLeft(2, '0');
				str += toLog + ",";
			}

			M.Log("AI.AIReasoning", "prob map:\n" + str);

			M.Log("AI.AIReasoning", "_BuildProbabilityMap end of scan. Enemy cells: " + m_EnemyCells.Count);
			if (callback != null)
				callback.Invoke();
		}

		void _ProbMapSecondPass(HashSet<SRotAndShip> possibleCombinations)
		{
			// A placement that covers two hit cells gets +100 once per hit, so cells lined up with
			// several hits rise further.
			int enemyCellsCount = m_EnemyCells.Count;
			Grid gridOpponent = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
			for (int k = 0; k < enemyCellsCount; ++k)
			{
				Coord currentEnemyCellCoords = m_EnemyCells[k].id;
				int rotAndShipCount = possibleCombinations.Count;
				foreach(SRotAndShip toCheckRotationShip in possibleCombinations)
				{
					ShipCompartment[] compartmentList = toCheckRotationShip.ship.compartmentList;
					Coord originForCheck = toCheckRotationShip.origin;
					Coord.Rotation r = toCheckRotationShip.rotation;
					int listCount = compartmentList.Length;
					for (int a = 0; a < listCount; ++a)
					{
						ShipCompartment currentShipCompartment = compartmentList[a];

						Coord cc = originForCheck + (r * currentShipCompartment.id);
						// Once a compartment of this placement lands on the hit cell, each non-hit
						// compartment cell with a positive score gets +100 (a raw 6 becomes 106),
						// and the break stops checking this placement for the same hit.
						if (cc == currentEnemyCellCoords)
						{
							for (int i = 0; i < listCount; i++)
							{
								currentShipCompartment = compartmentList[i];
								// las que ya son hit no nos importan, ya estan localizadas...
								if (currentShipCompartment.state != ShipCompartment.State.HIT)
								{
									cc = originForCheck + (r * currentShipCompartment.id);
									// Cells at 0 or -1 are skipped, so the bonus never revives an
									// excluded cell.
									if (m_ProbMap[cc.row, cc.col] > 0)
									{
										m_ProbMap[cc.row, cc.col] += 100;
									}
								}
							}
							break;
						}
					}
				}
			}
		}

		void _SonarPass()
		{
			foreach(KeyValuePair<Cell, int> kvp in m_Sonars)
			{
				Cell[] nbList = GridLogic.CellNeighbours(kvp.Key, true);
				int l = nbList.Length;
				int probVal = kvp.Value;
				for (int i = 0; i < l; ++i)
				{
					Cell currentNbor = nbList[i];
					int pVal = m_ProbMap[currentNbor.id.row, currentNbor.id.col];
					if (pVal >= 0)
					{
						// Each neighbour becomes score * (count * 10) - 1: with a count of 0 it
						// drops to -1, and with a count of 2 a score of 6 becomes 6 * 20 - 1 =
						// 119.
						m_ProbMap[currentNbor.id.row, currentNbor.id.col] *= (probVal * 10);
						m_ProbMap[currentNbor.id.row, currentNbor.id.col] -= 1;
					}

					// Anything that fell below zero, or was already excluded before this probe, is
					// clamped to -1.
					if (m_ProbMap[currentNbor.id.row, currentNbor.id.col] < 0 || pVal < 0)
					{
						m_ProbMap[currentNbor.id.row, currentNbor.id.col] = -1;
					}
				}
			}
		}

		public int GetMostValuableRow(bool reverse, bool allowHoles, out int lineValue)
		{
			return _GetMostValuableLine(true, reverse, allowHoles, out lineValue);
		}

		public int GetMostValuableCol(bool reverse, bool allowHoles, out int lineValue)
		{
			return _GetMostValuableLine(false, reverse, allowHoles, out lineValue);
		}

		/// <summary>
		/// Returns the index of the row or column whose running sum of non-negative scores reached
		/// the highest total, and gives that total through lineValue. Summing starts only after the
		/// scan meets its first attackable cell with a non-negative score. Strict &gt; keeps the
		/// earlier line on ties; with no usable cell it returns 0 and lineValue -1.
		/// </summary>
		private int _GetMostValuableLine(bool horizontal, bool reverse, bool allowHoles, out int lineValue)
		{
			Grid gridOpponent = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;
			int row = 0;
			int h = m_ProbMap.GetLength(0);
			int w = m_ProbMap.GetLength(1);

			// i1 is the number of lines and i2 the number of cells in each: rows and columns when
			// horizontal, the other way round otherwise.
			int i1 = horizontal ? h : w;
			int i2 = horizontal ? w : h;

			int highestValue = -1;
			lineValue = -1;
			bool firstValidCell = false;
			for (int i = 0; i < i1; ++i)
			{
				int completeLineValue = 0;
				for (int j = 0; j < i2; j++)
				{
					int r = horizontal ? i : j;
					int c = horizontal ? j : i;
					r = reverse ? i1 - r - 1 : r;
					c = reverse ? i2 - c - 1 : c;
					Cell cell = horizontal ? gridOpponent[i, j] : gridOpponent[j, i];

					int value = horizontal ? m_ProbMap[i, j] : m_ProbMap[j, i];
					if (value >= 0)
					{
						if (!firstValidCell && cell != null && cell.IsAttackable()) firstValidCell = true;

						if (firstValidCell)
						{
							completeLineValue += value;
							if (completeLineValue > highestValue)
							{
								highestValue = completeLineValue;
								row = i;
							}
						}
					}
				}
			}

			lineValue = highestValue;
			return row;
		}


		int _PossibleHits(Cell c, Grid attackGrid, List<Ship> activeShips, HashSet<SRotAndShip> possibleCombinations)
		{
			int water = 0;
			int activeShipsCount = activeShips.Count;

			if (c.IsAttackable())
			{
				for (int i = 0; i < activeShipsCount; ++i)
				{
					water += _ShipFitsCell(activeShips[i], c, possibleCombinations);
				}
				return water;
			}
			return -1;
		}

		/// <summary>
		/// Tries all four rotations and adds up the valid placements of ship s that cover cell c.
		/// </summary>
		int _ShipFitsCell(Ship s, Cell c, HashSet<SRotAndShip> possibleCombinations)
		{
			int allCombinations = 0;
			int numberOfRotations = 4;
			for (int i = 0; i < numberOfRotations; ++i)
			{
				Coord.Rotation rotationValue = (Coord.Rotation)i;
				int sRow = _ShipFitsCellRotation(s, c, rotationValue, possibleCombinations);
				allCombinations += sRow;
			}
			return allCombinations;
		}

		private int _ShipFitsCellRotation(Ship s, Cell c, Coord.Rotation r, HashSet<SRotAndShip> possibleCombinations)
		{
			ShipCompartment[] compartmentList = s.compartmentList;
			Grid cGrid = c.grid;
			int currentValidCompartments = 0;
			int maxValidCompartments = 0;
			for (int n = compartmentList.Length, i = 0; i < n; ++i)
			{
				ShipCompartment currentShipCompartment = compartmentList[i];
				if (!currentShipCompartment.IsHit())
				{
					bool allValid = true;
					// Places the ship so that unhit compartment i lands on c: the origin is c
					// minus the rotated compartment offset, so each unhit compartment gives one
					// candidate placement.
					Coord testShipOrigin = c.id - r * currentShipCompartment.id;
					for (int j = 0; j < n; ++j)
					{
						ShipCompartment scompToCheck = compartmentList[j];
						Coord cToCheck = testShipOrigin + r * scompToCheck.id;

						// A single compartment on a missing or unusable cell rejects the whole
						// placement.
						if (!_IsValidShipCell(cGrid, cToCheck))
						{
							allValid = false;
							break;
						}
					}
					if (allValid)
					{
						// The count only grows, so the maximum equals the number of valid
						// placements: an unhit 3-compartment ship whose three placements all fit
						// adds 3 for this rotation.
						currentValidCompartments++;
						if (currentValidCompartments > maxValidCompartments)
						{
							maxValidCompartments = currentValidCompartments;
						}
						// Each valid placement is stored for the second pass; SRotAndShip uses the
						// default field-by-field struct equality, so an identical ship, rotation
						// and origin is stored only once.
						_AddToPossibleCombinations(s, r, testShipOrigin, possibleCombinations);
					}
				}
			}
			return maxValidCompartments;
		}

		void _AddToPossibleCombinations(Ship s, Coord.Rotation r, Coord origin, HashSet<SRotAndShip> possibleCombinations)
		{
			SRotAndShip rss = new SRotAndShip();
			rss.origin = origin;
			rss.rotation = r;
			rss.ship = s;
			possibleCombinations.Add(rss);
		}
		
		bool _IsValidShipCell(Grid grid, Coord position)
		{
			// Accepts cells that are attackable and not excluded, plus hit cells of active ships,
			// so placements may run through known hits; mid-scan, only cells already visited hold
			// this build's scores.
			Cell cell = grid[position];
			if (cell == null)
			{
				return false;
			}
			bool hitCell = cell.state == Cell.State.HIT && cell.ship.IsActive();
			return (m_ProbMap[cell.id.row, cell.id.col] > -1 && cell.IsAttackable()) || hitCell;
		}

		/// <summary>
		/// Looks at the cell offset by rowIncr and colIncr; if it is on the grid, attackable and
		/// scores above both -1 and highest, it updates highest and newTarget and returns true, so
		/// callers can fold several neighbours into one best pick.
		/// </summary>
		public bool IsHighTarget(int rowIncr, int colIncr, Cell cell, ref int highest, ref Cell newTarget)
		{
			int startingRow = cell.id.col;
			int row = cell.id.row + rowIncr;
			int col = startingRow + colIncr;
			int h = cell.grid.bounds.h;
			int w = cell.grid.bounds.w;

			if (row >= 0 && col >= 0 && row < h && col < w)
			{
				int val = m_ProbMap[row, col];
				if (val > -1 && val > highest)
				{
					Cell candidate = cell.grid[cell.id.row + rowIncr, cell.id.col + colIncr];
					if (candidate.IsAttackable())
					{
						highest = val;
						newTarget = candidate;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Scans row by row and keeps the first cell with the greatest non-negative score; returns
		/// null with highest -1 when every cell is excluded.
		/// </summary>
		public Cell GetHighestProbCell(out int highest)
		{
			M.Log("AI.ProbabilityMap", "GetHighestProbCell");
			highest = -1;
			int h = m_ProbMap.GetLength(0);
			int w = m_ProbMap.GetLength(1);
			Cell highestCell = null;
			Grid gridOpponent = m_Game.GetOpponentForPlayer(m_Player.playerId).grid;

			for (int i = 0; i < h; ++i)
			{
				for (int j = 0; j < w; ++j)
				{
					int val = m_ProbMap[i, j];
					if (val > -1 && val > highest)
					{
						Cell candidateCell = gridOpponent[i, j];
						
						highest = m_ProbMap[i, j];
						highestCell = candidateCell;
					}
				}
			}
			return highestCell;
		}


		struct SRotAndShip
		{
			public Ship ship;
			public Coord.Rotation rotation;
			public Coord origin;
		}
	}
}
