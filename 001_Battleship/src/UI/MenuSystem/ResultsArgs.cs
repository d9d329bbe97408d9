/*
 * Results-screen arguments: the game plus either one opponent's info or all players' info, chosen
 * by the constructor.
 */
using Battleship.Data;

namespace Battleship.UI.MenuSystem
{
	public class ResultsArgs : Args
	{
		public Game game;
		public OpponentInfo opponentInfo;
		public OpponentInfo[] PlayersInfo;

		public ResultsArgs(Game g, OpponentInfo oppInfo = null)
		{
			game = g;
			opponentInfo = oppInfo;
		}

		public ResultsArgs(Game g, OpponentInfo[] pInfo)
		{
			game = g;
			PlayersInfo = pInfo;
		}
	}
}
