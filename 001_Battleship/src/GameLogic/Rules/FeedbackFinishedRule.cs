/*
 * Allows the transition only once FeedbackController reports that it has finished; the player and
 * args are not used.
 */
using Battleship.Data;
using FENLEREN;

namespace Battleship.GameLogic.Rules
{
	internal class FeedbackFinishedRule : IStateTransitionRule
	{
		public bool Check(Game game, GamePlayer player, params object[] args)
		{
			return FeedbackController.Instance.IsFinished();
		}

		public EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.FeedbackFinishedRule;
		}
	}
}
