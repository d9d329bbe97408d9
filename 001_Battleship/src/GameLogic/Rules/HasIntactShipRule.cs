/*
 * Passes when the player has at least one intact ship, so a player with none fails.
 */
using Battleship.Data;

namespace Battleship.GameLogic.Rules
{
	internal class HasIntactShipRule : IStateTransitionRule
	{
		public bool Check(Game game, GamePlayer player, params object[] args)
		{
			return player.GetNumIntactShips() > 0;
		}

		public EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.HasIntactShipRule;
		}
	}
}
