/*
 * Converts a set of grid cells into the top-left and bottom-right corners of their bounding
 * rectangle, with grid y growing downward as negative vector y. It returns null for an empty
 * array.
 */
using System;
using UnityEngine;
using Battleship.Data;

namespace Battleship { 
	public static class GridUtils {
		public static Vector2[] GetBoundingRect(Coord[] coords, Vector2 topLeft, float cellSize, float cellSpacing) {
			if (coords.Length == 0) {
				return null;
			}
			
			Coord minCoord = coords[0];
			Coord maxCoord = coords[0];
			for (int i = 1; i < coords.Length; ++i) {
				minCoord.x = Math.Min(minCoord.x, coords[i].x);
				minCoord.y = Math.Min(minCoord.y, coords[i].y);
				
				maxCoord.x = Math.Max(maxCoord.x, coords[i].x);
				maxCoord.y = Math.Max(maxCoord.y, coords[i].y);
			}

			float totalSize = cellSize + cellSpacing;
			float halfTile = cellSize / 2.0f;
			// Example with cellSize 10, spacing 2 and cells (1,2) and (3,2): totalSize is 12 and
			// halfTile is 5, so the corners are topLeft+(7,-19) and topLeft+(41,-29).
			Vector2 topLeftPos = topLeft + new Vector2(minCoord.x * totalSize - halfTile, -minCoord.y * totalSize + halfTile);
			Vector2 bottomRightPos = topLeft + new Vector2(maxCoord.x * totalSize + halfTile, -maxCoord.y * totalSize - halfTile);
			
			return new Vector2[] {topLeftPos, bottomRightPos};
		}
	}
}
