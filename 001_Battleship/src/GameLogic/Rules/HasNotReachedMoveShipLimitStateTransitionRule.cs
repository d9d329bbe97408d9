using Battleship.Data;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Rules {
	internal class HasNotReachedMoveShipLimitStateTransitionRule : HasNotReachedActionLimitStateTransitionRule
	{
		public override bool Check(Game game, GamePlayer player, params object[] args)
		{
			// A limit of 1 is passed to the base rule, together with the move-ship type.
			return base.Check(game, player, ActionMoveShip.TYPE_ID, 1);
		}

		public override EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.HasNotReachedMoveShipLimitStateTransitionRule;
		}
	}
}
