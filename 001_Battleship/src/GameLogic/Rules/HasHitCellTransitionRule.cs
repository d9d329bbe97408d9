/*
 * Passes as soon as one cell on the opponent's grid is HIT, stopping at the first match; a grid
 * with no hit cells fails.
 */
using Battleship.Data;

namespace Battleship.GameLogic.Rules
{
	internal class HasHitCellTransitionRule : IStateTransitionRule
	{
		public bool Check(Game game, GamePlayer player, params object[] args)
		{
			Grid opGrid = game.GetOpponentForPlayer(player.playerId).grid;
			for (int i = 0; i < opGrid.cellList.Length; i++)
			{
				if (opGrid.cellList[i].state == Cell.State.HIT)
				{
					return true;
				}
			}
			return false;
		}

		public EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.HasHitCellTransitionRule;
		}
	}
}
