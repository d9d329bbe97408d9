/*
 * Shows the local user's current rank and the stars still needed for the next one, refreshing once
 * at start and again each time the mission system raises its debug update event.
 */
using Battleship.Missions;
using FENLEREN;
using FENLEREN.Debugging;
using UnityEngine;
using TMPro;

namespace Battleship.Ranks
{
    public class DebugRankContainer : MonoBehaviour
    {
        public TextMeshProUGUI text;

        void Start()
        {
            Singleton<MissionSystem>.Instance.DebugMissionUpdate += _UpdateRank;
            _UpdateRank(null);
        }

        private void _UpdateRank(string[] arg0)
        {
            M.Log("Debug Rank", "_UpdateRank " + AppController.Instance.User.stars);
            int stars = AppController.Instance.User.stars;
            int rank = RankSystem.GetRankFromStars(stars);
            // With rank costs of 5, 10 and 15, 7 stars gives rank 1; rank 2 needs 15 in total, so
            // 8 stars remain.
            int starsToNext = RankSystem.GetTotalStarsToRank(rank + 1) - stars;

            string content = "Rank: " + rank + "\nTo Rank Up: " + starsToNext + " stars";
            text.text = content;
            
        }
    }
}
