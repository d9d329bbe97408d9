/*
 * Builds a ship whose compartments are new copies bound to itself, with the source ship's location
 * and rotation, and keeps a reference to the source ship through the original property.
 */
using UnityEngine;
using Battleship.Data.Descriptor;

namespace Battleship.Data
{
	public class GhostShip : Ship
	{
		private Ship m_Original;

		public GhostShip( Ship original )
		{
			m_Original = original;

			compartmentList = new ShipCompartment[original.compartmentList.Length];
			for( int i = 0; i < compartmentList.Length; i++ )
			{
				compartmentList[i] = new ShipCompartment( original.compartmentList[i] );
				compartmentList[i].Resolve(this);
			}
			location = original.location;
			rotation = original.rotation;
		}

		public Ship original
		{
			get{ return m_Original; }
		}
	}
}
