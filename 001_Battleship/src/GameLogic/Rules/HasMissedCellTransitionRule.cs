/*
 * Passes as soon as any opponent cell is MISS, NEAR_MISS or EXPLODED_MINE, stopping at the first
 * match. HIT cells and other states do not count, so a grid without such cells fails.
 */
using Battleship.Data;

namespace Battleship.GameLogic.Rules
{
	internal class HasMissedCellTransitionRule : IStateTransitionRule
	{
		public bool Check(Game game, GamePlayer player, params object[] args)
		{
			Grid opGrid = game.GetOpponentForPlayer(player.playerId).grid;
			for (int i = 0; i < opGrid.cellList.Length; i++)
			{
				if (opGrid.cellList[i].state == Cell.State.MISS || opGrid.cellList[i].state == Cell.State.NEAR_MISS || opGrid.cellList[i].state == Cell.State.EXPLODED_MINE)
				{
					return true;
				}
			}
			return false;
		}

		public EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.HasMissedCellTransitionRule;
		}
	}
}
