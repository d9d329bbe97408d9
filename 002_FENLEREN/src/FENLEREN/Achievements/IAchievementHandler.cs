using System;
using System.Collections.Generic;
using UnityEngine;

namespace FENLEREN.Achievements
{
	public  interface IAchievementHandler
	{
		/**
		 * Will fetch achievements and do any other initialization required before you can start using the system.
		 * The downloadIcons parameter specifies whether or not to download additional icons not included in the app bundle.
		 * */
		void Init(List<AchievementMetadata> achievements, List<AchievementStatMetadata> achievementStats, Action loadedCallback, bool downloadIcons = true);

		/// <summary>
		/// AchievementSystem ignores the returned bool and runs the milestone and achievement
		/// checks after this call.
		/// </summary>
		bool SetAchievementStatProgress(AchievementStatMetadata achievement, int progress);

		void SetAchievementAchieved(AchievementMetadata achievement);

		/// <summary>
		/// Called once for each milestone entry that equals the progress.
		/// </summary>
		void NotifyAchievementProgress(AchievementMetadata achievement, int progress);
	}
}
