/*
 * Defines rules that decide whether a player's turn state may move on, checked against the game,
 * the player and extra arguments. It also defines the codes that name which rule blocked a
 * transition. None is the first value and so the enum's default, and Disabled comes last. Members
 * are numbered in declaration order, so inserting one renumbers those after it.
 */
using Battleship.Data;

namespace Battleship.GameLogic.Rules
{
	/// <summary>
	/// Enumeration of error codes returned by <see cref="IStateTransitionRule"/>.
	/// </summary>
	public enum EStateTransitionErrorCode
	{
        None,
        HasNotReachedActionLimitStateTransitionRule,
        HasEnergyTransitionRule,
		HasNotReachedAbilityLimitTransitionRule,
		HasNotReachedShotLimitTransitionRule,
		HasMissedCellTransitionRule,
        HasNotReachedShotLimitOrPreviousWasHitTransitionRule,
        HasNotReachedMoveShipLimitStateTransitionRule,
		HasNoSingleShotsLeftRule,
        HasHitCellTransitionRule,
        HasUnattackedAndEmptyCellTransitionRule,
        OpponentHasNotUsedJammerRule,
        GameHasNotEndedRule,
        HasIntactShipRule,
        HasEnergyForAbilityTransitionRule,
        AISurgicalStrikeRules,
        AIRadarRules,
        FeedbackFinishedRule,
        HasValidBombardmentAreaRule,
        HasValidBombAreaRule,
        HasValidArchersAreaRule,
        Disabled
	}

    public interface IStateTransitionRule
    {
        bool Check(Game game, GamePlayer player, params object[] args);
		EStateTransitionErrorCode GetErrorCode();
    }
}
