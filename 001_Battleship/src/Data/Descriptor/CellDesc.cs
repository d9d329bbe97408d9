/*
 * CellDesc.cs
 *
 */

namespace Battleship.Data.Descriptor {
	using System;
	using UnityEngine;
	using FENLEREN;

	/// <summary>
	/// Grid position of one arena cell: x is column, y is row.
	/// </summary>
	[Serializable]
	public class CellDesc {
		[SerializeField]
		public Coord id;
	}
}
