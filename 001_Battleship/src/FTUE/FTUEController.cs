/*
 * Keeps a saved bitmask of which tutorial lessons the player has already seen, and passes trigger
 * requests on to lesson components that have registered as available. Lessons add and remove
 * themselves from the available list. TriggerLesson shows the first registered match for an id
 * whose bit is not yet set. Dismissal sets that id's bit, saves the mask to player prefs and
 * clears the current lesson.
 */
using UnityEngine;
using System.Collections.Generic;
using FENLEREN;
using FENLEREN.Analytics;
using FENLEREN.Debugging;
using FENLEREN.Utils;

namespace Battleship.FTUE
{
	public class FTUEController : Singleton<FTUEController>
	{
		private void Awake()
		{
			M.Log("FTUE", "FTUE Controller started");
			// Reads the saved mask, with 0 (all bits clear) as the default passed in.
			m_LessonsShown = PlayerPrefsWrapper.GetInt("ftue_lessons_shown", 0);
		}

		public void Reset(bool disable)
		{
			// Replaces the whole mask with 1 or 0 rather than clearing bits one at a time, and
			// saves it at once.
			m_LessonsShown = disable? 1 : 0;
			PlayerPrefsWrapper.SetInt("ftue_lessons_shown", m_LessonsShown);
		}

		public void SetAvailable(FTUELesson lesson)
		{
			m_AvailableLessons.Add(lesson);
		}

		public void SetUnavailable(FTUELesson lesson)
		{
			m_AvailableLessons.Remove(lesson);
		}

		public void TriggerLesson(EFTUEIds id)
		{
			M.Log("FTUE", "Lesson triggered: " + id.ToString());
			if (!IsShown(id))
			{
				for (int i = 0; i < m_AvailableLessons.Count; ++i)
				{
					if (m_AvailableLessons[i].Id == id)
					{
						m_AvailableLessons[i].Show();
						m_CurrentLesson = m_AvailableLessons[i];
						break;
					}
				}
			}
		}

		public bool IsShown(EFTUEIds id)
		{
			// Shift binds tighter than &, so this reads bit id of the mask: with a mask of 5
			// (binary 101) and id 2, 5 >> 2 = 1 and 1 & 1 = 1, so the lesson counts as shown.
			int val = m_LessonsShown >> (int)id & 0x01;
			return val == 0x01;
		}

		public void Dismissed(EFTUEIds lesson)
		{
			// This is checked before _SetShown, so the analytics event fires only on the first
			// dismissal of each lesson.
			if (!IsShown(lesson))
			{
				Singleton<AnalyticsSystem>.Instance.LogEvent(
					new AnalyticsEvent("CompletedFTUE")
					.AddParameter("Step", lesson.ToString()));
			}

			_SetShown(lesson);
			m_CurrentLesson = null;
		}

		public FTUELesson GetCurrentLesson()
		{
			return m_CurrentLesson;
		}

		public void DismissCurrent()
		{
			if (m_CurrentLesson != null)
			{
				m_CurrentLesson.Dismiss();
			}
			m_CurrentLesson = null;
		}

		private void _SetShown(EFTUEIds id)
		{
			// Sets bit id and saves the mask at once: a mask of 1 with id 2 becomes 1 | 4 = 5.
			m_LessonsShown = m_LessonsShown | 1 << (int)id;
			PlayerPrefsWrapper.SetInt("ftue_lessons_shown", m_LessonsShown);
		}

		private FTUELesson m_CurrentLesson;
		private List<FTUELesson> m_AvailableLessons = new List<FTUELesson>();
		private int m_LessonsShown;

	}
}
