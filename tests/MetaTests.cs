// Tests of the meta jobs through the game's own code: analytics and achievements, audio, settings,
// first-time lessons, debug functions with the bug-report dump, and the connection check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using Battleship;
using Battleship.Audio;
using Battleship.Data;
using Battleship.FTUE;
using FENLEREN.Achievements;
using FENLEREN.Core;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using Host;
using UnityEngine;
using Xunit;
using Achievements = Battleship.BattleshipAchievements;

/// <summary>
/// Runs in the "Engine" collection, so xUnit never runs these tests in parallel with the other
/// engine tests; they all share EngineLoop and singletons such as AppController, AchievementSystem
/// and FTUEController.
/// </summary>
[Collection("Engine")]
public class MetaTests : EngineTest
{
	/// <summary>The main scene (as the host loads it), woken and run for a moment.</summary>
	AudioSystem Launch()
	{
		MainScene scene = LoadScene();
		scene.AudioSystem.MusicAudioSource.loop = true;
		scene.Wake();
		// Half a second of game time gives the launch frames to do its start-up work before a test
		// looks at the audio system.
		EngineLoop.Run(0.5f);
		return scene.AudioSystem;
	}

	[Fact]
	public void AnalyticsReachTheHandlersWithConsentAndAchievementsKeepTheirProgress()
	{
		// Consent is set before the launch so the launch itself can be recorded. The count taken
		// first makes the assertion look only at this launch's events, since the analytics
		// instance is fetched or created and may already hold earlier ones.
		PlayerPrefsWrapper.SetInt("user_consent", 1);
		var amazon = MobileAnalyticsManager.GetOrCreateInstance("YOUR_APP_ID", null, null);
		int before = amazon.RecordedEvents.Count;
		Launch();
		Assert.Contains(amazon.RecordedEvents.Skip(before), e => e.EventType == "AppLaunched");

		Achievements.Instance.IncrementProgress(Achievements.EAchievementStats.STAT_GAMES_WON, 1);
		Achievements.Instance.IncrementProgress(Achievements.EAchievementStats.STAT_SHIPS_DESTROYED, 2);
		Achievements.Instance.SetAchieved(Achievements.EAchievements.ACH_RANK_UP);
		// One won game is enough for the first games-won achievement.
		Assert.True(AchievementSystem.Instance.GetAchievementById("ACH_GAMES_WON_1").achieved);

		// The next launch reads them back and goes on counting.
		EngineLoop.Reset();
		// After the reset, the 2 ships saved earlier plus this 1 give 3, which is far below the
		// 100 the next achievement needs. ACH_RANK_UP was set directly and must read back as
		// achieved, while ACH_STREAK_4 was never touched.
		Achievements.Instance.IncrementProgress(Achievements.EAchievementStats.STAT_SHIPS_DESTROYED, 1);
		Assert.Equal(3, AchievementSystem.Instance.GetAchievementStatById("STAT_SHIPS_DESTROYED").progress);
		Assert.False(AchievementSystem.Instance.GetAchievementById("ACH_SHIPS_DESTROYED_100").achieved);
		Assert.True(AchievementSystem.Instance.GetAchievementById("ACH_RANK_UP").achieved);
		Assert.False(AchievementSystem.Instance.GetAchievementById("ACH_STREAK_4").achieved);
	}

	[Fact]
	public void MusicStartsOnTheFrontendTrackAndFadesOverToTheGameTrack()
	{
		AudioSystem audio = Launch();
		AudioClip frontendTrack = audio.GetAudioFile(EAudioFile.MusicFrontend, true).Clip, inGameTrack = audio.GetAudioFile(EAudioFile.MusicInGame, true).Clip;
		Assert.Same(frontendTrack, audio.MusicAudioSource.clip);
		Assert.True(audio.MusicAudioSource.isPlaying);

		audio.FadeToMusicClip(EAudioFile.MusicInGame, 0.5f, 0f, 0.5f, 0.8f);
		// A quarter second in, the frontend clip is still playing at a volume strictly between 0.1
		// and 0.9, which means it is partway through the fade. After 1.5 more seconds, the in-game
		// clip plays at the 0.8 given as the call's last argument.
		EngineLoop.Run(0.25f);
		Assert.Same(frontendTrack, audio.MusicAudioSource.clip);
		Assert.InRange(audio.GetMusicVolume(), 0.1f, 0.9f);
		EngineLoop.Run(1.5f);
		// If both tracks shared one clip, the Same check below would pass even when no switch
		// happened.
		Assert.NotSame(frontendTrack, inGameTrack);
		Assert.Same(inGameTrack, audio.MusicAudioSource.clip);
		Assert.Equal(0.8f, audio.GetMusicVolume());
	}

	[Fact]
	public void SettingsMuteTheAudioAndComeBackWithTheirVolumesAtTheNextLaunch()
	{
		AudioSystem audio = Launch();
		User user = AppController.Instance.User;
		// The menu's sliders set the audio system's volumes; its toggles save the settings with them.
		audio.SetMusicVolume(0.3f);
		audio.SetSFXVolume(0.6f);
		// The second Settings argument, false, is read back below as gameSettings.music, and the
		// music source is expected to be muted as soon as the settings are saved.
		user.SetGameSettings(new Settings(user.gameSettings.language, false, true, audio.GetMusicVolume(), audio.GetSFXVolume(), true));
		Assert.True(audio.MusicAudioSource.mute);

		// Reset followed by a new Launch acts as a fresh start, so the mute state and the 0.3 and
		// 0.6 volumes can only come from what was saved.
		EngineLoop.Reset();
		audio = Launch();
		Assert.False(AppController.Instance.User.gameSettings.music);
		Assert.True(audio.MusicAudioSource.mute);
		Assert.Equal(0.3f, audio.GetMusicVolume());
		Assert.Equal(0.6f, audio.GetSFXVolume());
	}

	[Fact]
	public void ALessonWaitsUntilDismissedAndStaysShownAfterARestart()
	{
		var lesson = new FeedbackFTUELesson(EFTUEIds.VictoryCondition);
		lesson.OnStart();
		Assert.False(lesson.IsFinished());
		// What the lesson's screen does when dismissed.
		FTUEController.Instance.Dismissed(EFTUEIds.VictoryCondition);
		// The lesson finishes only through the controller's dismissal, not through any frames
		// passing.
		Assert.True(lesson.IsFinished());

		EngineLoop.Reset();
		// After the restart, only the dismissed lesson counts as shown. SingleShot, which was
		// never dismissed, is the control.
		Assert.True(FTUEController.Instance.IsShown(EFTUEIds.VictoryCondition));
		Assert.False(FTUEController.Instance.IsShown(EFTUEIds.SingleShot));
	}

	[Fact]
	public void TheEnergyCheatGivesEnergyAndTheBugReportDumpsTheGame()
	{
		Launch();
		var mods = new GameModifiers { ChainedShotsEnabled = true, GridSize = 10, GameMode = EGameMode.Commanders, Variation = EVariation.Solo, AIDiff = 0 };
		var game = new Game(new[] { EPlayerType.Human, EPlayerType.AI }, mods, "StraitofGibraltar", "ENG", "IGN");
		GameController.Instance.SetGame(game);

		// The cheat takes its amount as a string, and one frame is stepped before the energy is
		// checked.
		DebugSystem.ExecuteDebugFunction("GiveEnergyCheat", "3");
		EngineLoop.Step(0.02f);
		Assert.Equal(3, game.GetHumanPlayer().Energy);

		DebugSystem.SendBugReport();
		// The dump sits under m_Dir in a folder named for the session id. It must carry the arena
		// and commander ids passed to the Game above.
		string dump = File.ReadAllText(Path.Combine(m_Dir, "DebugFiles", DebugSystem.SessionId, "GameData", "game.json"));
		Assert.Contains("\"commanderId\": \"IGN\"", dump);
		Assert.Contains("\"ArenaDescId\": \"StraitofGibraltar\"", dump);
	}

	[Fact]
	public void ALostNetworkIsSeenAtTheNextCheckAndAnnouncedOnce()
	{
		MainScene scene = LoadScene();
		var connection = scene.ConnectionManager;
		// A short interval lets the 1.8 seconds run below cover several checks.
		connection.checkInterval = 0.5f;
		var events = new List<string>();
		UnityEngine.Events.UnityAction<object> onCheck = s => events.Add("check"), onDown = s => events.Add("down");
		EventManager.Instance.RegisterListener(ConnectionManager.CONNECTION_UPDATE, onCheck);
		EventManager.Instance.RegisterListener(ConnectionManager.CONNECTION_UPDATE_DOWN, onDown);
		Application.internetReachability = NetworkReachability.NotReachable;
		try
		{
			scene.Wake();
			EngineLoop.Run(0.3f);
			// Reachability is already off, yet after 0.3 s the connection still counts as up,
			// because no check has run yet.
			Assert.True(connection.connected);
			EngineLoop.Run(1.5f);
			Assert.False(connection.connected);
			// There are at least two checks but only one "down", so the loss is announced once and
			// not at every check.
			Assert.Equal(1, events.Count(e => e == "down"));
			Assert.True(events.Count(e => e == "check") >= 2);
		}
		finally
		{
			// Restoring reachability and removing both listeners keeps this test from leaking into
			// later tests in the collection, even when an assertion fails.
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			EventManager.Instance.UnregisterListener(ConnectionManager.CONNECTION_UPDATE, onCheck);
			EventManager.Instance.UnregisterListener(ConnectionManager.CONNECTION_UPDATE_DOWN, onDown);
		}
	}
}
