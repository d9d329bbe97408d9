/*
 * Counter asset with an id, a title, its current progress and a cap. AchievementSystem treats a
 * cap of zero as no cap.
 */
using UnityEngine;

namespace FENLEREN.Achievements
{
	[CreateAssetMenu(fileName = "AchievementStat", menuName = "FENLEREN Achievement Stat", order = 0)]
	public class AchievementStatMetadata : ScriptableObject
	{
		public string stat_id;
		public string title;
		public int max_progress;
		public int progress;
	}
}
