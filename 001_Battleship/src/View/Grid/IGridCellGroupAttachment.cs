using Battleship.Data;
using UnityEngine;

namespace Battleship.View.Grid
{
	/// <summary>
	/// A marker on a group of cells: coordinates relative to a location, turned by a rotation.
	/// </summary>
	public interface IGridCellGroupAttachment : IGridAttachment
	{
		Coord[] coordinates { get; }
		Coord location { get; }
		Coord.Rotation rotation { get; }

		void SetCoordinates(Coord[] coordinates);
		void SetLocation(Coord location);
		void SetRotation(Coord.Rotation rotation);
		void SetValid(bool valid);

		/// <summary>
		/// The index in coordinates of the cell under the position, or -1.
		/// </summary>
		int Contains(Vector2 worldPosition);
	}
}
