namespace Battleship.Data
{
	/// <summary>
	/// Actual implementation of the player in the underlying system.
	/// </summary>
	public enum EPlayerType
	{
		/// <summary>
		/// Who drives a player's moves: local input, the AI, or a remote source.
		/// </summary>
		Human,
		AI,
		Remote
	}
}
