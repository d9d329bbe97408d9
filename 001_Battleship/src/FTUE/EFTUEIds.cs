namespace Battleship.FTUE
{
	/// <summary>
	/// Watch out, debug scripts use these values to setup FTUE scene.
	/// </summary>
	public enum EFTUEIds
	{
		/// <summary>
		/// The explicit numbers matter because debug scripts set up screens by value.
		/// </summary>
		CommandersMode = 0,

		DeployFleet = 1,

		VictoryCondition = 2,

		SingleShot = 3,

		ChainShot = 4,

		Abilities = 5,

		Energy = 6,

		EndTurn = 7,

		EnergyBonus = 8,

		UniqueAbility = 9,

		// Keep after abilities and update
		Welcome = 10,

		/// <summary>
		/// Counts the screens, so it must stay one above the highest id.
		/// </summary>
		NumScreens = 11,
	}
}
