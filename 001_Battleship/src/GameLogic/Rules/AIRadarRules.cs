using Battleship.Data;
using Battleship.GameLogic.Player;

namespace Battleship.GameLogic.Rules
{
	internal class AIRadarRules : IStateTransitionRule
	{
		public bool Check(Game game, GamePlayer player, params object[] args)
		{
			// Human players always pass.
			if (player.logicType != GamePlayer.ELogicType.AI)
                return true;
			// Reads difficulty and reasoning from this AI player's own logic, so it is cast to AI logic.
			AIPlayerLogic opLogic = (AIPlayerLogic)player.Logic;
			// Above Easy, radar is blocked once reasoning already knows enemy cells.
			if (opLogic.aiDiff != AIPlayerLogic.EAIDifficulty.Easy && opLogic.reasoning.enemyCells.Count>0)
			{
				return false;
			}
			return true; 
		}

		public EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.AIRadarRules;
		}
	}
}
