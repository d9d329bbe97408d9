/*
 * Carries a commander id, a fleet descriptor and an arena descriptor as one serializable value.
 */
using UnityEngine;

namespace Battleship.Data
{
	[System.Serializable]
	public struct PlayerModifiers
	{
		public string commanderId;
		public string fleetDesc;
		public string arenaDesc;

		public PlayerModifiers( string commanderId, string fleetDesc, string arenaDesc )
		{
			this.commanderId = commanderId;
			this.fleetDesc = fleetDesc;
			this.arenaDesc = arenaDesc;
		}
	}
}
