/*
 * Tracks the player level and decides which content ids are unlocked. Init loads the unlockable
 * definitions from an asset bundle, and lookups then scan that list by id. SetLevel moves the
 * level and, if given a callback, reports each unlockable whose unlock level was crossed. For
 * those crossings it also records the latest commander or arena id in player prefs.
 */
using System;
using System.Collections.Generic;
using FENLEREN;
using FENLEREN.AssetBundles;
using FENLEREN.Utils;
using UnityEngine;

namespace Battleship.Progression
{

    public class ProgressionSystem : Singleton<ProgressionSystem>
    {
        List<UnlockableMetadata> m_Unlockables = new List<UnlockableMetadata>();
        /// <summary>
        /// The level starts at 1 until SetLevel is called.
        /// </summary>
        int m_Level = 1;

        public void Init()
        {
            // Call this before any lookup; with the list still empty, IsUnlocked returns true for
            // every id and GetUnlockLevel returns 0.
            AssetBundle ab = Singleton<AssetBundleManager>.Instance.LoadBundle("unlockable_metadata", "", false, "");
            m_Unlockables = new List<UnlockableMetadata>(ab.LoadAllAssets<UnlockableMetadata>());
        }

        public bool IsUnlocked(string unlockableId)
        {
            for (int i = 0; i < m_Unlockables.Count; ++i)
            {
                if (m_Unlockables[i].GetUnlockableId() == unlockableId)
                {
                    return m_Level >= m_Unlockables[i].GetUnlockLevel();
                }
            }
            // Ids not found among the unlockables count as unlocked.
            return true;
        }

        public int GetUnlockLevel(string unlockableId)
        {
            for (int i = 0; i < m_Unlockables.Count; ++i)
            {
                if (m_Unlockables[i].GetUnlockableId() == unlockableId)
                {
                    return m_Unlockables[i].GetUnlockLevel();
                }
            }
            // Ids not found report unlock level 0.
            return 0;
        }

        public void SetLevel(int level, Action<UnlockableMetadata> rewardCallback = null)
        {
            int oldLevel = m_Level;
            m_Level = level;
            if (rewardCallback != null)
            {
                for (int i = 0; i < m_Unlockables.Count; ++i)
                {
                    int unlockableLevel = m_Unlockables[i].GetUnlockLevel();
                    // Only levels in the range (oldLevel, newLevel] are rewarded: going from 3 to
                    // 5 reports unlock levels 4 and 5 but not 3, and lowering the level reports
                    // nothing.
                    if (unlockableLevel > oldLevel && unlockableLevel <= m_Level)
                    {
                        rewardCallback(m_Unlockables[i]);

                        string unlockableId = m_Unlockables[i].GetUnlockableId();
                        // If several commanders or arenas are crossed at once, the last one in
                        // list order is the one left in the pref.
                        if (unlockableId.StartsWith("commander"))
                        {
                            PlayerPrefsWrapper.SetString("progression_commander_new", unlockableId);
                        }
                        else if (unlockableId.StartsWith("arena"))
                        {
                            PlayerPrefsWrapper.SetString("progression_arena_new", unlockableId);
                        }
                    }
                }
            }
        }
    }

}
