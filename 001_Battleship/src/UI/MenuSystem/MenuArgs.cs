/*
 * Carries the player's selections and match context from one menu to the next; TitleMenu writes
 * the game mode into one of these and passes the same object on.
 */
using Battleship.Data;

namespace Battleship.UI.MenuSystem
{
	public class MenuArgs : Args
	{
		public EGameMode SelectedGameMode;
		public EVariation SelectedVariation;
		public string SelectedArenaId;
		public string SelectedCommanderId;
		public string SelectedOpponentCommanderId;
		public OpponentInfo OpponentInfo;
		public OpponentInfo[] PlayersInfo;
		public string LobbyCode = null;
		public Game Game;
		public float TurnTime;
		public bool IsRematch;
		public string HostId;
		public string LMHostOwnerId;
		public int LMPlayerIndex;
		public string[] LMArenaPool;
		public string[] LMCommanderPool;
		public EClientType ClientType;

		/// <summary>
		/// Defaults are Commanders mode, Solo variation, a standalone client, no rematch and null
		/// references. LMPlayerIndex starts at -1, outside any zero-based index.
		/// </summary>
		public MenuArgs()
		{
			SelectedGameMode = EGameMode.Commanders;	//Fallback default
			SelectedVariation = EVariation.Solo;
			SelectedArenaId = null;
			SelectedCommanderId = null;
			OpponentInfo = null;
			PlayersInfo = null;
			LobbyCode = null;
			Game = null;
			IsRematch = false;
			SelectedOpponentCommanderId = null;
			HostId = null;
			LMHostOwnerId = null;
			LMPlayerIndex = -1;
			LMArenaPool = null;
			LMCommanderPool = null;
			ClientType = EClientType.Standalone;
		}
	}
}
