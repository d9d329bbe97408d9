/*
 * ShipCompartmentDesc.cs
 *
 */

namespace Battleship.Data.Descriptor {
	using System;
	using UnityEngine;
	using FENLEREN;

	[Serializable]
	public class ShipCompartmentDesc {
		[SerializeField]
		public Coord id;

		public void Resolve() {
			
		}

		/// <summary>
		/// Copies the coordinate onto a new ShipCompartment and keeps a link back to this
		/// descriptor; Resolve above does nothing.
		/// </summary>
		public static ShipCompartment CreateShipCompartmentInstance(ShipCompartmentDesc compartmentDescriptor) {
			return new ShipCompartment {
				id = compartmentDescriptor.id,
				descriptor = compartmentDescriptor
			};
		}
	}
}
