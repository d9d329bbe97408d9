namespace Battleship.Data
{
	/// <summary>
	/// Enumerations the player pool associated with a given agent. 
	/// The variation would determine the player pool this agent is drawn from
	/// and the max # of commanders that will be available for selection by the
	/// the player. 
	/// </summary>
	public enum EVariation
	{
        /// <summary>
        /// The explicit values are kept stable, since other code may rely on the numbers.
        /// </summary>
        Solo = 0,
        InviteFriend = 1,
        Matchmaking = 2,
		LocalMultiplayer = 3, 
    }
}
