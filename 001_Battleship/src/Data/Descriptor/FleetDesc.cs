/*
 * FleetDesc.cs
 *
 */

namespace Battleship.Data.Descriptor {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using FENLEREN;
	using Battleship.Data;

	public class FleetDesc {
		[SerializeField]
		public string id;

		[SerializeField]
		public string commanderId;

		[SerializeField]
		public ShipDesc [] ships = new ShipDesc[0];

		[SerializeField]
		public ShipDesc [] blueprints = new ShipDesc[0];

		/// <summary>
		/// Builds a new array on each call with ships first and blueprints after, so its leading
		/// entries keep the same indices as ships.
		/// </summary>
		public ShipDesc[] allShips {
			get {
				var result = new ShipDesc[ships.Length + blueprints.Length];
				Array.Copy(ships, 0, result, 0, ships.Length);
				Array.Copy(blueprints, 0, result, ships.Length, blueprints.Length);
				return result;
			}
		}

		/// <summary>
		/// Only ships are checked, not blueprints.
		/// </summary>
		public bool HasAbility(string ability) {
			for (int i = 0; i < ships.Length; i++) {
				if (ships[i].GetCountForAbility(ability) > 0) {
					return true; //NOTE: returns true if even one index of ships array has the ability
				}
			}
			return false;
		}

		public void Resolve() {
			foreach (var descriptor in this.allShips) {
				descriptor.Resolve();
			}
		}

		/// <summary>
		/// Each Ship gets its array index as its fleet position, in the order of ships. Blueprints
		/// are not instantiated.
		/// </summary>
		public static Ship[] CreateFleetInstance(GamePlayer player, FleetDesc fleetDesc) {
			Ship[] fleet = new Ship[fleetDesc.ships.Length];
			for (int i = 0; i < fleetDesc.ships.Length; i++) {
				fleet[i] = ShipDesc.CreateShipInstance(player, i, fleetDesc.ships[i]);
			}

			return fleet;
		}

		/// <summary>
		/// The skewed fleet is used only when all four conditions hold: Hard difficulty or above, a
		/// preferred ability other than NumStates, a 25% random roll, and Commanders mode.
		/// Otherwise ships are built straight from the descriptor with no owning player.
		/// </summary>
		public static Ship[] CreateAIFleetInstance(GameModifiers gameModifiers, FleetDesc fleetDesc) {
			Ship[] fleet = new Ship[fleetDesc.ships.Length];
			GamePlayer.EState prefAbility = gameModifiers.prefAbility;
			bool isSkewed = (UnityEngine.Random.Range(0f, 1f) < 0.25f);
			if (gameModifiers.AIDiff >= (int)Battleship.GameLogic.Player.AIPlayerLogic.EAIDifficulty.Hard && prefAbility != GamePlayer.EState.NumStates && isSkewed && gameModifiers.GameMode == EGameMode.Commanders) {
				fleet = GetSkewedFleet(prefAbility, 3, fleetDesc.ships.Length, fleetDesc.ships);
			}
			else {
				for (int i = 0; i < fleetDesc.ships.Length; i++) {
					fleet[i] = ShipDesc.CreateShipInstance(null, i, fleetDesc.ships[i]);
				}
			}

			return fleet;
		}

		/// <summary>
		/// Takes up to num ships whose first ability matches, then fills up to fleetSize by random
		/// draws without replacement from the rest. Example: with num 3 and five sonar ships in a
		/// ten-ship list, three sonar ships are taken and seven are drawn from the other seven.
		/// Fleet indices follow the new order, not the source order.
		/// </summary>
		private static Ship[] GetSkewedFleet(GamePlayer.EState ability, int num, int fleetSize, ShipDesc[] allFleet) {

			// Any other state keeps "NONE" as the id to match against.
			string requiredAbility = "NONE";
			switch (ability) {
				case GamePlayer.EState.Sonar:
					requiredAbility = "SR";
					break;
				case GamePlayer.EState.Mine:
					requiredAbility = "MN";
					break;
				case GamePlayer.EState.Bomb:
					requiredAbility = "BB";
					break;
			}

			List<ShipDesc> skewedFleetDesc = new List<ShipDesc>();
			List<ShipDesc> remainingFleetDesc = new List<ShipDesc>();

			for (int i = 0; i < allFleet.Length; i++) {
				ShipDesc one = allFleet[i];
				if (one.abilities[0].id == requiredAbility) {
					if (skewedFleetDesc.Count < num) {
						skewedFleetDesc.Add(one);
					}
					else {
						remainingFleetDesc.Add(one);
					}
				}
				else {
					remainingFleetDesc.Add(one);
				}
			}

			// Fills the rest randomly from the remaining ships. Matching ships beyond num join
			// that pool.
			for (int i = skewedFleetDesc.Count; i < fleetSize; i++) {
				int randomIndex = UnityEngine.Random.Range(0, remainingFleetDesc.Count);
				skewedFleetDesc.Add(remainingFleetDesc[randomIndex]);
				remainingFleetDesc.RemoveAt(randomIndex);
			}

			List<Ship> skewedFleet = new List<Ship>();
			foreach (var shipDesc in skewedFleetDesc) {
				skewedFleet.Add(ShipDesc.CreateShipInstance(null, skewedFleet.Count, shipDesc));
			}

			return skewedFleet.ToArray();
		}
	}
}
