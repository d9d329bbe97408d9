/*
 * Decides which action an AI player uses on a turn, driven by a persona that sets three chances.
 * ChoosePersonaAction tries, in order, a random special action, then the preferred core ability,
 * then another affordable core ability, and falls back to SingleShot; each stage rolls against its
 * own chance. Sonar, Mine and Bomb are the core abilities, and NumStates stands for having no
 * preferred ability. Whether an ability can be used is asked of AIPlayerLogic through
 * IsStateAvailable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.GameLogic.Player.AI
{
    public class AbilityPersona
    {
        public enum EAbilityPersona
        {
            Spender = 0,
            Hoarder,
            Count,
        }

        private Data.GamePlayer.EState m_PrefCoreAbility;
        private Data.GamePlayer.EState[] m_CoreAbilities;
        private float m_UsePrefPercentage;
        private float m_UseCorePercentage;
        private float m_UseSpecialPercentage;
        private AIPlayerLogic m_Logic;
        private EAbilityPersona m_Persona;

        /// <summary>
        /// When the option is on offer, a Spender uses a special 85% of the time, its preferred
        /// ability 80% and another core ability 55%; a Hoarder uses them 50%, 25% and 10%. Any
        /// other value sets all three to 0, which leaves SingleShot as the only outcome.
        /// </summary>
        public AbilityPersona(EAbilityPersona persona, AIPlayerLogic logic, Data.GamePlayer.EState prefAbility)
        {
            m_Persona = persona;
            m_Logic = logic;
            m_PrefCoreAbility = prefAbility;

            m_CoreAbilities = new Data.GamePlayer.EState[]
            {
                Data.GamePlayer.EState.Sonar,
                Data.GamePlayer.EState.Mine,
                Data.GamePlayer.EState.Bomb,
            };

            switch (m_Persona)
            {
                case EAbilityPersona.Spender:
                    m_UsePrefPercentage = 0.8f;
                    m_UseCorePercentage = 0.55f;
                    m_UseSpecialPercentage = 0.85f;
                    break;
                case EAbilityPersona.Hoarder:
                    m_UsePrefPercentage = 0.25f;
                    m_UseCorePercentage = 0.1f;
                    m_UseSpecialPercentage = 0.5f;
                    break;
                default:
                    m_UsePrefPercentage = 0f;
                    m_UseCorePercentage = 0f;
                    m_UseSpecialPercentage = 0f;
                    break;
            }
        }

        /// <summary>
        /// Draws a preference: 40% none (NumStates), then 20% each for Sonar, Mine and Bomb. A roll
        /// of 0.65 passes 0.4 and 0.6 and returns Mine.
        /// </summary>
        public static Data.GamePlayer.EState GetRandomPrefAbility()
        {
            float roll = UnityEngine.Random.Range(0f, 1f);
            if (roll < 0.4f)
            {
                return Data.GamePlayer.EState.NumStates;
            }
            if (roll < 0.6f)
            {
                return Data.GamePlayer.EState.Sonar;
            }
            if (roll < 0.8f)
            {
                return Data.GamePlayer.EState.Mine;
            }
            return Data.GamePlayer.EState.Bomb;
        }

        /// <summary>
        /// Uses the same split as GetRandomPrefAbility but stores the result in m_PrefCoreAbility.
        /// </summary>
        private void _SetPreferredAbility()
        {
            float roll = UnityEngine.Random.Range(0f, 1f);
            if (roll < 0.4f)
            {
                m_PrefCoreAbility = Data.GamePlayer.EState.NumStates;
            }
            else if (roll < 0.6f)
            {
                m_PrefCoreAbility = Data.GamePlayer.EState.Sonar;
            }
            else if (roll < 0.8f)
            {
                m_PrefCoreAbility = Data.GamePlayer.EState.Mine;
            }
            else
            {
                m_PrefCoreAbility = Data.GamePlayer.EState.Bomb;
            }
        }

        /// <summary>
        /// Other core abilities are tried only when the preferred one cannot be used; if it can be
        /// used but its roll fails, the result is SingleShot at once. Example: a Hoarder with no
        /// specials on offer and an affordable preferred Mine rolls 0.3, which is not below 0.25,
        /// so it returns SingleShot. With no preference, other cores are always considered. isHunt
        /// only changes the Bomb weighting.
        /// </summary>
        public Data.GamePlayer.EState ChoosePersonaAction(bool isHunt)
        {
            //consider a special random action
            //REMOVING the core abilities from options - very important!
            List<Data.GamePlayer.EState> options = m_Logic.GetAvailableSpecialActions();
            // Stripped so that core abilities go through their own rolls below rather than the
            // special-action chance.
            for (int i = 0, n = m_CoreAbilities.Length; i < n; ++i)
            {
                Data.GamePlayer.EState state = m_CoreAbilities[i];
                FENLEREN.Debugging.M.Log("AI.AbilityPersona", "remove " + state);
                options.Remove(state);
            }

            if (options.Count > 0)
            {
                float specialRoll = UnityEngine.Random.Range(0f, 1f);
                if (specialRoll < m_UseSpecialPercentage)
                {
                    int randIdx = UnityEngine.Random.Range(0, options.Count);
                    return options[randIdx];
                }
            }

            //check for core abilities next
            if (_CanAffordPrefAbility())
            {
                float roll = UnityEngine.Random.Range(0f, 1f);
                if (roll < m_UsePrefPercentage)
                {
                    return m_PrefCoreAbility;
                }
            }
            else
            {
                Data.GamePlayer.EState randAbility;
                if (_CanAffordOtherCoreAbility(isHunt, out randAbility))
                {
                    float roll = UnityEngine.Random.Range(0f, 1f);
                    if (roll < m_UseCorePercentage)
                    {
                        return randAbility;
                    }
                }
            }

            return Data.GamePlayer.EState.SingleShot;
        }

        /// <summary>
        /// NumStates means no preference, so it is never affordable; otherwise an ability is
        /// affordable when IsStateAvailable reports no error.
        /// </summary>
        private bool _CanAffordPrefAbility()
        {
            if (m_PrefCoreAbility == Data.GamePlayer.EState.NumStates)
            {
                return false;
            }
            bool canAfford = m_Logic.IsStateAvailable(m_PrefCoreAbility) == Rules.EStateTransitionErrorCode.None;
            FENLEREN.Debugging.M.Log("AI.HuntPersona", "can afford pref ability: " + m_PrefCoreAbility + " " + canAfford);
            return canAfford;
        }

        /// <summary>
        /// Gathers the available core abilities other than the preferred one. When hunting with
        /// Bomb available, a roll below 0.5 takes Bomb; otherwise one option is drawn uniformly,
        /// Bomb included. With Bomb and Sonar available while hunting, Bomb comes out 0.5 + 0.5 ×
        /// 0.5 = 75% of the time. randAbility stays NumStates when nothing is available.
        /// </summary>
        private bool _CanAffordOtherCoreAbility(bool isHunt, out Data.GamePlayer.EState randAbility)
        {
            randAbility = Data.GamePlayer.EState.NumStates;
            List<Data.GamePlayer.EState> options = new List<Data.GamePlayer.EState>();
            for (int i = 0, n = m_CoreAbilities.Length; i < n; ++i)
            {
                Data.GamePlayer.EState state = m_CoreAbilities[i];
                if (state == m_PrefCoreAbility)
                {
                    continue;
                }
                if (m_Logic.IsStateAvailable(state) == Rules.EStateTransitionErrorCode.None)
                {
                    FENLEREN.Debugging.M.Log("AI.HuntPersona", "can afford core ability: " + state + " true");
                    options.Add(state);
                }
            }
            if (options.Count > 0)
            {
                float hunter = UnityEngine.Random.Range(0f, 1f);

                if (isHunt && options.Contains(Data.GamePlayer.EState.Bomb) && hunter < 0.5f)
                {
                    randAbility = Data.GamePlayer.EState.Bomb;
                }
                else
                {
                    int randIdx = UnityEngine.Random.Range(0, options.Count);
                    randAbility = options[randIdx];
                }
                return true;
            }
            return false;
        }
    }
}
