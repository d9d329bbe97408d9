/*
 * Serializable set of per-mission parameters, shared by a Mission and its objective, which the
 * rule classes read when judging a game's stats.
 */
using System;

namespace Battleship.Missions
{
    [Serializable]
    public class MissionPropertiesWrapper
    {
        public string commander;
        public string arena;
        public string opponentType;
        public int maxTurns;
        public int minAccuracy;
        public int minStreak;
        public int minScore;
        public int maxMisses;
        public int minIntactShips;
        public int destroyedShipsInOneTurn;
    }
}
