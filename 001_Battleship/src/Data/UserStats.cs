/*
 * Keeps integer statistics for each commander id as an array indexed by EUserStat, with -1 marking
 * a stat that was never set. GetStat and SetStat grow any array shorter than the current enum
 * count before touching it, keeping old values and filling new slots with -1. SetIfHigher,
 * SetIfLower and Increment are built on those two calls, while GetHighest, GetLowest, GetTotal and
 * GetKeyForHighest combine one stat across all commanders.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using FENLEREN.Debugging;

namespace Battleship.Data
{
	[System.Serializable]
	public class UserStats
	{
		public enum EUserStat
		{
            GamesPlayed,
            GamesWon,

            TotalHits,
            TotalMisses,
            BestAccuracy,
            BestHitStreak,
			FastestGame,
			TotalAreaDestroyed,
			TotalShipsDestroyed,

            LocalGamesPlayed,
            LocalGamesWon,

            MultiplayerGamesPlayed,
            MultiplayerGamesWon,

            BestScore,

            Detections,

			MissionsCompleted,

			FriendGamesPlayed,
			FriendGamesWon,

			/// <summary>
			/// NumUserStats sets the array length, so new stats must be placed before it to get a
			/// slot.
			/// </summary>
			NumUserStats
		}

		[SerializeField]
		public Dictionary<string, int[]> m_Stats = new Dictionary<string, int[]>();

		public UserStats() {
            m_Stats = new Dictionary<string, int[]>();
		}

		public int GetStat( string commanderId, EUserStat stat )
		{
			if (m_Stats.ContainsKey(commanderId)) {
				// Arrays stored before newer stats were added are shorter, so they are padded
				// before the read instead of throwing.
				if ((int)stat >= m_Stats[commanderId].Length) {
					M.LogWarning("Userstats", "stats array outdated");
					_ResizeStatsArray(commanderId);
				}

				return m_Stats[commanderId][(int) stat];
			} else {
				// An unknown commander returns -1, the same as an unset stat.
				return -1;
			}
		}

		public void SetStat( string commanderId, EUserStat stat, int value )
		{
			if (!m_Stats.ContainsKey(commanderId)) {
				// A new commander starts with every stat at -1.
				m_Stats.Add(commanderId, Enumerable.Repeat(-1, (int)EUserStat.NumUserStats).ToArray());
			}

			if ((int)stat >= m_Stats[commanderId].Length) {
				M.LogWarning("Userstats", "stats array outdated");
				_ResizeStatsArray(commanderId);
			}

			m_Stats[commanderId][(int)stat] = value;
		}

		/// <summary>
		/// Because an unset stat reads as -1, any value of 0 or more replaces it, while a negative
		/// value never does.
		/// </summary>
		public void SetIfHigher( string commanderId, EUserStat stat, int value )
		{
			//set value if stat is not set or higher than current
            if (value > GetStat( commanderId, stat))
			{
                    SetStat(commanderId, stat, value);
			}
		}

        public int GetHighest(EUserStat stat)
        {
            int highest = -1;
            int modeStatVal;
            int statVal = (int)stat;
            foreach (var modeStats in m_Stats.Values)
            {
                // A short array counts as -1 here and is not resized.
                modeStatVal = statVal < modeStats.Length ? modeStats[statVal] : -1;
                if (modeStatVal > highest)
                {
                    highest = modeStatVal;
                }
            }
            return highest;
        }
        public string GetKeyForHighest(UserStats.EUserStat stat, out int val)
        {
            // With no value above -1 the result is an empty key and -1; on ties the first key met
            // in dictionary order is kept.
            string key = "";
            int highest = -1;
            int statVal = (int)stat;
            int[] modeStats;
            foreach (var k in m_Stats.Keys)//k = Key for that score
            {
                m_Stats.TryGetValue(k, out modeStats);
                if (modeStats != null && statVal < modeStats.Length)
                {
                    if (modeStats[statVal] > highest)
                    {
                        highest = modeStats[statVal];
                        key = k;
                    }
                }
            }
            val = highest;
            return key;
        }

        public void SetIfLower( string commanderId, EUserStat stat, int value )
		{
			//set value if stat is not set or lower than current
			int currentVal = GetStat(commanderId, stat);
			// The -1 check is needed because a real value like 30 is never below -1, so an unset
			// stat would otherwise never be filled.
			if (value < currentVal || currentVal == -1) {
				SetStat(commanderId, stat, value);
			}
		}
        
        public int GetLowest(EUserStat stat)
        {
            int modeStatVal;
            int statVal = (int)stat;
            int lowest = -1;
            foreach (var modeStats in m_Stats.Values)
            {
                modeStatVal = statVal < modeStats.Length ? modeStats[statVal] : -1;
                // Unset values are skipped, so 40, -1 and 25 give 25, and -1 means no commander
                // has the stat.
                if (modeStatVal != -1 && (modeStatVal < lowest || lowest == -1))
                {
                    lowest = modeStatVal;
                }
            }
            return lowest;
        }

		public int GetTotal(EUserStat stat)
        {
            int statVal = (int)stat;
            // Stays -1 when nothing is set; otherwise sums set values, so 3, -1 and 4 give 7.
            int total = -1;
            int val;
            foreach (var modeStats in m_Stats.Values)
            {
                val = statVal < modeStats.Length ? modeStats[statVal] : -1;
                if (val != -1)
                {
                    if (total == -1)
                    {
                        total = 0;
                    }
                    total += val;
                }
            }
            return total;
        }

        public void Increment( string commanderId, EUserStat stat )
        {
            int currVal = GetStat(commanderId, stat);
            // An unset stat counts as 0, so the first increment stores 1.
            if (currVal == -1)
            {
                currVal = 0;//No stat has been set yet. Set as 0.
            }
            SetStat(commanderId, stat, currVal + 1);
        }

		private void _ResizeStatsArray( string commanderId )
		{
			// Copies the old values over the -1 defaults.
			int[] newStats = Enumerable.Repeat(-1, (int)EUserStat.NumUserStats).ToArray();
			for (int i = 0; i < m_Stats[commanderId].Length; i++) {
				newStats[i] = m_Stats[commanderId][i];
			}
			m_Stats[commanderId] = newStats;
		}
	}
}
