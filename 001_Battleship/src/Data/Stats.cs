/*
 * Wraps two per-mode UserStats records, which User indexes by game mode, and combines their
 * values. Throughout, -1 means "no value": every query starts at -1 and skips -1 results, so it
 * returns -1 only when neither record has data. Both records must be non-null, because the queries
 * call into each one without checking.
 */
using UnityEngine;

namespace Battleship.Data
{
	[System.Serializable]
	public class Stats
	{
		/// <summary>
		/// Both slots start as null. User._CreateStats fills them.
		/// </summary>
		public UserStats[]		UserStats = new UserStats[ 2 ];

        public UserStats this[int a]
        {
            get { return UserStats[a]; }
            set { UserStats[a] = value; }
        }

        /// <summary>
        /// Returns the larger of the per-record maximums. For example, 5 and -1 give 5.
        /// </summary>
        public int GetHighest(UserStats.EUserStat stat)
        {
            int highest = -1;
            for (int i = 0; i < UserStats.Length; ++i )
            {
                var val = UserStats[i].GetHighest(stat);
                if (val > highest && val != -1)
                {
                    highest = val;
                }
            }
            return highest;
        }

        /// <summary>
        /// Keeps the key from the record with the strictly greatest value, so ties go to the
        /// earlier record. Returns an empty string when neither has a value.
        /// </summary>
        public string GetKeyForHighest(UserStats.EUserStat stat)
        {
            string key = "";
            int highest = -1;
            for (int i = 0; i < UserStats.Length; ++i)
            {
                int val;
                var currKey = UserStats[i].GetKeyForHighest(stat, out val);//Gets the max score from the individual player
                if (val > highest && val != -1)
                {
                    highest = val;
                    key = currKey;
                }
            }
            return key;
        }

        /// <summary>
        /// Takes the larger of the two records' values for one commander, or -1 if neither has one.
        /// </summary>
        public int GetHighest(string commanderId, UserStats.EUserStat stat)
        {
            int highest = -1;
            for (int i = 0; i < UserStats.Length; ++i)
            {
                int val = UserStats[i].GetStat(commanderId, stat);
                if (val > highest && val != -1)
                {
                    highest = UserStats[i].GetStat(commanderId, stat);
                }
            }
            return highest;
        }

        /// <summary>
        /// Because -1 is also the starting value, the first real value always replaces it. For
        /// example, -1 and 4 give 4, and 6 and 4 give 4.
        /// </summary>
        public int GetLowest(UserStats.EUserStat stat)
        {
            int lowest = -1;
            for (int i = 0; i < UserStats.Length; ++i)
            {
                var val = UserStats[i].GetLowest(stat);
                if (val != -1 && (val < lowest || lowest == -1))
                {
                    lowest = val;
                }
            }
            return lowest;
        }

        public int GetLowest(string commanderId, UserStats.EUserStat stat)
        {
            int lowest = -1;
            for (int i = 0; i < UserStats.Length; ++i)
            {
                var val = UserStats[i].GetStat(commanderId, stat);
                if (val != -1 && (val < lowest || lowest == -1))
                {
                    lowest = val;
                }
            }
            return lowest;
        }

        /// <summary>
        /// The total moves from -1 to 0 at the first real value. For example, 3 and -1 give 3, 3
        /// and 4 give 7, and -1 and -1 give -1. The commander overload below follows the same rule.
        /// </summary>
        public int GetTotal(UserStats.EUserStat stat)
        {
            int total = -1;
            for (int i = 0; i < UserStats.Length; ++i)
            {
                var val = UserStats[i].GetTotal(stat);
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

        public int GetTotal(string commanderId, UserStats.EUserStat stat)
        {
            int total = -1;
            for (int i = 0; i < UserStats.Length; ++i)
            {
                var val = UserStats[i].GetStat(commanderId, stat);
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

        public int Length
        {
            get
            {
                return UserStats.Length;
            }
        }
    }
}
