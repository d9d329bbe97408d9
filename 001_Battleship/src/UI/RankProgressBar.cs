/*
 * Progress bar for rank progress. Both Init overloads set the fields directly and call
 * _UpdateParams once. The User overload measures the stars earned inside the current rank.
 */
using Battleship.Data;
using Battleship.Ranks;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	public class RankProgressBar : ProgressBar
	{
		[SerializeField] private Image m_MedalIcon;

		public Image MedalIcon
		{
			get
			{
				return m_MedalIcon;
			}
		}

		public void Init(float initialVal, float maxVal, bool wholeNums = false, bool showProgressLabel = true)
		{
			m_Value = initialVal;
			m_MaxValue = maxVal;
			m_WholeNumbers = wholeNums;
			ShowProgressLabel = showProgressLabel;
			
			_UpdateParams();
		}

		public void ResetForRank(int rank)
		{
			var rankInfo = RankSystem.GetRankInfo(rank);
			Init(0, rankInfo.starsNeeded, false, true);
		}

		public void Init(User user)
		{
			int stars 				= user.stars;
			int rank 				= RankSystem.GetRankFromStars(stars, 0);
			int starsToNextRank 	= RankSystem.GetTotalStarsToRank(rank + 1);
			
			int distToNextRank		= starsToNextRank - stars;

			int starsToCurRank 		= RankSystem.GetTotalStarsToRank(rank);
			int starsTotalBetwnRanks = starsToNextRank - starsToCurRank;

			// Example: 17 stars, with thresholds of 10 for the current rank and 25 for the next.
			// The distance is 8 and the span between ranks is 15, so the bar shows 7 of 15.
			float val = starsTotalBetwnRanks - distToNextRank;
			float max = starsTotalBetwnRanks;
			
			Init(val, max, false, true);
		}
	}
}
