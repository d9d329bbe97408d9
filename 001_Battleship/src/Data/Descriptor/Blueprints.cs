/*
 * BlueprintDesc.cs
 *
 */

namespace Battleship.Data.Descriptor {
	using System;
	using UnityEngine;
	using FENLEREN;

	[Serializable]
	public class Blueprints {
		[SerializeField]
		public Blueprint [] list = new Blueprint[0];


		public void Resolve() {
			for (int i = 0; i < this.list.Length; i++) {
				this.list [i].Resolve ();
			}
		}

		public Blueprint this[int index]{
			get {
				return this.list [index];
			}
		}

		/// <summary>
		/// Linear search by id. The first match wins when ids repeat, and null is returned when
		/// none matches, whereas the int indexer throws when out of range.
		/// </summary>
		public Blueprint this[string blueprintId] {
			get {
				for (int i = 0; i < this.list.Length; i++) {
					if (this.list [i].id == blueprintId) {
						return this.list [i];
					}
				}

				return null;
			}
		}
	}
}
