/*
 * Names the rule that rejected a game action, as returned by IActionRule.GetCode. None comes
 * first, so it is the enum's default value and means no rule failed. Members without explicit
 * values are numbered in declaration order, so inserting one shifts the numbers of all that
 * follow.
 */
namespace Battleship.Data.Action
{
	public enum EActionErrorCode
	{
        None,
		MustBePlayersTurnRule,
		OpponentsCellMustBeUnattackedRule,
		OwnCellMustBeUnattackedRule,
		LimitedTimesPerTurnRule,
        LimitedShotsPerTurnOrPreviousWasHitRule,
		CellMustBeOpponentsRule,
		ShipMustBeOwnedRule,
		ShipMustBeDetachableRule,
		ShipMustBeAttachableAtLocationRule,
		ActionMustBeUsedRule,
		CellMustBeMissedRule,
		PlayerMustHaveEnergyRule,
        PlayerFleetMustHaveAbilityRule,
		AbilityUsageLimitNotReachedRule,
		AllShipsMustBeDestroyedRule,
        AllShipCompartmentsAreHit,
		CellMustHaveClearRadiusRule,
		CellMustHaveClearSquareRule,
        MustHaveOneUnattackedCellInSquare,
		OwnCellMustBeEmptyRule,
		CellMustBeUnattackedOrMineRule,
		CoordLimitMatchedRule,
		CellMustBeHitRule,
        CellMustBeUnattackedRule,
        CellMustHaveIntactShipCompartmentRule,
        NumCellsMustBeAttackableRule,
        CellMustBeMissedOrExplodedMineRule,
		GameHasNotEndedRule
    }
}
