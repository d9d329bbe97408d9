// Tests of the progress jobs (missions and ranks, profile) through the game's own
// MissionSystem, RankSystem and User on the engine and service stand-ins (setup: TestApp in OnlineTests.cs).
using System;
using System.Linq;
using Battleship;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Data.Descriptor;
using Battleship.GameSparks;
using Battleship.Missions;
using Battleship.Ranks;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ProgressTests : EngineTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so TestApp.Boot runs again before each one and
    /// every test starts from that state.
    /// </summary>
    public ProgressTests() => TestApp.Boot();

    [Fact]
    public void AFinishedGameCompletesTheFirstGameMissionAndPaysItsStars()
    {
        User user = AppController.Instance.User;
        Assert.Equal(EMission.PlayFirstGameMission, MissionSystem.Instance.GetMissions()[0].key);
        // Precondition: the user starts with no stars at rank 0. This lets the later sum of
        // rewards be compared directly with the user's star count.
        Assert.Equal((0, 0), (user.stars, user.rank));

        var game = new Game(new[] { EPlayerType.Human, EPlayerType.AI }, TestApp.Modifiers(EVariation.Solo), TestApp.Arena, "ENG", "VIK");
        GamePlayer human = game.GetHumanPlayer();
        TestApp.Deploy(game, human);
        game.m_Ended = true;                // as ActionEndGame leaves it
        game.winnerId = human.playerId;
        human.missionStats.EndGame(game);   // then RewardsMenu's path
        // FinishedGame returns the missions the game completed and pays their stars into the user.
        // Because stars began at 0, the total paid must equal user.stars.
        var finished = MissionSystem.Instance.FinishedGame(game, human);

        Assert.Contains(finished, m => m.key == EMission.PlayFirstGameMission);
        Assert.Equal(finished.Sum(m => m.starsReward), user.stars);
        // By the rank table checked below, two stars already give rank 1, so a paid first-game
        // mission must lift the rank.
        Assert.True(user.stars >= 2 && user.rank >= 1);
        var missions = MissionSystem.Instance.GetMissions();
        // After the first-game mission is done, the list holds three other non-null missions.
        Assert.Equal(3, missions.Count(m => m != null && m.key != EMission.PlayFirstGameMission));
        // The new star count must also be in the JSON saved under "user_save", read back here with
        // Newtonsoft.
        var saved = Newtonsoft.Json.JsonConvert.DeserializeObject<User>(PlayerPrefs.GetString("user_save"));
        Assert.Equal(user.stars, saved.stars);
    }

    [Fact]
    public void ATorpedoStreakStillCountsForItsMissionAfterALaterTurnsShot()
    {
        var game = new Game(new[] { EPlayerType.Human, EPlayerType.AI }, TestApp.Modifiers(EVariation.Solo), TestApp.Arena, "ENG", "VIK");
        GamePlayer human = game.GetHumanPlayer(), ai = game.players[1];
        TestApp.Deploy(game, human);
        game.currentPlayerTurn = human.playerId;
        Mission streak = Mission.CreateMission(EMission.HitMoreInTurnMission, 0);
        // Takes exactly the mission's minStreak cells of the AI's fifth ship and hits each one in
        // the Torpedo state. This builds one streak inside a single turn.
        foreach (Coord c in SoloGame.Cells(ai.fleet[4]).Take(streak.MissionProps.minStreak))
            ActionUtils.AttackCell(game, new ActionSingleShot(human.playerId, c), human.playerId, c, true, GamePlayer.EState.Torpedo);
        // Two EndTurn calls move the turn on twice. The miss that follows therefore lands in a
        // later turn than the streak.
        game.EndTurn(); game.EndTurn();
        // The first cell without a ship, so this shot is a miss.
        Coord water = ai.grid.cellList.First(c => c.ship == null).id;
        ActionUtils.AttackCell(game, new ActionSingleShot(human.playerId, water), human.playerId, water, true, GamePlayer.EState.SingleShot);
        human.missionStats.EndGame(game);   // RewardsMenu then reads each mission's progress

        // The progress still equals the target: the later turn's miss must not reset the streak
        // already counted.
        Assert.Equal(streak.targetValue, human.missionStats[streak]);
    }

    [Fact]
    public void RankFollowsTheShippedTableUpToItsTotalThenOnePerTenStars()
    {
        int ranks = RankSystem.maxRank;
        int total = RankSystem.GetTotalStarsToRank(ranks);
        // Worked values: 0 and 1 stars give rank 0, 2 and 4 give rank 1, 5 gives rank 2.
        Assert.Equal(new[] { 0, 0, 1, 1, 2 }, new[] { 0, 1, 2, 4, 5 }.Select(s => RankSystem.GetRankFromStars(s)));
        Assert.Equal(ranks - 1, RankSystem.GetRankFromStars(total - 1));
        Assert.Equal(ranks, RankSystem.GetRankFromStars(total));
        Assert.Equal(ranks, RankSystem.GetRankFromStars(total + 9));
        // Past the table's total, each full ten stars adds a rank: total+9 is still maxRank and
        // total+10 is maxRank+1.
        Assert.Equal(ranks + 1, RankSystem.GetRankFromStars(total + 10));
        Assert.True(RankSystem.IsRankUp(total - 1, total, out int newRank));
        Assert.Equal(ranks, newRank);
        Assert.Equal(5, RankSystem.GetRankFromStars(0, 5));
        // A reward of exactly rank 1's starsNeeded, starting from zero stars, yields a single
        // rank-up to rank 1.
        Assert.Equal(new[] { 1 }, RankSystem.GetRankUpsFromReward(RankSystem.GetRankInfo(1).starsNeeded, 0, out _).Select(r => r.rank));
    }

    [Fact]
    public void StatsSavedByAnOlderVersionWithFewerStatsAreReadAndRecorded()
    {
        // An older version's save holds only the stats it knew (here GamesPlayed and GamesWon).
        var stats = new UserStats();
        // The array holds one slot per known stat in order, so index 0 is GamesPlayed=3 and index
        // 1 is GamesWon=2.
        stats.m_Stats["ENG"] = new[] { 3, 2 };
        Assert.Equal(-1, stats.GetLowest(UserStats.EUserStat.FastestGame));
        Assert.Equal(-1, stats.GetHighest(UserStats.EUserStat.BestScore));
        // Stats past the end of the stored array read as -1 instead of failing.
        Assert.Equal(-1, stats.GetTotal(UserStats.EUserStat.TotalHits));
        // Writing a stat the old array lacks must record it, so it reads back as 120.
        stats.SetIfLower("ENG", UserStats.EUserStat.FastestGame, 120);
        Assert.Equal(120, stats.GetLowest(UserStats.EUserStat.FastestGame));
        Assert.Equal(2, stats.GetTotal(UserStats.EUserStat.GamesWon));
    }

    [Fact]
    public void ACrateForACommanderWhoseFleetHasNoBlueprintsEndsWithNoPieces()
    {
        var crate = ScriptableObject.CreateInstance<Battleship.Crates.CrateMetadata>();
        Host.MainScene.Set(crate, "m_BlueprintPieces", 3);
        Host.MainScene.Set(crate, "m_Probabilities", new[] { 0.6f, 0.3f, 0.1f });
        // The crate asks for 3 pieces, but for ENG the generator returns an empty collection.
        Assert.Empty(Battleship.Blueprints.BlueprintSystem.GenerateBlueprintPieces(crate, "ENG"));
    }

    [Fact]
    public void ProfileIsSavedAndLoadedBackFromTheDeviceAndFromTheService()
    {
        User user = AppController.Instance.User;
        user.IncrementStars(7);
        user.GetStats(EGameMode.Commanders).SetStat("VIK", UserStats.EUserStat.GamesWon, 4);
        user.SetEquipedCommander("VIK");
        Host.MainScene.Set(user, "m_BlueprintPoints", 15);
        user.blueprints.Add(new Blueprint { id = "ENG1_1" });
        var settings = new Settings("French", false, true, 0.5f, 0.25f, false);
        user.SetGameSettings(settings);     // saves to PlayerPrefs and the service

        AppController.Instance.User = new User();
        AppController.LoadUser();
        // The blank user is replaced only from the device save, so this checks the PlayerPrefs
        // path.
        AssertProfile(AppController.Instance.User, settings);

        PlayerPrefs.DeleteKey("user_save");
        AppController.Instance.User = new User();
        // With the device key deleted, only the service copy remains. Its load completes later, so
        // the test waits until stars are non-zero.
        GSMisc.LoadUserGS();
        TestApp.Until(() => AppController.Instance.User.stars != 0);
        AssertProfile(AppController.Instance.User, settings);
    }

    static void AssertProfile(User user, Settings settings)
    {
        // Seven stars give rank 2 by the table checked above (5 stars is already rank 2).
        Assert.Equal((7, 2), (user.stars, user.rank));
        Assert.Equal(4, user.GetStats(EGameMode.Commanders).GetStat("VIK", UserStats.EUserStat.GamesWon));
        Assert.Equal("VIK", user.equipedCommanderId);
        Assert.Equal((15, "ENG1_1"), (user.blueprintPoints, user.blueprints.Single().id));
        Assert.Equal(settings, user.gameSettings);
    }
}
