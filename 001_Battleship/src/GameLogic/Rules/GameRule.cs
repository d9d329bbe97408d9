/*
 * Validation rules for game actions. GameRule pairs one IActionRule with a fixed argument array.
 * Its Check returns EActionErrorCode.None when the rule passes, and otherwise returns that rule's
 * own error code. Each rule reads its arguments by position and with hard casts, so the order and
 * types given to GameRule must match what that rule reads, for example a Coord followed by an int.
 * Many rules inspect the opponent's grid found through the acting player's id, others inspect the
 * acting player's own grid. Several count the actions already recorded in the current turn's
 * history.
 */
using System;

namespace Battleship.GameLogic.Rules
{
    using Data;
    using Data.Action;

    /// <summary>
    /// Args are stored as given and handed unchanged to rule.Check on every call, so one GameRule
    /// can be reused across checks.
    /// </summary>
    public struct GameRule
    {
        public IActionRule rule;
        public object[] args;

        public GameRule(IActionRule rule, params object[] args)
        {
            this.rule = rule;
            this.args = args;
        }

        public EActionErrorCode Check(GameAction action, Game game)
        {
            if (rule.Check(action, game, args))
            {
                return EActionErrorCode.None; // Success
            }

            // On failure the caller receives the rule's own code, which lets it tell which rule
            // rejected the action.
            return rule.GetCode(); // error
        }
    }

    class MustBePlayersTurnRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            // Compares the action's player id with the id whose turn it currently is.
            return action.playerId == game.currentPlayerTurn;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.MustBePlayersTurnRule;
        }
    }

    class CellMustHaveClearRadiusRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            // Args: a centre Coord, then an int radius.
            Coord c = (Coord)args[0];
            int radius = (int)args[1];
            Grid g = game.GetOpponentForPlayer(action.playerId).grid;
            
			// Scans the (2 * radius + 1) square centred on c, so radius 1 at (5,5) checks x 4..6
			// and y 4..6, which is nine cells. The rule fails on the first coordinate for which
			// the opponent grid's indexer gives null, and only existence is tested, not cell
			// state; radius 0 checks c alone.
			for(int x = -radius; x <= radius; ++x)
			{
				for(int y = -radius; y <= radius; ++y)
				{
					Coord t = c + new Coord(x, y);

					if(g[t] == null)
					{
						return false;
					}
				}
			}

            return true;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.CellMustHaveClearRadiusRule;
        }
    }

	class MustHaveOneUnattackedCellInSquare : IActionRule
	{
		public bool Check(GameAction action, Game game, params object[] args)
		{
			// Args: a corner Coord, then an int size. The square runs from c towards positive x
			// and y, so size 2 at (3,4) covers (3,4), (3,5), (4,4) and (4,5).
			Coord c = (Coord)args[0];
			int size = (int)args[1];
			Grid g = game.GetOpponentForPlayer(action.playerId).grid;

			for (int x = 0; x < size; ++x)
			{
				for (int y = 0; y < size; ++y)
				{
					Coord t = c + new Coord(x, y);

					// Passes as soon as one existing cell is attackable; a size of 0 or a square
					// with no existing attackable cell returns false.
					if (g[t] != null && g[t].IsAttackable(false, true))
					{
						return true;
					}
				}
			}

			return false;
		}

		public EActionErrorCode GetCode()
		{
			return EActionErrorCode.MustHaveOneUnattackedCellInSquare;
		}
	}

	class CellMustHaveClearSquareRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            // Same anchoring as the square rule above, but every coordinate must give a non-null
            // cell; a size of 0 passes because nothing is checked.
            Coord c = (Coord)args[0];
            int size = (int)args[1];
            Grid g = game.GetOpponentForPlayer(action.playerId).grid;

            for (int x = 0; x < size; ++x)
            {
                for (int y = 0; y < size; ++y)
                {
                    Coord t = c + new Coord(x, y);

                    if (g[t] == null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.CellMustHaveClearSquareRule;
        }
    }

	class AllShipCompartmentsAreHit : IActionRule
	{
		public bool Check(GameAction action, Game game, params object[] args)
		{
			// Uses "as", so a non-Ship argument reaches IsShipDestroyed as null instead of
			// throwing here.
			Ship s = args[0] as Ship;
            return Data.Logic.GridLogic.IsShipDestroyed(s);
		}

		public EActionErrorCode GetCode()
		{
			return EActionErrorCode.AllShipCompartmentsAreHit;
		}
	}

    class OwnCellMustBeUnattackedRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Coord c = (Coord)args[0];
            // Checks the acting player's own grid; the coordinate must index an existing cell,
            // since the result is dereferenced without a null check.
            return game.GetPlayerById(action.playerId).grid[c].state == Cell.State.UNATTACKED;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.OwnCellMustBeUnattackedRule;
        }
    }

    class CellMustHaveIntactShipCompartmentRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Coord c = (Coord)args[0];
            // The grid comes from args[1] rather than from the game, so the caller decides whose
            // board is checked.
            Cell cell = ((Grid)args[1])[c];
            // The ship null test short-circuits, so GetShipCompartment is only called on cells
            // that hold a ship.
            return cell.ship != null && cell.GetShipCompartment().state == Data.ShipCompartment.State.INTACT;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.CellMustHaveIntactShipCompartmentRule;
        }
    }

    class OwnCellMustBeEmptyRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Coord c = (Coord)args[0];
            // Passes when the acting player's own cell at the coordinate holds no ship.
            return game.GetPlayerById(action.playerId).grid[c].ship == null;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.OwnCellMustBeEmptyRule;
        }
    }

    class OpponentsCellMustBeUnattackedRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Coord c = (Coord)args[0];
            // Requires exactly the UNATTACKED state, which is stricter than the IsAttackable test
            // used by the attackable rules.
            return game.GetOpponentForPlayer(action.playerId).grid[c].state == Cell.State.UNATTACKED;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.OpponentsCellMustBeUnattackedRule;
        }
    }

    class NumCellsMustBeAttackableRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            int cnt = 0;
            // Args: a Coord array, then the minimum count. Null cells and non-attackable cells are
            // not counted. For example, 5 coords where 2 give null and 3 are attackable pass with
            // min 3 and fail with min 4; min 0 always passes.
            Coord[] list = (Coord[])args[0];
            int min = (int)args[1];

            for (int i = 0; i < list.Length; ++i)
            {
                Cell c = game.GetOpponentForPlayer(action.playerId).grid[list[i]];
                
                if (c != null)
                    if(c.IsAttackable(false, true))
                        cnt++;
            }

            return (cnt >= min);
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.NumCellsMustBeAttackableRule;
        }
    }

    class OpponentsCellMustBeAttackableRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Coord c = (Coord)args[0];
            // The coordinate must exist on the opponent's grid, because the cell is used without a
            // null check.
            return game.GetOpponentForPlayer(action.playerId).grid[c].IsAttackable(false, true);
        }

        public EActionErrorCode GetCode()
        {
            // A failure is reported as CellMustBeUnattackedOrMineRule.
            return EActionErrorCode.CellMustBeUnattackedOrMineRule;
        }
    }

    class CellMustBeMissedRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Coord c = (Coord)args[0];
            Cell.State cellState = game.GetOpponentForPlayer(action.playerId).grid[c].state;

            // NEAR_MISS counts as missed; HIT and EXPLODED_MINE do not.
            return cellState == Cell.State.MISS || cellState == Cell.State.NEAR_MISS;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.CellMustBeMissedRule;
        }
    }

    class CellMustBeMissedOrExplodedMineRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Coord c = (Coord)args[0];
            Cell.State cellState = game.GetOpponentForPlayer(action.playerId).grid[c].state;

            return cellState == Cell.State.MISS || cellState == Cell.State.NEAR_MISS || cellState == Cell.State.EXPLODED_MINE;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.CellMustBeMissedOrExplodedMineRule;
        }
    }

    class CellMustBeHitRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Coord c = (Coord)args[0];
            Cell.State cellState = game.GetOpponentForPlayer(action.playerId).grid[c].state;

            // Only HIT passes; HIT_DECOY does not.
            return cellState == Cell.State.HIT;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.CellMustBeHitRule;
        }
    }

    class CoordLimitMatchedRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Coord[] c = (Coord[])args[0];
            int max = (int)args[1];

            // Requires an exact match, so with max 3 both 2 and 4 coordinates fail.
            return c.Length == max;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.CoordLimitMatchedRule;
        }
    }

    class PlayerMustHaveEnergyRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            int energy = (int)args[0];
            GamePlayer player = game.GetPlayerById(action.playerId);

            // The required energy comes from args[0], and having exactly that amount passes.
            return player.Energy >= energy;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.PlayerMustHaveEnergyRule;
        }
    }

    class AbilityUsageLimitNotReachedRule : LimitedTimesPerTurnRule
    {
        public override bool Check(GameAction action, Game game, params object[] args)
        {
            // Args: the ability id. With dynamic costs the limit is 1. Otherwise it is the number
            // of abilities the player holds with that id, so two matching abilities with one use
            // this turn still pass, and holding none gives a limit of 0, which always fails.
            string ability = (string)args[0];
            int limit = 1;

            if (!game.GameModifiers.DynamicAbilityCosts)
                limit = game.GetPlayerById(action.playerId).FindAbilities(ability).Length;

            // The base rule reads args[0] as its maximum, and it counts actions of the same
            // runtime type rather than by ability id.
            return base.Check(action, game, limit);
        }

        public override EActionErrorCode GetCode()
        {
            return EActionErrorCode.AbilityUsageLimitNotReachedRule;
        }
    }

    class PlayerFleetMustHaveAbilityRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            string ability = (string)args[0];
            GamePlayer player = game.GetPlayerById(action.playerId);

            // With fixed costs the player's own ability list is searched; with dynamic costs the
            // fleet descriptor decides instead.
            if(!game.GameModifiers.DynamicAbilityCosts)
                return player.FindAbility(ability) != null;

            return player.GetFleetDescriptor().HasAbility(ability);
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.PlayerFleetMustHaveAbilityRule;
        }
    }

    class LimitedTimesPerTurnRule : IActionRule
    {
        public virtual bool Check(GameAction action, Game game, params object[] args)
        {
            // Args: the maximum count. Only actions whose runtime type is exactly that of the
            // action being checked are counted, so subclasses are counted separately.
            int max = (int)args[0];
            int cnt = 0;
            GameTurn turn = game.history.GetGameTurn(game.currentTurn);

            if (turn != null)
            {
                for (int i = 0; i < turn.actions.Count; ++i)
                {
                    if (turn.actions[i].GetType() == action.GetType())
                    {
                        cnt++;
                    }
                }
            }

            // A missing turn counts as zero actions. With max 1 the first such action in a turn
            // passes and a second is rejected.
            return cnt < max;
        }

        public virtual EActionErrorCode GetCode()
        {
            return EActionErrorCode.LimitedTimesPerTurnRule;
        }
    }

    class LimitedTimesPerTurnOrPreviousWasHitRule : LimitedTimesPerTurnRule
    {
        public override bool Check(GameAction action, Game game, params object[] args)
        {
            // When the normal per-turn limit is reached, the action is still allowed if the latest
            // ActionSingleShot this turn hit.
            if(!base.Check(action, game, args))
            {
                GameTurn turn = game.history.GetGameTurn(game.currentTurn);

                if (turn != null)
                {
                    // Scans backwards so that only the most recent single shot decides. It passes
                    // if that shot's target cell on the opponent grid is HIT or HIT_DECOY; with no
                    // single shot in the turn it fails.
                    for (int i = turn.actions.Count - 1; i >= 0; --i)
                    {
                        if (turn.actions[i].GetType() == typeof(ActionSingleShot))
                        {
                            ActionSingleShot singleShotAction = (ActionSingleShot)turn.actions[i];
                            var targetCell = game.GetOpponentForPlayer(game.GetPlayerById(action.playerId).playerId).grid[singleShotAction.m_TargetCoord];

                            return targetCell.state == Cell.State.HIT || targetCell.state == Cell.State.HIT_DECOY;
							// .. nothing else can be the last action than a torpedo/surface to air shot
                        	// previous actions were not this type. Last action -> type is a shot AND it was hit
                            // (if HIT_DECOY == true OR HIT then refund)
                        }
                    }
                }

                return false;
            }

            return true;
        }

        public override EActionErrorCode GetCode()
        {
            return EActionErrorCode.LimitedShotsPerTurnOrPreviousWasHitRule;
        }
    }

    class AllShipsMustBeDestroyedRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            // Uses the current player rather than the action's player, and passes when either
            // side's fleet is fully destroyed.
            return game.GetCurrentPlayer().grid.AllShipsDestroyed() || game.GetOpponentForPlayer(game.GetCurrentPlayer().playerId).grid.AllShipsDestroyed();
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.AllShipsMustBeDestroyedRule;
        }
    }

    class ShipMustBeOwnedRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Ship s = (Ship)args[0];
            // The ship's owner must be the player who issued the action.
            return s.player.playerId == action.playerId;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.ShipMustBeOwnedRule;
        }
    }

    class ShipMustBeDetachableRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            Ship s = (Ship)args[0];

            if (s == null)
            {
                return false;
            }

            // CanDetachShip returns an int code, and only ErrorCode.NONE counts as success; a null
            // ship fails before it is called.
            return Data.Logic.GridLogic.CanDetachShip(game.GetPlayerById(action.playerId).grid, s) == (int)Data.Logic.GridLogic.ErrorCode.NONE;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.ShipMustBeDetachableRule;
        }
    }


    class ActionMustBeUsedRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            // Args: an action Type, then a count or null, where null means 1. Args must hold two
            // entries even when the count is null, because args[1] is always read.
            Type gameActionType = (Type)args[0];
            int countNeeded = 1;
            int countFound = 0;
            if (args[1] != null)
            {
                countNeeded = (int)args[1];
            }

            GameTurn turn = game.history.GetGameTurn(game.currentTurn);

            if (turn != null)
            {
                for (int i = 0; i < turn.actions.Count; ++i)
                {
                    if (turn.actions[i].GetType() == gameActionType)
                    {
                        countFound++;
                    }
                }
            }

            // Only exact runtime type matches in the current turn are counted, and the rule passes
            // once the count reaches the needed number.
            return countFound >= countNeeded;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.ActionMustBeUsedRule;
        }
    }

    class GameHasNotEndedRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            return !game.m_Ended;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.GameHasNotEndedRule;
        }
    }

    class ShipMustBeAttachableAtLocationRule : IActionRule
    {
        public bool Check(GameAction action, Game game, params object[] args)
        {
            // Args: the ship, the Coord to try and the rotation to try. The test runs against the
            // acting player's grid.
            Ship ship = (Ship)args[0];

			// Save original parameters
			Coord backupLocation = ship.location;
            Coord.Rotation backupRotation = ship.rotation;

			// Apply new parameters for check
			ship.location = (Coord)args[1];
            ship.rotation = (Coord.Rotation)(args[2]);

            // The ship is temporarily moved, because CanAttachShip reads the position and rotation
            // from the ship itself.
            int ok = Data.Logic.GridLogic.CanAttachShip(game.GetPlayerById(action.playerId).grid, ship);

			// Restore original parameters
			ship.location = backupLocation;
            ship.rotation = backupRotation;

            return ok == (int)Data.Logic.GridLogic.ErrorCode.NONE;
        }

        public EActionErrorCode GetCode()
        {
            return EActionErrorCode.ShipMustBeAttachableAtLocationRule;
        }
    }
}
