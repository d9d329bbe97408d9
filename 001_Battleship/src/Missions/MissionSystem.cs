/*
 * Singleton that owns the player's mission container across sessions. Init creates the container
 * with its slot count, then LoadMissions restores it from saved JSON or starts fresh with the
 * tutorial mission. After a game, UpdateMissions scores missions from the player's stats, awards
 * stars per finished mission, checks for rank up, then refills the emptied slots. Every refill
 * serializes the container back to the user and raises DebugMissionUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using Battleship.Data;
using FENLEREN;
using Battleship.Ranks;

namespace Battleship.Missions
{
    public class MissionSystem : Singleton<MissionSystem>
    {
        public delegate void MissionsUpdateDelegate(string[] list);
        /// <summary>
        /// Raised with one description per slot after every refill and on Print; nothing happens
        /// when it has no subscribers.
        /// </summary>
        public event MissionsUpdateDelegate DebugMissionUpdate;

        MissionContainer m_MissionsContainer;

        public void Init(int maxMissions)
        {
            FENLEREN.Debugging.M.Log("Mission.System", "Init");
            RankSystem.LoadRanks();

            // The container from Init is what remains if LoadMissions is given empty or unparsable
            // JSON.
            this.m_MissionsContainer = new MissionContainer(maxMissions);
        }

        public void LoadMissions(string json)
        {
            FENLEREN.Debugging.M.Log("Mission.System", "_LoadMissions");
            FENLEREN.Debugging.M.Log("Mission.System", "json: " + json);
            var firstTime = false;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // JsonUtility restores the private serialized fields as well, including the
                    // slot count. An ArgumentException leaves the previous container in place.
                    m_MissionsContainer = JsonUtility.FromJson<MissionContainer>(json);
                }
                catch (System.ArgumentException e)
                {
                    FENLEREN.Debugging.M.Log("Mission.System", "Parse missions failed: " + e.Message);
                }
            }

            // No slot array or no missions counts as first time: slots are reset and the tutorial
            // mission is added. Otherwise, duplicated slots are cleared and objectives are
            // rebuilt.
            if (m_MissionsContainer.missions == null || m_MissionsContainer.NumMissions() == 0)
            {
                FENLEREN.Debugging.M.Log("Mission.System", "Load Missions failed");
                firstTime = true;
                m_MissionsContainer.Init();
            }
            else
            {
                m_MissionsContainer.SanitizeMissions();
                m_MissionsContainer.InitObjectives();
            }

            _RefillMissions(firstTime, new List<Mission>());
        }

        void _SaveMissions()
        {
            var json = JsonUtility.ToJson(m_MissionsContainer);
            FENLEREN.Debugging.M.Log("Mission.System", "save missions:\n" + json);

            AppController.Instance.User.UpdateMissions(json);
        }

        /// <summary>
        /// Saves and broadcasts after every refill, even when no slot was empty.
        /// </summary>
        void _RefillMissions(bool firstTime, List<Mission> missionsFinishedThisTurn)
        {
            FENLEREN.Debugging.M.Log("Mission.System", "Refill Missions. Is first time: " + firstTime.ToString());
            m_MissionsContainer.RefillMissions(firstTime, missionsFinishedThisTurn);

            _SaveMissions();
            _DebugUpdateMissions();
        }

        public void Print()
        {
            m_MissionsContainer.Print();
            _DebugUpdateMissions();
        }

        public List<Mission> UpdateMissions(Game game, GamePlayer player)
        {
            MissionStats stats = player.missionStats;
            string commander = player.fleetDescId; 
            var missions = m_MissionsContainer.UpdateMissions(game, stats);
            _ResolveFinishedMissions(missions, commander);
			return missions;
        }

        public List<Mission> GetMissions()
        {
            var l = new List<Mission>();
            l.AddRange(m_MissionsContainer.missions);

            return l;
        }

        /// <summary>
        /// Stars are added one mission at a time, so the rank check compares totals before and
        /// after that mission's reward alone. For example, 8 stars plus a 3-star reward compares 8
        /// with 11.
        /// </summary>
        void _ResolveFinishedMissions(List<Mission> finishedMissions, string commander)
        {
            var user = AppController.Instance.User;
            if (finishedMissions.Count > 0)
            {
                foreach (var m in finishedMissions)
                {                    
                    var rewardedStars = m.starsReward;
                    int initialUserStars = user.stars;

                    AppController.Instance.User.IncrementStars(rewardedStars);
                    BattleshipAchievements.Instance.IncrementProgress(BattleshipAchievements.EAchievementStats.STAT_MEDALS_COLLECTED, rewardedStars);

                    int newRank;
                    if (RankSystem.IsRankUp(initialUserStars, user.stars, out newRank))
                    {
                        if (newRank > RankSystem.maxRank)
                        {
                            FENLEREN.Debugging.M.Log("MissionSystem", "Rank up extra");                            
                        }
                        else
                        {
                            FENLEREN.Debugging.M.Log("MissionSystem", "Rank up normal");                                                        
                        }
                    }                    
                }
            }

            // Runs even when nothing finished; passing the finished list keeps those keys out of
            // the new draws.
            _RefillMissions(false, finishedMissions);
        }

        /// <summary>
        /// With updateStats set, final match values are written before missions are scored;
        /// otherwise the stats must already hold them.
        /// </summary>
        public List<Mission> FinishedGame(Game game, GamePlayer player, bool updateStats = false)
        {
            if (updateStats)
                player.missionStats.EndGame(game);

            return UpdateMissions(game, player);
        }

        void _DebugUpdateMissions()
        {
            if (DebugMissionUpdate != null)
                DebugMissionUpdate(this.GetMissionsStrArr());
        }

        /// <summary>
        /// One string per slot, in slot order.
        /// </summary>
        public string[] GetMissionsStrArr()
        {
            var l = new List<Mission>();
            l.AddRange(m_MissionsContainer.missions);

            var arr = new string[l.Count];
            for (int i = 0; i < l.Count; i++)
            {
                var s = l[i].Description();
                arr[i] = s;
            }

            return arr;
        }

        /// <summary>
        /// Replaces the container with three slots. Slot 0 is filled only when m is 1 or 2, and
        /// slots 1 and 2 are always filled. The result is saved directly, with no refill and no
        /// debug event.
        /// </summary>
        internal void CreateBugTestMissions(int m)
        {
            m_MissionsContainer = new MissionContainer(3);
            m_MissionsContainer.Init();

            if (m == 1) m_MissionsContainer.CreateBugTestMission(EMission.PlayGamesCommanderMission, 0);
            if (m == 2) m_MissionsContainer.CreateBugTestMission(EMission.HitMoreInTurnMission, 0);

            m_MissionsContainer.CreateBugTestMission(EMission.MissMission, 1);
            m_MissionsContainer.CreateBugTestMission(EMission.FirstShotCountMission, 2);

            var json = JsonUtility.ToJson(m_MissionsContainer);
            FENLEREN.Debugging.M.Log("Mission.System", "save missions:\n" + json);

            AppController.Instance.User.UpdateMissions(json);
        }
    }
}
