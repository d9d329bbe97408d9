/*
 * Stores one achievement as an asset created in the editor: its id, text, icon, achieved flag and
 * linked stat. It also holds the progress needed to unlock it and the values that trigger progress
 * notices.
 */
using System;
using UnityEngine;

namespace FENLEREN.Achievements {
	[CreateAssetMenu(fileName = "Achievement", menuName = "FENLEREN Achievement", order = 0)]
	public class AchievementMetadata : ScriptableObject { 
		public string achievement_id;
		public string title;
		public string description;
		public Texture2D icon;
		public bool achieved;
		public AchievementStatMetadata stat;
		/// <summary>
		/// Set in the Inspector; code reads it only through GetProgressRequired.
		/// </summary>
		[SerializeField]
		private int achieve_progress;

		public int[] progress_milestones;

		public int GetProgressRequired()
		{
			return achieve_progress;
		}

		public override string ToString()
		{
			// Used when no stat is linked. With a stat at 3 and 10 required, the result reads
			// "3/10".
			string progressString = "(n/a)";
			if(stat != null)
			{
				progressString = String.Format("{0}/{1}", stat.progress, achieve_progress);
			}
			return String.Format("{0} - {1} - {2}: achieved: {3}, progress: {4}",achievement_id, title, description, achieved.ToString(), progressString);
		}
	}
}
