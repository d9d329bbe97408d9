/*
 * Holds one mission: its key, reward pool index and saved progress. The constructor builds a
 * matching MissionObjective by reflection from the key's name, and the objective may replace the
 * pool it was given. UpdateMission passes one game's stats to that objective and reports whether
 * the target is reached. Description formats the progress and star reward for the debug mission
 * labels.
 */
using System;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using UnityEngine;

namespace Battleship.Missions
{
    [Serializable]
    public class Mission
    {
        /// <summary>
        /// Values of m_Pool: the reward pools a mission is drawn from.
        /// </summary>
        public enum EPool
        {
            Bronze,
            Silver,
            Gold
        }

        [SerializeField] protected EMission m_Key;
        [SerializeField] protected int m_Pool;
        [SerializeField] protected int m_CurrentValue;
        [SerializeField] protected MissionPropertiesWrapper m_Props;
        protected MissionObjective m_Objective;

        private static readonly float[] MissionPoolsProb = new float[] { 0.6f, 0.3f, 0.1f };
        /// <summary>
        /// Stars per pool, indexed by m_Pool: Bronze gives 1, Silver 2 and Gold 3.
        /// </summary>
        private static readonly int[] StarsRewards = new int[] { 1, 2, 3 };

        public EMission key { get { return m_Key; } }
        /// <summary>
        /// m_Pool must stay in 0..2, or indexing StarsRewards throws.
        /// </summary>
        public int starsReward { get { return StarsRewards[m_Pool]; } }
        public string ObjectiveDescription { get { return m_Objective.ToString(); } }

        public MissionPropertiesWrapper MissionProps { get { return m_Props; } }

        public int currentValue { get { return m_CurrentValue; } }
        public int targetValue { get { return m_Objective.targetValue; } }

        public Mission(EMission key, int pool, int savedValue = 0)
        {
            m_Key = key;
            m_Pool = pool;
            m_CurrentValue = savedValue;
            m_Props = new MissionPropertiesWrapper();
            InitObjective();
        }

        public void InitObjective()
        {
            // The objective type is found by name, so each key other than None and Count needs a
            // MissionObjective subclass of the same name in Battleship.Missions with an (EMission,
            // int, MissionPropertiesWrapper, int) constructor; if none exists, Type.GetType
            // returns null and Activator.CreateInstance throws.
            string objectiveName = "Battleship.Missions." + m_Key.ToString();
            Type type = Type.GetType(objectiveName);
            m_Objective = Activator.CreateInstance(type, m_Key, m_Pool, m_Props, m_CurrentValue) as MissionObjective;
            // Read back after creation because an objective can override the pool;
            // PlayFirstGameMission, for example, forces pool 1.
            m_Pool = m_Objective.revisedPool;
            M.Log("Mission", m_Key + " Create Mission Objective: " + objectiveName + " with progress: " + m_CurrentValue + "/" + m_Objective.targetValue);
        }

        public bool UpdateMission(MissionStats stats)
        {
            // Null stats leave progress as it is but still report completion, so a mission saved
            // at 3 with a target of 3 returns true.
            if (stats != null)
            {
                m_CurrentValue = m_Objective.UpdateMission(stats);
            }
            return m_CurrentValue >= m_Objective.targetValue;
        }

        public static Mission CreateMission(EMission key, int pool)
        {
            switch (key)
            {
                // None and Count are not real missions, so no Mission is made for them.
                case EMission.None:
                case EMission.Count:
                    return null;
                default:
		    return new Mission(key, pool);
            }
        }

        private static int _GetRandomPool()
        {
            float prob = UnityEngine.Random.Range(0f, 1f);
            float currProb = 0f;
            int revisedPool = 0;
            for (int i = 0; i < MissionPoolsProb.Length; ++i)
            {
                currProb += MissionPoolsProb[i];
                if (prob < currProb)
                {
                    return revisedPool;
                }
                revisedPool = i;
            }
            return revisedPool;
        }


        public string Description()
        {
            string keyStr = m_Key.ToString();
            // Drops the last seven characters of a long key name, so a key named PlayGamesMission
            // is shown as PlayGames; names of seven characters or fewer are kept whole.
            if (keyStr.Length > 7)
            {
                keyStr = keyStr.Substring(0, keyStr.Length - 7);
            }
            // The '#' separates the progress text from the star text, and DebugMissionContainer
            // splits on it.
            string desc = m_CurrentValue + "/" + m_Objective.targetValue + "#" + "stars: " + starsReward;
            return keyStr + ": " + desc;
        }
    }
}
