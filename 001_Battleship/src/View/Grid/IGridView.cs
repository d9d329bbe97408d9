using Battleship.Data;
using UnityEngine;

namespace Battleship.View.Grid
{
	/// <summary>
	/// One player's board as the game logic sees it: cells found by coordinate or screen position,
	/// and a factory for the markers drawn on them.
	/// </summary>
	public interface IGridView : IView
	{
		IGridAttachmentFactory attachmentFactory { get; }

		/// <summary>
		/// Null when no cell has this coordinate.
		/// </summary>
		ICellView GetCellByCoordinate(Coord coord);

		/// <summary>
		/// Null when the position is on no cell.
		/// </summary>
		ICellView GetCellByPosition(Vector2 worldPosition);
	}
}
