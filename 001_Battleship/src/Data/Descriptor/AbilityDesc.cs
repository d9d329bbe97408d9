/*
 * AbilityDesc.cs
 *
 */

namespace Battleship.Data.Descriptor {
	using System;
	using UnityEngine;
	using FENLEREN;

	[Serializable]
	public class AbilityDesc {
		[SerializeField]
		public string id;

		[SerializeField]
		public string name;

		[SerializeField]
		public int[] area = null;

		[SerializeField]
		public int cost = -1;

		[SerializeField]
		public int accuracy = -1;

        [SerializeField]
        public int dynamicCost = -1;

		/// <summary>
		/// Builds a runtime Ability that links back to desc. With dynamic set it copies dynamicCost
		/// instead of cost, and either field may still hold its default of -1.
		/// </summary>
		public static Ability CreateAbilityInstance(AbilityDesc desc, bool dynamic = false) {
			return new Ability() {
				descriptor = desc,
				cost = dynamic ? desc.dynamicCost : desc.cost
			};
		}
	}
}
