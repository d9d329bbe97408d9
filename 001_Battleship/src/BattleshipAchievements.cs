using System;
using System.Collections.Generic;
using FENLEREN;
using FENLEREN.Achievements;
using FENLEREN.Debugging;
using FENLEREN.Utils;

namespace Battleship
{
	/// <summary>
	/// The game's achievements and achievement stats, passed to FENLEREN's AchievementSystem under
	/// ids equal to the enum names. It is also the system's handler: progress and unlocks are kept
	/// on the device, in PlayerPrefs.
	/// </summary>
	public class BattleshipAchievements : Singleton<BattleshipAchievements>, IAchievementHandler
	{
		public enum EAchievementStats
		{
			STAT_GAMES_WON,
			STAT_GAMES_WON_HARD,
			STAT_SHIPS_DESTROYED,
			STAT_MEDALS_COLLECTED,
		}

		public enum EAchievements
		{
			ACH_ACCURACY_50,
			ACH_SCORE_300,
			ACH_STREAK_4,
			ACH_RANK_UP,
		}

		/// <summary>
		/// The first use starts the AchievementSystem with this handler and the achievements bundle.
		/// </summary>
		private void Awake()
		{
			AchievementSystem.Instance.Init(this, false, "achievements_metadata");
		}

		/// <summary>
		/// A stat the AchievementSystem has not loaded is ignored.
		/// </summary>
		public void IncrementProgress(EAchievementStats stat, int value)
		{
			AchievementSystem system = AchievementSystem.Instance;
			system.IncrementAchievementStatProgress(system.GetAchievementStatById(stat.ToString()), value);
		}

		public void SetAchieved(EAchievements achievement)
		{
			AchievementSystem.Instance.SetAchievementAchieved(achievement.ToString());
		}

		public void Init(List<AchievementMetadata> achievements, List<AchievementStatMetadata> achievementStats, Action loadedCallback, bool downloadIcons = true)
		{
			for (int i = 0; i < achievementStats.Count; i++)
			{
				achievementStats[i].progress = PlayerPrefsWrapper.GetInt("achievement_stat_" + achievementStats[i].stat_id, 0);
			}

			for (int i = 0; i < achievements.Count; i++)
			{
				achievements[i].achieved = PlayerPrefsWrapper.GetInt("achievement_" + achievements[i].achievement_id, 0) == 1;
			}

			loadedCallback();
		}

		public bool SetAchievementStatProgress(AchievementStatMetadata achievement, int progress)
		{
			achievement.progress = progress;
			PlayerPrefsWrapper.SetInt("achievement_stat_" + achievement.stat_id, progress);
			return true;
		}

		public void SetAchievementAchieved(AchievementMetadata achievement)
		{
			if (achievement.achieved)
				return;

			M.Log("Achievements", "Achieved " + achievement.achievement_id);
			achievement.achieved = true;
			PlayerPrefsWrapper.SetInt("achievement_" + achievement.achievement_id, 1);
		}

		public void NotifyAchievementProgress(AchievementMetadata achievement, int progress)
		{
			M.Log("Achievements", achievement.achievement_id + " progress " + progress + "/" + achievement.GetProgressRequired());
		}
	}
}
