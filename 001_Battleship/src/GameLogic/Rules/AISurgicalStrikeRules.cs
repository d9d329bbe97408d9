/*
 * Non-AI players always pass. An AI player passes only when its highest cell probability is at
 * least the opponent's active ship count; for example, a highest value of 3 against 4 ships fails.
 */
using Battleship.Data;
using Battleship.GameLogic.Player;

namespace Battleship.GameLogic.Rules
{
	internal class AISurgicalStrikeRules : IStateTransitionRule
	{
		public bool Check(Game game, GamePlayer player, params object[] args)
		{
			if (player.logicType != GamePlayer.ELogicType.AI)
                return true;
			var opponent = game.GetOpponentForPlayer(player.playerId);
            var logic = (AIPlayerLogic)player.Logic;
			logic.reasoning.GetHighestProbCell (out int highestProb);
			int activeShips = opponent.GetActiveShips().Count;
			return (highestProb >= activeShips); 
		}

		public EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.AISurgicalStrikeRules;
		}
	}
}
