using Battleship.Data;
using UnityEngine;

namespace Battleship.View.Grid
{
	/// <summary>
	/// The view of one cell of a grid view.
	/// </summary>
	public interface ICellView
	{
		Cell data { get; set; }

		bool Contains(Vector2 worldPosition);
	}
}
