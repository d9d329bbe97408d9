/*
 * Mission kinds by id, with None at zero as the default. Count is 26, the number of ids from 0
 * through 25. PlayFirstGameMission sits after it at 27, so a loop bounded by Count never reaches
 * it.
 */
namespace Battleship.Missions
{
    public enum EMission
    {
        None = 0,
        PlayGamesMission = 1,
        PlayGamesCOMMission = 2,
        WinGamesMission = 3,
        WinGamesCOMMission = 4,
        WinGamesLessTurnsMission = 5,
        WinGamesGreaterAccuracyMission = 6,
        HitShipsMission = 7,
        DestroyShipsMission = 8,
        FireCellsMission = 9,
        HitMoreInTurnMission = 10,
        CollectTotalScoreMission = 11,
        CollectScoreMatchMission = 12,
        MissMission = 13,
        PlayGamesCommanderMission = 14,
        FirstShotCountMission = 15,
        FirstBloodMission = 16,
        PlayGamesMatchMakingMission = 17,
        WinGamesMatchMakingMission = 18,
        PlayGamesInArenaMission = 19,
        WinGamesInRowMission = 20,
        WinGameIntactShipMission = 21,
        DestroyEntireShipMission = 22,
        WinGameLessMissesMission = 23,
        PlayTimeMission = 24,
        HitAfterDestroyMission = 25,
        Count = 26,
        PlayFirstGameMission = 27,
    }
}
