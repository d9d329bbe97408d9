namespace Battleship.View
{
	/// <summary>
	/// States of a SwitchAbilityButton.
	/// </summary>
	public enum ESwitchAbilityState
	{
		Hidden,
		Preview,
		Active,
	}
}
