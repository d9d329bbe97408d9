/*
 * Runs the base action-limit check for the single-shot type with a limit value of 1; any args
 * given by the caller are not used.
 */
using Battleship.Data;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Rules {
	internal class HasNotReachedShotLimitTransitionRule : HasNotReachedActionLimitStateTransitionRule
	{
		public HasNotReachedShotLimitTransitionRule()
		{
		}

		public override bool Check(Game game, GamePlayer player, params object[] args)
		{
			return base.Check(game, player, ActionSingleShot.TYPE_ID, 1);
		}

		public override EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.HasNotReachedShotLimitTransitionRule;
		}
	}
}
