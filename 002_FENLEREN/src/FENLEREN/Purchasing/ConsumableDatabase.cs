using FENLEREN.Debugging;
using FENLEREN.Utils;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace FENLEREN.Purchasing
{
    /// <summary>
    /// Database containing definitions of all consumables in the game
    /// </summary>
    public class ConsumableDatabase : ScriptableSingleton<ConsumableDatabase>
    {
        /// <summary>
        /// The different types of consumables
        /// </summary>
        public string[] m_ConsumableTypes;

        /// <summary>
        /// Returns a consumable keyword at random
        /// </summary>
        /// <returns></returns>
        public string GetRandomConsumable()
        {
            // Random.Range with int bounds excludes the upper bound, so i stays in 0..Length-1; an
            // empty array gives 0 and the index throws.
            int i = UnityEngine.Random.Range(0, m_ConsumableTypes.Length);
            return m_ConsumableTypes[i];
        }
    }
}
