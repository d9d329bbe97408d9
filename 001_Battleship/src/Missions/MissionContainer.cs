/*
 * Keeps a fixed number of mission slots, plus a pool of mission keys that have not yet been handed
 * out. Refilling fills empty slots by drawing random keys from the pool, skipping keys already in
 * slots or finished this turn, and refills the pool once it runs dry. Each new mission gets a
 * reward tier chosen at random with odds that shift by user rank. After a match, stats are fed to
 * every filled slot, and completed missions are collected and then cleared from their slots. The
 * whole container is serialized as JSON, so Init, or loading from JSON, must come before any other
 * call.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Battleship.Data;

namespace Battleship.Missions
{
    [System.Serializable]
    public class MissionContainer
    {
        /// <summary>
        /// Fixed-length slot array. Empty slots are null and keep their index, so a mission stays
        /// in the slot it was placed in until it is removed.
        /// </summary>
        [SerializeField]
        Mission[] m_Missions;
        public Mission[] missions { get { return m_Missions; } }

        [SerializeField]
        int m_MaxMissions;

        /// <summary>
        /// Keys still available in the current cycle, drawn without replacement.
        /// </summary>
        [SerializeField]
        List<EMission> m_AvailableMissions;

        /// <summary>
        /// Only the slot count is stored here; neither list is allocated until Init runs.
        /// </summary>
        public MissionContainer(int max)
        {
            FENLEREN.Debugging.M.Log("Mission.Container", "ctor");

            m_MaxMissions = max;
        }

        /// <summary>
        /// Allocates m_MaxMissions empty slots and an empty key pool, discarding any missions
        /// already held.
        /// </summary>
        public void Init()
        {
            m_Missions = new Mission[m_MaxMissions];

            m_AvailableMissions = new List<EMission>();
        }

        void _RefillAvailableMissions(List<EMission> missionsToRemove = null)
        {
            // Adds enum values 1 through 25, skipping 0, then strips keys currently in slots and
            // the given keys. It is only called when the pool is empty, so each key ends up in the
            // pool once.
            for (int i = 1; i < 26; i++)
            {
                m_AvailableMissions.Add((EMission)i);
            }

            _SanitizeAvailableMissions(missionsToRemove);
        }

        public int NumMissions()
        {
            var count = 0;
            for (int i = 0; i < m_Missions.Length; i++)
            {
                if (m_Missions[i] != null) count++;
            }

            return count;
        }

        void _CreateMission(List<Mission> missionsFinishedThisTurn)
        {
            var num = NumMissions();
            // For example, with 3 slots and 1 filled, two unique missions are drawn, and each is
            // placed in the next empty slot.
            int numMissionsToCreate = m_MaxMissions - num;

            for (int i = 0; i < numMissionsToCreate; i++)
            {
                Mission m = _GetUniqueMission(missionsFinishedThisTurn);
                _AddMission(m);
            }
        }

        void _AddTutorialMission()
        {
            FENLEREN.Debugging.M.Log("Mission.Container", "Add tutorial mission");

            // The tutorial mission uses pool 0 and goes into the first empty slot like any other
            // mission.
            Mission m = Mission.CreateMission(EMission.PlayFirstGameMission, 0);
            _AddMission(m);
        }

        Mission _GetUniqueMission(List<Mission> missionsFinishedThisTurn)
        {            
            // Keys are snapshotted before drawing. Including missions finished this turn keeps a
            // just-completed mission from being offered again straight away.
            var currentKeys = _GetMissionKeys(m_Missions);
            var finishedKeys = _GetMissionKeys(missionsFinishedThisTurn);
            _SanitizeAvailableMissions(finishedKeys);
            // If stripping emptied the pool, it is rebuilt, again without current and finished
            // keys.
            if (m_AvailableMissions.Count == 0)
            {    
                _RefillAvailableMissions(finishedKeys);
            }

            Mission newMission = null;

            var rank = AppController.Instance.User.rank;

            // Draws until a key outside both snapshots comes up; a rejected key stays in the pool.
            // An accepted key is removed from the pool, and the pool is refilled at once if that
            // leaves it empty, so the next draw always has keys.
            while (newMission == null)
            {
                //create a random mission from the available list
                var key = _GetRandomMissionKey();
                if (!currentKeys.Contains(key) && !finishedKeys.Contains(key))
                {
                    m_AvailableMissions.Remove(key);

                    if (m_AvailableMissions.Count == 0)
                    {
                        _RefillAvailableMissions(finishedKeys);
                    }

                    // The reward tier is rolled separately for each new mission, from the user's
                    // rank at the time of the draw.
                    var pool = _GetPossiblePool(rank);
                    FENLEREN.Debugging.M.Log("MissionSystem", "mission to create: " + key + " pool: " + pool + " rank: " + rank + " available missions: "+ m_AvailableMissions.Count);                    

                    newMission = Mission.CreateMission(key, pool);
                }
            }

            return newMission;
        }

        /// <summary>
        /// List.Remove drops one occurrence of a key and ignores keys that are not present.
        /// </summary>
        void _SanitizeAvailableMissions(List<EMission> missionsToRemove)
        {            
            //first remove current missions
            var missionKeys = _GetMissionKeys(m_Missions);
            for (int i = 0; i < missionKeys.Count; i++)
            {
                m_AvailableMissions.Remove(missionKeys[i]);
            }

            if (missionsToRemove != null)
            {
                //then missions finished this turn
                for (int i = 0; i < missionsToRemove.Count; i++)
                {
                    m_AvailableMissions.Remove(missionsToRemove[i]);
                }
            }
        }

        /// <summary>
        /// Rank is grouped in bands of ten. Below rank 10, a roll above 0.8 gives Silver and
        /// anything else gives Bronze, so about one in five missions is Silver. At rank 25, the
        /// thresholds are .8 and .4: a roll of 0.85 gives Gold, 0.5 gives Silver and 0.3 gives
        /// Bronze. From rank 70 up, both thresholds are 0.
        /// </summary>
        int _GetPossiblePool(int rank)
        {
            int pool = 0;
            if (rank < 10)
            {
                pool = Random.Range(0f, 1f) > .8f ? (int)Mission.EPool.Silver : (int)Mission.EPool.Bronze;
            }
            else if (rank < 20)
            {
                pool = _GetPoolFromProb(.9f, .5f);
            }
            else if (rank < 30)
            {
                pool = _GetPoolFromProb(.8f, .4f);
            }
            else if (rank < 40)
            {
                pool = _GetPoolFromProb(.6f, .3f);
            }
            else if (rank < 50)
            {
                pool = _GetPoolFromProb(.5f, .1f);
            }
            else if (rank < 60)
            {
                pool = _GetPoolFromProb(.4f, .0f);
            }
            else if (rank < 70)
            {
                pool = _GetPoolFromProb(.3f, .0f);
            }
            else
            {
                pool = _GetPoolFromProb(.0f, .0f);
            }

            return pool;
        }

        /// <summary>
        /// prob2 is the Gold cutoff and prob1 the Silver cutoff. When prob1 is 0, Bronze needs a
        /// roll of exactly 0.
        /// </summary>
        int _GetPoolFromProb(float prob2, float prob1)
        {
            float r = Random.Range(0f, 1f);

            if (r > prob2) return (int)Mission.EPool.Gold;
            else if (r > prob1) return (int)Mission.EPool.Silver;
            else return (int)Mission.EPool.Bronze;
        }

        EMission _GetRandomMissionKey()
        {
            // Integer Random.Range excludes its upper bound, so i is a valid index whenever the
            // pool is not empty.
            var i = Random.Range(0, m_AvailableMissions.Count);
            FENLEREN.Debugging.M.Log("MissionSystem", "_GetRandomMissionKey " + m_AvailableMissions.Count + " : " + i + " " + m_AvailableMissions[i]);
            return m_AvailableMissions[i];
        }

        List<EMission> _GetMissionKeys(List<Mission> missions)
        {
            return _GetMissionKeys(missions.ToArray());
        }

        /// <summary>
        /// Null slots are skipped, so the result holds one key per filled slot, in slot order.
        /// </summary>
        List<EMission> _GetMissionKeys(Mission[] missions)
        {
            var result = new List<EMission>();
            foreach (var m in missions)
            {
                if (m != null)
                    result.Add(m.key);
            }

            return result;
        }

        /// <summary>
        /// The return value tells whether any slot was empty at the start. On first load, the
        /// tutorial mission takes one of the empty slots before the random missions fill the rest.
        /// </summary>
        public bool RefillMissions(bool firstTime, List<Mission> missionsFinishedThisTurn)
        {
            var num = m_MaxMissions - NumMissions();
            bool didChange = num > 0;

            if (firstTime)
            {
                _AddTutorialMission();
                num--;
            }

            // Each _CreateMission call fills every remaining empty slot, so only the first pass
            // adds missions and later passes find nothing to create.
            for (int i = 0; i < num; i++)
                _CreateMission(missionsFinishedThisTurn);

            return didChange;
        }

		/// <summary>
		/// Returns the missions that completed with these stats. Each completion also increments
		/// the user's MissionsCompleted stat for the game's mode and the player's commander.
		/// </summary>
		public List<Mission> UpdateMissions(Game game, MissionStats stats)
		{
			List<Mission> finishedMissions = new List<Mission>();
			
			for(int i = 0; i < m_Missions.Length; ++i)
			{
				// Empty slots are null and are skipped here.
				if (m_Missions[i] != null && _UpdateMission(m_Missions[i], stats))
				{
					FENLEREN.Debugging.M.Log("Mission.Container", "COMPLETED MISSION: " + m_Missions[i].key);
					finishedMissions.Add(m_Missions[i]);

                    AppController.Instance.User.GetStats(game.GameModifiers.GameMode).Increment(stats.playerCommander, UserStats.EUserStat.MissionsCompleted);
				}
			}

			// Slots are cleared only after the scan, so the array is not changed while it is being
			// walked.
			foreach(var m in finishedMissions)
			{
				_RemoveMission(m);
			}

			return finishedMissions;
		}

        /// <summary>
        /// Puts m into the lowest-index empty slot; if every slot is full, m is not stored.
        /// </summary>
        void _AddMission(Mission m)
        {
            FENLEREN.Debugging.M.Log("Mission.Container", "_AddMission " + m.key + " " + m_Missions.Length);
            for(int i = 0; i < m_Missions.Length; i++)
            {
                if(m_Missions[i] == null)
                {
                    FENLEREN.Debugging.M.Log("Mission.Container", "inserted at idx: " + i);
                    m_Missions[i] = m;
                    break;
                }
            }
        }

        void _RemoveMission(Mission m)
        {
            for (int i = 0; i < m_Missions.Length; i++)
            {
                // Matches by reference and clears only the first slot holding this exact object.
                if (m_Missions[i] == m)
                {
                    m_Missions[i] = null;
                    break;
                }
            }
        }

		bool _UpdateMission(Mission mission, MissionStats stats)
		{
			// A null mission counts as finished, though UpdateMissions only passes filled slots.
			if(mission == null)
				return true;

			return mission.UpdateMission(stats);
		}

        /// <summary>
        /// Run after loading from JSON so that each restored mission rebuilds its objective.
        /// </summary>
        internal void InitObjectives()
        {
            for (int i = 0; i < m_Missions.Length; i++)
            {
                if(m_Missions[i] != null) m_Missions[i].InitObjective();
            }
        }

        public void Print()
        {
            for (int i = 0; i < m_Missions.Length; i++)
            {
                if(m_Missions[i] != null)
                {
                    var missionStr = m_Missions[i].Description();
                    FENLEREN.Debugging.M.Log("Mission", missionStr);
                }
            }
        }

        /// <summary>
        /// Clears every slot only when all slots are filled and all share one key, such as three
        /// copies of the same mission. A container with an empty slot, or with at most one mission,
        /// is left unchanged.
        /// </summary>
        public void SanitizeMissions()
        {
            FENLEREN.Debugging.M.Log("MissionSystem", "SanitizeMissions");

            if (NumMissions() <= 1)
                return;

            bool equal = true;
            var prevKey = EMission.None;
            for (int i = 0; i < m_Missions.Length; i++)
            {
                if (m_Missions[i] != null)
                {
                    if (prevKey == EMission.None)
                    {
                        prevKey = m_Missions[i].key;
                    }
                    else if (m_Missions[i].key != prevKey)
                    {
                        equal = false;
                    }
                }
                else
                {
                    equal = false;
                    break;
                }
            }

            if (equal)
            {
                for (int i = 0; i < m_Missions.Length; i++)
                {
                    m_Missions[i] = null;
                }
            }
        }

        /// <summary>
        /// Writes a mission, built with zero for its other two arguments, straight into the given
        /// slot, replacing whatever was there and skipping the pool and uniqueness checks.
        /// </summary>
        internal void CreateBugTestMission(EMission m, int slot)
        {
            Mission mission = new Mission(m, 0, 0);
            m_Missions[slot] = mission;
        }
    }
}
