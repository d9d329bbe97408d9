using Battleship.Data;
using UnityEngine;

namespace Battleship.View.Grid
{
	/// <summary>
	/// A marker on a single cell.
	/// </summary>
	public interface IGridCellAttachment : IGridAttachment
	{
		Coord location { get; }

		void SetLocation(Coord location);
		bool Contains(Vector2 worldPosition);
	}
}
