/*
 * Fails if any action recorded in the previous turn has type "JM". At turn 0 there is no previous
 * turn, so it passes.
 */
using Battleship.Data;

namespace Battleship.GameLogic.Rules
{
	internal class OpponentHasNotUsedJammerRule : IStateTransitionRule
	{
		public bool Check(Game game, GamePlayer player, params object[] args)
		{
			if (game.currentTurn>0)
			{
				var lastTurn = game.history.GetGameTurn(game.currentTurn-1);
				for(int i = 0; i < lastTurn.actions.Count; i++)
				{
					if (lastTurn.actions[i].type == "JM")
					{
						return false;
					}
				}
			}
			return true;
		}

		public EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.OpponentHasNotUsedJammerRule;
		}
	}
}
