/*
 * Rules that decide whether a player may move into a state. Each Check takes the game, the player
 * and optional args and returns a bool, and GetErrorCode names the failure. Some rules read their
 * settings from args. Others take an ability id or an energy amount in their constructor. The area
 * rules build a pattern from the player's ability and ask the matching state class whether that
 * pattern fits anywhere on the opponent's grid cells.
 */
namespace Battleship.GameLogic.Rules
{
    using Data;
    using Player.States;

    class HasNotReachedActionLimitStateTransitionRule : IStateTransitionRule
    {
        public virtual bool Check(Game game, GamePlayer player, params object[] args)
        {
            // Args: an action type string, then an int maximum. Recorded actions are matched by
            // their type string, not by runtime type. A missing turn counts as zero, so any
            // maximum above 0 passes.
            string action = (string)args[0];
            int max = (int)args[1];
            int cnt = 0;
            GameTurn turn = game.history.GetGameTurn(game.currentTurn);

            if (turn != null)
            {
                for (int i = 0; i < turn.actions.Count; ++i)
                {
                    if (turn.actions[i].type == action)
                    {
                        cnt++;
                    }
                }
            }
            return cnt < max;
        }

        public virtual EStateTransitionErrorCode GetErrorCode()
        {
            return EStateTransitionErrorCode.HasNotReachedActionLimitStateTransitionRule;
        }
    }

    // Off1
   class HasValidBombardmentAreaRule : IStateTransitionRule
    {
        private string m_AbilityId;

        public HasValidBombardmentAreaRule(string abilityId)
        {
            m_AbilityId = abilityId;
        }

        public bool Check(Game game, GamePlayer player, params object[] args)
        {
            // Passes when the bombardment state finds at least one valid location for the pattern
            // across all of the opponent's cells.
            Coord[] pattern = Utils.CreatePatternFromAbility(player.FindAbility(m_AbilityId));
            Grid g = game.GetOpponentForPlayer(player.playerId).grid;

            return ABombardmentState.HasValidBombardmentLocation(game, player, pattern, g.cellList).Count > 0;
        }

        public EStateTransitionErrorCode GetErrorCode()
        {
            return EStateTransitionErrorCode.HasValidBombardmentAreaRule;
        }
    }

    // Off3
    class HasValidArchersAreaRule : IStateTransitionRule
    {
        private string m_AbilityId;

        public HasValidArchersAreaRule(string abilityId)
        {
            m_AbilityId = abilityId;
        }

        public bool Check(Game game, GamePlayer player, params object[] args)
        {
            Coord[] pattern = Utils.CreatePatternFromAbility(player.FindAbility(m_AbilityId));
            Grid g = game.GetOpponentForPlayer(player.playerId).grid;

            // The archers check returns a bool directly rather than a collection of locations.
            return AArchersState.HasValidArchersLocation(game, player, pattern, g.cellList);
        }

        public EStateTransitionErrorCode GetErrorCode()
        {
            return EStateTransitionErrorCode.HasValidArchersAreaRule;
        }
    }

    // Def3
    class HasValidBombAreaRule : IStateTransitionRule
    {
        private string m_AbilityId;

        public HasValidBombAreaRule(string abilityId)
        {
            m_AbilityId = abilityId;
        }

        public bool Check(Game game, GamePlayer player, params object[] args)
        {
            Coord[] pattern = Utils.CreatePatternFromAbility(player.FindAbility(m_AbilityId));
            Grid g = game.GetOpponentForPlayer(player.playerId).grid;

            // Passes when at least one valid bomb location exists on the opponent's cells.
            return ABombState.HasValidBombLocation(game, player, pattern, g.cellList).Count > 0;
        }

        public EStateTransitionErrorCode GetErrorCode()
        {
            return EStateTransitionErrorCode.HasValidBombAreaRule;
        }
    }

    // Off2 Def2
    class HasUnattackedAndEmptyCellTransitionRule : IStateTransitionRule
    {
        public HasUnattackedAndEmptyCellTransitionRule()
        {
           
        }

        public bool Check(Game game, GamePlayer player, params object[] args)
        {
			// Looks at the player's own grid and needs one cell that is both unattacked and
			// shipless; an empty cell list fails.
			Grid g = player.grid;

			for (int i = 0; i < g.cellList.Length; ++i)
			{
                Cell c = g.cellList[i];

                if(c.state == Cell.State.UNATTACKED && c.ship == null)
                {
                    return true;
                }
			}

			return false;
        }

        public EStateTransitionErrorCode GetErrorCode()
        {
            return EStateTransitionErrorCode.HasUnattackedAndEmptyCellTransitionRule;
        }
    }

    class HasEnergyTransitionRule : IStateTransitionRule
    {
        private int m_Required;

        public HasEnergyTransitionRule(int required)
        {
            m_Required = required;
        }

        public bool Check(Game game, GamePlayer player, params object[] args)
        {
            // Having exactly the required energy passes.
            return player.Energy >= m_Required;
        }

        public EStateTransitionErrorCode GetErrorCode()
        {
            return EStateTransitionErrorCode.HasEnergyTransitionRule;
        }
    }

    class HasEnergyForAbilityTransitionRule : IStateTransitionRule
    {
        private string m_AbilityId;

        public HasEnergyForAbilityTransitionRule(string abilityId)
        {
            m_AbilityId = abilityId;
        }

        public bool Check(Game game, GamePlayer player, params object[] args)
        {
            Ability a = player.FindAbility(m_AbilityId);
            // A missing ability fails. Otherwise the cost comes from the player, so it can vary
            // with the player's settings.
            return a != null && player.GetCostForAbility(a) <= player.Energy;
        }

        public EStateTransitionErrorCode GetErrorCode()
        {
            return EStateTransitionErrorCode.HasEnergyForAbilityTransitionRule;
        }
    }

    class HasNotReachedAbilityLimitTransitionRule : HasNotReachedActionLimitStateTransitionRule
    {
        /// <summary>
        /// The "SR" default is always replaced, because the only constructor assigns the given
        /// ability.
        /// </summary>
        private string m_Ability = "SR";

        public HasNotReachedAbilityLimitTransitionRule(string ability)
        {
            m_Ability = ability;
        }

        public override bool Check(Game game, GamePlayer player, params object[] args)
        {
            // With fixed costs the limit is 1. With dynamic costs it is 1 only if the fleet has
            // the ability, and 0 otherwise, which always fails.
            int limit = 0;
            if (!game.GameModifiers.DynamicAbilityCosts)
                limit = 1;
            else
                limit = player.GetFleetDescriptor().HasAbility(m_Ability) ? 1 : 0;

            // Uses the ability id as the action type string. For example, with a limit of 1 and
            // one action of that type already recorded this turn, 1 < 1 is false and the
            // transition is refused.
            return base.Check(game, player, m_Ability, limit);
        }

        public override EStateTransitionErrorCode GetErrorCode()
        {
            return EStateTransitionErrorCode.HasNotReachedAbilityLimitTransitionRule;
        }
    }
}
