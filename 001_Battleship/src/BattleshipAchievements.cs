using FENLEREN;
using FENLEREN.Achievements;

namespace Battleship
{
	/// <summary>
	/// The game's achievements and achievement stats, passed to FENLEREN's AchievementSystem under
	/// ids equal to the enum names.
	/// </summary>
	public class BattleshipAchievements : Singleton<BattleshipAchievements>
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
	}
}
