namespace Battleship.View
{
	/// <summary>
	/// The actions the player interface offers. A value is the index of its button, and a name is
	/// the name of its button and sprites (Enum.Parse reads it back); UIPlayerInterface looks for
	/// the fleet's special ability among the values 6 to 19.
	/// </summary>
	public enum EInterfaceAction
	{
		SingleShot,
		EndTurn,
		MoveShip,
		Sonar,
		Bomb,
		Mine,
		AirStrike,
		Torpedo,
		Projectiles,
		Salvo,
		SurgicalStrike,
		Radar,
		Shield,
		Corvus,
		Jammer,
		GuidedProjectiles,
		NearMissDetector,
		Decoy,
		Bombardment,
		Archers,
	}
}
