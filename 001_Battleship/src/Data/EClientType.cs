namespace Battleship.Data
{
	/// <summary>
	/// Shortcut to flag client as host or client.
	/// </summary>
	public enum EClientType
	{
		/// <summary>
		/// Whether this client runs alone, or joins or hosts a local multiplayer game.
		/// </summary>
		Standalone,
		LocalMultiplayerClient,
		LocalMultiplayerHost
	}
}
