/*
 * Passes within the shot limit. Once the limit is reached, it passes only if the latest single
 * shot this turn landed on a HIT or HIT_DECOY cell of the opponent's grid.
 */
using Battleship.Data;
using Battleship.Data.Action;

namespace Battleship.GameLogic.Rules
{
	internal class HasNotReachedShotLimitOrPreviousWasHitTransitionRule : HasNotReachedShotLimitTransitionRule
	{
		public override bool Check(Game game, GamePlayer player, params object[] args)
		{
			if (!base.Check (game, player, args)) 
			{
				GameTurn turn =game.history.GetGameTurn(game.currentTurn);
				if (turn != null) 
				{
					// The scan runs from the newest action back, so only the most recent single
					// shot counts. No turn record, or no single shot in it, fails.
					for (int i = turn.actions.Count - 1; i >= 0; i--)
					{
						if (turn.actions [i].GetType () == typeof(ActionSingleShot)) 
						{
							ActionSingleShot act = (ActionSingleShot)turn.actions [i];
							Cell targetCell = game.GetOpponentForPlayer (game.GetPlayerById (player.playerId).playerId).grid [act.m_TargetCoord];
							return (targetCell.state == Cell.State.HIT || targetCell.state == Cell.State.HIT_DECOY);
						}
					}
				}
				return false;
			}
			return true;
		}
		public override EStateTransitionErrorCode GetErrorCode()
		{
			return EStateTransitionErrorCode.HasNotReachedShotLimitOrPreviousWasHitTransitionRule;
		}
	}
}
