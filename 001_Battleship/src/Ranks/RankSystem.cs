/*
 * Converts a star total into a rank using a table loaded from a tab-separated text resource, and
 * works out rank-ups from a star reward. LoadRanks must run before any other member, because the
 * table list is only created there. Ranks inside the table are reached as their cumulative costs
 * are covered, and each rank beyond the table costs ten more stars. GetRankFromStars and
 * GetTotalStarsToRank work by list position, while GetRankInfo matches on the parsed rank number.
 */
using FENLEREN;
using FENLEREN.Debugging;
using System;
using System.Collections.Generic;
using System.IO;
using Battleship.UI;
using UnityEngine;

namespace Battleship.Ranks
{
    public static class RankSystem
    {
        private static readonly int ENDGAME_LVLUP_STARS = 10;
        private static List<RankWrapper> m_Ranks;

        /// <summary>
        /// This is the count of table rows; GetRankFromStars can return ranks above it.
        /// </summary>
        public static int maxRank { get { return m_Ranks.Count; } }

        public static void LoadRanks()
        {
            m_Ranks = new List<RankWrapper>();
            string filename = "ranks";
            filename += ".txt";
            M.Log ("RankSystem", "Load ranks file: " + filename);
            TextAsset rankFile = ResourceManager.LoadResource<TextAsset>( filename, "Ranks/", "ranks_metadata", "");
            if (rankFile != null) 
            {
                try { 
                    StreamReader reader = new StreamReader (new MemoryStream (rankFile.bytes));
                    while (!reader.EndOfStream) {
                        // The columns are rank number, name, star cost and badge. A line whose
                        // first or third column is not an integer is skipped. A line with fewer
                        // than four columns throws, which stops reading, keeps the rows read so
                        // far and logs the error.
                        string[] line = reader.ReadLine ().Split ('\t');

                        int rank = 0;
                        int stars = 0;
                        if (int.TryParse (line [0], out rank) && int.TryParse (line [2], out stars))
                        {
                            string rankName = line [1];
                            string badgeName = line [3];
                            RankWrapper rankWrapper = new RankWrapper (rank, rankName, stars, badgeName);
                            m_Ranks.Add (rankWrapper);
                        }
                    }
                    reader.Close ();
                } catch (Exception err) {
                    M.LogError ("RankSystem", "error reading file: " + filename + " e: " + err.Message);
                }

            } 
            else 
            {
                M.LogError ("RankSystem", "Ranks file did not exist");
            }

        }

        public static bool IsRankUp(int prevStars, int currStars, out int newRank)
        {
            int prevRank = GetRankFromStars(prevStars);
            int currRank = GetRankFromStars(currStars);

            newRank = currRank;
            return currRank > prevRank;
        }

        public static int GetRankFromStars(int stars, int savedRank = 0)
        {
            if (stars < 0)
            {
                return 0;
            }

            int count = 0;
            int rank = 0;
            int num = m_Ranks.Count;
            // Finds the first row whose running cost total exceeds stars. With costs 5, 10 and 15,
            // 7 stars passes 5 but not 15, giving rank 1.
            for (int i = 0; i < num; i++)
            {
                count += m_Ranks[i].starsNeeded;
                if (count > stars)
                {
                    rank = i; // i is index from 0
                    break;
                }
            }

            // This is non-negative only when no row was found. With the same costs, 52 stars
            // leaves 22 over 30, giving 3 + 2 = rank 5; an empty table gives stars / 10.
            int remainder = stars - count; // after every rank has been reached
            if (remainder >= 0)
            {
                int rankUps = (remainder / ENDGAME_LVLUP_STARS);
                rank = num + rankUps;
            }

            // savedRank acts as a floor, so a stored rank is never lowered.
            if (rank < savedRank)
            {
                rank = savedRank;
            }

            return rank;
        }

        /// <summary>
        /// Sums the costs of the rows before rank, then adds ten per rank past the table. With
        /// costs 5, 10 and 15, rank 1 needs 5 and rank 5 needs 30 + 20 = 50.
        /// </summary>
        public static int GetTotalStarsToRank(int rank)
        {
            int stars = 0;

            int num = m_Ranks.Count;
            for (int i = 0; i < num; i++)
            {
                if (i == rank)
                {
                    return stars;
                }
                stars += m_Ranks[i].starsNeeded;
            }

            for (int i = num; i < rank; i++)
            {
                stars += ENDGAME_LVLUP_STARS;
            }

            return stars;
        }

        public static RankWrapper[] GetRankUpsFromReward(int reward, int currentRank, out int remainder)
        {
            int nextRank = currentRank + 1;
            int tmpReward = reward;

            List<RankWrapper> ranksUp = new List<RankWrapper>();
            remainder = tmpReward;
            // Walks upward from currentRank + 1, subtracting each cost, and returns a rank only if
            // the reward left covers it. remainder keeps the reward as it stood at the start of
            // the last pass. For example, costs 5 and 10 with a reward of 12 return the first rank
            // with remainder 7.
            while(tmpReward > 0)
            {
                remainder = tmpReward;
                RankWrapper rank = RankSystem.GetRankInfo(nextRank);
                // A rank missing from the table comes back as a default struct with zero cost,
                // which ends the walk.
                if (rank.starsNeeded <= 0)
                {
                    break;
                }
                // A rank is added when the reward reaches its cost.
                if(tmpReward >= rank.starsNeeded)
                {
                    ranksUp.Add(rank);
                }
                tmpReward -= rank.starsNeeded;
                nextRank++;
            }

            return ranksUp.ToArray();
        }

        public static RankWrapper GetRankInfo(int rank)
        {
            return m_Ranks.Find(x => x.rank == rank);
        }
    }

    public struct RankWrapper
    {
        public int rank;
        public string rankName;
        public int starsNeeded;
        public string badgeName;

        public RankWrapper(int r, string rn, int s, string b)
        {
            rank = r;
            rankName = rn;
            starsNeeded = s;
            badgeName = b;
        }

        public void Print()
        {
            M.LogF("RankWrapper", "rank: {0} rankName: {1} stars: {2} badge: {3}", rank, rankName, starsNeeded, badgeName);
        }
    }
}
