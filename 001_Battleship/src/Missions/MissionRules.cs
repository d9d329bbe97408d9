/*
 * Defines the checks an objective runs on one game's stats. MissionRule wraps an IMissionRule and
 * forwards the stats and the mission's shared properties to it. Each rule class compares one stats
 * field with a flag or with a value from those properties. An objective counts a game only when
 * all of its rules return true.
 */
namespace Battleship.Missions
{
    public struct MissionRule
    {
        public IMissionRule rule;
        public object[] properties;

        public MissionRule(IMissionRule rule, params object[] args)
        {
            this.rule = rule;
            this.properties = args;
        }

        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            return rule.Check(stats, args);
        }
    }

    public class GameFinishedRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            return stats.finishedGame;
        }
    }

    public class MadeStreakRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            // The comparison includes the limit: a best turn of 3 hits passes a minStreak of 3.
            return stats.highestHitsInTurn >= args.minStreak;
        }
    }

    public class GainedScoreRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            // At minScore 0, the value a fresh props object holds, any non-negative score passes.
            return stats.score >= args.minScore;
        }
    }

    public class PlayOppponentRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            return stats.opponentType == args.opponentType;
        }
    }

    public class PlayWithCommanderRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            // A player commander matches either the plain name or the name with "_CLA" appended.
            string chaCommander = args.commander + "_CLA";
            return (stats.playerCommander == args.commander || stats.playerCommander == chaCommander);
        }
    }

    public class PlayInArenaRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            // As with commanders, the arena may match the plain name or the name with "_CLA"
            // appended.
            return (stats.arena == args.arena || stats.arena == args.arena + "_CLA");
        }
    }

    public class WinGamesRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            return stats.playerWin;
        }
    }

    public class TurnsTakenLessThanRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            // Strict: with maxTurns 10, a game of 9 turns passes and one of 10 fails.
            return stats.turnsTaken < args.maxTurns;
        }
    }

    public class AccuracyGreaterThanRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            // Inclusive: an accuracy equal to minAccuracy passes.
            return stats.playerAccuracy >= args.minAccuracy;
        }
    }

    public class WinGameIntactShipRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            // Intact ships are the fleet size minus the number of own ships hit; a fleet of 5 with
            // 2 hit leaves 3, which passes minIntactShips 3.
            return stats.fleetSize - stats.ownShipsHit.Count >= args.minIntactShips;
        }
    }

    public class DestroyedShipsInOneTurnRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            int destroyedShipsInOneTurn = 0;
            // Counts entries whose destroyed turn equals their first-hit turn, meaning ships sunk
            // in the same turn they were first hit.
            foreach (var shipHitDestroy in stats.shipsHitAndDestroyTurns)
            {
                if (shipHitDestroy.Value.shipDestroyed == shipHitDestroy.Value.shipFirstHit)
                {
                    destroyedShipsInOneTurn++;
                }
            }
            return destroyedShipsInOneTurn >= args.destroyedShipsInOneTurn;
        }
    }

    public class LessThanMissesRules : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            // Strict: with maxMisses 5, only games with 4 or fewer misses pass.
            return stats.shotsMiss < args.maxMisses;
        }
    }

    public class HitShipAfterDestroyRule : IMissionRule
    {
        public bool Check(MissionStats stats, MissionPropertiesWrapper args)
        {
            return stats.shipHitAfterDestroy;
        }
    }
}
