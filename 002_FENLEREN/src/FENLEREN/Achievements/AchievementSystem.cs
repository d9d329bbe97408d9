/*
 * Tracks achievements and stats loaded from an asset bundle and passes progress and unlocks on to
 * a pluggable handler. Init must run first. It loads both asset types from the named bundle, keeps
 * them in lists, and gives them to the handler along with a load callback that only writes a log
 * line. All progress goes through SetAchievementStatProgress. That method sends the value to the
 * handler, then checks every achievement tied to that stat for exact milestone matches and for
 * reaching the required count. The overloads that take a string find the asset by id and do
 * nothing when there is no match.
 */
using System.Collections.Generic;
using FENLEREN.AssetBundles;
using FENLEREN.Debugging;
using UnityEngine;

namespace FENLEREN.Achievements
{
	public class AchievementSystem : Singleton<AchievementSystem>
	{
		/// <summary>
		/// Replaced by Init. Until then the list is empty, so every lookup returns null.
		/// </summary>
		private List<AchievementMetadata> m_Achievements = new List<AchievementMetadata>();
		private List<AchievementStatMetadata> m_AchievementStats = new List<AchievementStatMetadata>();

		/// <summary>
		/// Null until Init, and the methods that call the handler return early while it is null.
		/// </summary>
		private IAchievementHandler m_AchievementHandler;

		public void Init(IAchievementHandler achievementHandler, bool downloadIcons = true, string achievementsAssetBundle = "")
		{
			m_AchievementHandler = achievementHandler;

			AssetBundle assetBundle = AssetBundleManager.Instance.LoadBundle(achievementsAssetBundle);
			AchievementMetadata[] achievements = assetBundle.LoadAllAssets<AchievementMetadata>();
			AchievementStatMetadata[] achievementStats = assetBundle.LoadAllAssets<AchievementStatMetadata>();

			m_Achievements = new List<AchievementMetadata>(achievements);
			m_AchievementStats = new List<AchievementStatMetadata>(achievementStats);

			m_AchievementHandler.Init(m_Achievements, m_AchievementStats, _OnAchievementsLoaded, downloadIcons);
		}

		public void IncrementAchievementStatProgress(AchievementStatMetadata achievementStatMetadata, int incrementValue = 1)
		{
			if (m_AchievementHandler == null)
				return;

			if (achievementStatMetadata != null)
			{
				int currentProgress = achievementStatMetadata.progress;
				// A max_progress of 0 means no cap. The check uses the value before adding, so
				// progress 9 with cap 10 and an increment of 5 sets 14.
				if (achievementStatMetadata.max_progress == 0 || currentProgress < achievementStatMetadata.max_progress)
				{
					// The new value comes from the asset's progress field, which this class never
					// writes itself.
					SetAchievementStatProgress(achievementStatMetadata, currentProgress + incrementValue);
				}
			}
		}

		public void IncrementAchievementStatProgress(string achievementStatId)
		{
			AchievementStatMetadata stat = GetAchievementStatById(achievementStatId);
			if (stat != null)
			{
				IncrementAchievementStatProgress(stat);
			}
		}

		public void SetAchievementStatProgress(AchievementStatMetadata achievementStatMetadata, int progress)
		{
			if (achievementStatMetadata == null)
				return;

			// Logged before the handler check, so the log line also appears when Init has not run.
			M.Log("Achievements", "Setting progress for achievement stat " + achievementStatMetadata.stat_id + " to " + progress);

			if (m_AchievementHandler == null)
				return;

			// The handler's bool result is ignored, and milestones and unlocks are checked either
			// way.
			m_AchievementHandler.SetAchievementStatProgress(achievementStatMetadata, progress);
			for (int i = 0; i < m_Achievements.Count; i++)
			{
				if (m_Achievements[i].stat == achievementStatMetadata)
				{
					// Milestones fire only on an exact match, so going from 4 to 6 skips a
					// milestone of 5.
					for (int j = 0; j < m_Achievements[i].progress_milestones.Length; j++)
					{
						if(progress == m_Achievements[i].progress_milestones[j])
						{
							M.Log("Achievements", "reached progress milestone! " + progress);
							m_AchievementHandler.NotifyAchievementProgress(m_Achievements[i], progress);
						}
					}

					// Uses >=, so a value past the requirement still unlocks; achievements already
					// marked achieved are skipped.
					bool hasEnoughProgress = progress >= m_Achievements[i].GetProgressRequired();
					if (hasEnoughProgress && !m_Achievements[i].achieved)
					{
						m_AchievementHandler.SetAchievementAchieved(m_Achievements[i]);
					}
				}
			}
		}

		public void SetAchievementStatProgress(string achievementStatId, int progress)
		{
			AchievementStatMetadata stat = GetAchievementStatById(achievementStatId);
			if (stat != null)
			{
				SetAchievementStatProgress(stat, progress);
			}
		}
		

		public void SetAchievementAchieved(AchievementMetadata achievementMetadata)
		{
			if (achievementMetadata == null)
				return;

			if (m_AchievementHandler == null)
				return;

			m_AchievementHandler.SetAchievementAchieved(achievementMetadata);
		}

		public void SetAchievementAchieved(string achievementId)
		{
			AchievementMetadata achievement = GetAchievementById(achievementId);
			if (achievement != null)
			{
				SetAchievementAchieved(achievement);
			}
		}

		public AchievementMetadata[] GetAchievements()
		{
			// Returns a new array, so callers can't add entries to or remove entries from the
			// internal list.
			return m_Achievements.ToArray();
		}

		public AchievementStatMetadata GetAchievementStatById(string id)
		{
			// Returns the first stat with a matching id, so later duplicates are never found.
			for(int i = 0; i < m_AchievementStats.Count; i++)
			{
				if (m_AchievementStats[i].stat_id == id)
					return m_AchievementStats[i];
			}

			return null;
		}


		public AchievementMetadata GetAchievementById(string id)
		{
			for (int i = 0; i < m_Achievements.Count; i++)
			{
				if (m_Achievements[i].achievement_id == id)
					return m_Achievements[i];
			}

			return null;
		}


		/// <summary>
		/// Passed to the handler as the load callback in Init; it only writes a log line.
		/// </summary>
		private void _OnAchievementsLoaded()
		{
			M.Log("Achievements", "Achievements loaded!");
		}
	}
}
