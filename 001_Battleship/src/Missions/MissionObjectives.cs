/*
 * Defines what each mission asks of the player. The base objective holds the key, pool, progress,
 * target, the property bag shared with its Mission and a list of rules. Each subclass's
 * constructor sets the target, any pool override, the properties its rules read, and the rules
 * themselves. UpdateMission counts a game only when every rule passes for that game's stats, and
 * each subclass here adds one per such game. ToString returns the localized description with the
 * target filled in.
 */
using System;
using System.Collections.Generic;
using FENLEREN;
using FENLEREN.Utils;
using UnityEngine;

namespace Battleship.Missions
{
    public abstract class MissionObjective
    {
        protected EMission m_Key;
        protected int m_Pool;
        protected int m_CurrentValue;
        protected int m_TargetValue;

        /// <summary>
        /// This is the same object the Mission holds, so values the constructors write here
        /// (opponent type, commander) land in the Mission's serialized props.
        /// </summary>
        protected MissionPropertiesWrapper m_Props;

        /// <summary>
        /// Each subclass constructor must assign this, because UpdateMission walks it with foreach
        /// and would throw on null.
        /// </summary>
        protected MissionRule[] m_Rules;

        public abstract override string ToString();

        /// <summary>
        /// Returns m_Pool, which a subclass constructor may have overwritten; Mission copies it
        /// back into its own pool.
        /// </summary>
        public int revisedPool { get { return m_Pool; } }

        public MissionObjective(EMission key, int pool, MissionPropertiesWrapper props, int savedValue = 0)
        {
            m_Key = key;
            m_Pool = pool;
            m_CurrentValue = savedValue;
            m_Props = props;
        }

        public int UpdateMission(MissionStats stats)
        {
            // Rules combine by AND: the first failing rule returns the progress unchanged and
            // skips _UpdateProgress.
            foreach (MissionRule rule in m_Rules)
            {
                if (rule.Check(stats, m_Props) == false)
                {
                    return m_CurrentValue;
                }
            }

            _UpdateProgress(stats);
            FENLEREN.Debugging.M.Log("Mission.Objective", "updated progress for: " + m_Key + " - " + m_CurrentValue + "/" + m_TargetValue);
            return m_CurrentValue;
        }

        protected abstract void _UpdateProgress(MissionStats stats);

        public int targetValue
        {
            get { return m_TargetValue; }
        }
    }

    public class PlayFirstGameMission : MissionObjective
    {
        public PlayFirstGameMission(EMission key, int pool, MissionPropertiesWrapper props, int savedValue = 0) : base(key, pool, props, savedValue)
        {
            // Pool is forced to 1 (Silver) whatever was requested, so this mission always rewards
            // 2 stars and needs one finished game.
            m_Pool = 1;
            m_TargetValue = 1;
            m_Rules = new MissionRule[]
            {
                new MissionRule(new GameFinishedRule()),
            };
        }

        protected override void _UpdateProgress(MissionStats stats)
        {
            m_CurrentValue = m_CurrentValue + 1;
        }

        public override string ToString()
        {
            return string.Format(Utils.GetTranslation("Missions/Text/Mission19"), m_TargetValue.ToString());
        }
    }

    public class PlayGamesMission : MissionObjective
    {
        public PlayGamesMission(EMission key, int pool, MissionPropertiesWrapper props, int savedValue = 0) : base(key, pool, props, savedValue)
        {
            int base_number = 3;
            // Target grows with the pool: Bronze (0) needs 3 games, Silver (1) needs 6 and Gold
            // (2) needs 9.
            m_TargetValue = base_number + pool * base_number;
            m_Rules = new MissionRule[]
            {
                new MissionRule(new GameFinishedRule()),
            };
        }

        protected override void _UpdateProgress(MissionStats stats)
        {
            m_CurrentValue = m_CurrentValue + 1;
        }

        public override string ToString()
        {
            return string.Format(Utils.GetTranslation("Missions/Text/Mission1"), m_TargetValue.ToString());
        }
    }

    public class PlayGamesCOMMission : MissionObjective
    {
        public PlayGamesCOMMission(EMission key, int pool, MissionPropertiesWrapper props, int savedValue = 0) : base(key, pool, props, savedValue)
        {
            int base_number = 3;
            m_TargetValue = base_number + pool * base_number;
            string AIType = Data.GamePlayer.ELogicType.AI.ToString();
            // Stores the AI type name in the shared props, so PlayOppponentRule only passes games
            // whose opponentType equals that string.
            m_Props.opponentType = AIType;
            m_Rules = new MissionRule[]
            {
                new MissionRule(new GameFinishedRule()),
                new MissionRule(new PlayOppponentRule())
            };
        }

        protected override void _UpdateProgress(MissionStats stats)
        {
            m_CurrentValue = m_CurrentValue + 1;
        }

        public override string ToString()
        {
            return string.Format(Utils.GetTranslation("Missions/Text/Mission2"), m_TargetValue.ToString());
        }
    }

    public class PlayGamesMatchMakingMission : MissionObjective
    {
        public PlayGamesMatchMakingMission(EMission key, int pool, MissionPropertiesWrapper props, int savedValue = 0) : base(key, pool, props, savedValue)
        {
            int base_number = 3;
            m_TargetValue = base_number + pool * base_number;
            string RemoteType = Data.GamePlayer.ELogicType.Remote.ToString();
            // Same as the AI mission, but with the Remote type, so only games against a remote
            // opponent count.
            m_Props.opponentType = RemoteType;
            m_Rules = new MissionRule[]
            {
                new MissionRule(new GameFinishedRule()),
                new MissionRule(new PlayOppponentRule())
            };
        }

        protected override void _UpdateProgress(MissionStats stats)
        {
            m_CurrentValue = m_CurrentValue + 1;
        }

        public override string ToString()
        {
            return string.Format(Utils.GetTranslation("Missions/Text/Mission3"), m_TargetValue.ToString());
        }
    }

    public class PlayGamesCommanderMission : MissionObjective
    {
        public PlayGamesCommanderMission(EMission key, int pool, MissionPropertiesWrapper props, int savedValue = 0) : base(key, pool, props, savedValue)
        {
            int base_number = 2;
            // With a base of 2, Bronze needs 2 games, Silver 4 and Gold 6.
            m_TargetValue = base_number + pool * base_number;

            // A commander already in the props is kept, so an objective built over existing props
            // targets the same commander.
            if (string.IsNullOrEmpty(props.commander) == false)
            {
                m_Props.commander = props.commander;
            }
            else
            {
                string[] commanders = Data.DataStore.ListPossibleCommanders();
                List<string> availableCommanders = new List<string>();
                foreach (var commander in commanders)
                {
                    string id = "commander_" + commander.ToLower();
                    FENLEREN.Purchasing.ProductMetadata metadata = FENLEREN.Singleton<FENLEREN.Purchasing.IAPController>.Instance.GetProductMetadata(id);

                    // Candidates are commanders with no product metadata and commanders whose
                    // product is owned.
                    if (metadata == null || FENLEREN.Singleton<FENLEREN.Purchasing.IAPController>.Instance.IsOwned(metadata, false))
                    {
                        availableCommanders.Add(commander);
                    }
                }

                // Random.Range with int bounds excludes the upper bound, so any index in the list
                // can come up; drawing repeats while "CLA" is picked, so the list must hold at
                // least one other name for the loop to end.
                string commanderName = "CLA";
                while (commanderName == "CLA")
                {
                    int randomIndex = UnityEngine.Random.Range(0, availableCommanders.Count);
                    commanderName = availableCommanders[randomIndex];
                }
                m_Props.commander = commanderName;
            }
            m_Rules = new MissionRule[]
            {
                new MissionRule(new GameFinishedRule()),
                new MissionRule(new PlayWithCommanderRule())
            };
        }

        protected override void _UpdateProgress(MissionStats stats)
        {
            m_CurrentValue = m_CurrentValue + 1;
        }

        public override string ToString()
        {
            // The second format argument is the translated commander name, looked up under
            // "General/Commander/" plus the upper-cased name.
            return string.Format(Utils.GetTranslation("Missions/Text/Mission16"), m_TargetValue.ToString(), Utils.GetTranslation("General/Commander/" + m_Props.commander.ToUpper()));
        }
    }
}
