using FENLEREN.Debugging;
using FENLEREN.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace FENLEREN.Purchasing
{
    /// <summary>
    /// List of consumables and the amounts held of each
    /// </summary>
    [Serializable]
    public class ConsumableList
    {
        /// <summary>
        /// Holds at most one entry per consumable_type when filled through AddAmount, which merges
        /// into an existing entry instead of appending.
        /// </summary>
        public List<SConsumableData> m_Consumables = new List<SConsumableData>();

        /// <summary>
        /// Returns the amount of the specified item in this list
        /// </summary>
        /// <param name="consumableType"></param>
        /// <returns></returns>
        public int GetAmount(string consumableType)
        {
            if (HasConsumable(consumableType))
            {
                return GetDataByType(consumableType).amount;
            }
            return 0;
        }

        /// <summary>
        /// Gets the consumable data of the specified type
        /// </summary>
        /// <param name="consumableType"></param>
        /// <returns></returns>
        private SConsumableData GetDataByType(string consumableType)
        {
            foreach (SConsumableData data in m_Consumables)
            {
                if (data.consumable_type == consumableType)
                    return data;
            }

            // A missing type yields a default struct with a null type and amount 0; GetAmount
            // checks HasConsumable first, so it never returns this.
            return new SConsumableData();
        }

        /// <summary>
        /// Subtracts the specified amount of the specified item from the list
        /// If there isn't enough to take, return false
        /// </summary>
        /// <param name="consumableType"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public bool SubtractAmount(string consumableType, int amount)
        {
            if (HasConsumable(consumableType))
            {
                for (int i = 0; i < m_Consumables.Count; i++)
                {
                    if (m_Consumables[i].consumable_type == consumableType)
                    {
                        // SConsumableData is a struct, so this is a copy; the change is only
                        // stored when it is written back at index i.
                        SConsumableData data = m_Consumables[i];

                        // A request larger than the held amount leaves the entry unchanged and
                        // returns false; e.g. 3 held and 5 asked fails, 5 held and 5 asked leaves
                        // an entry of 0, which stays in the list.
                        if (data.amount - amount >= 0)
                        {
                            data.amount -= amount;
                            m_Consumables[i] = data;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the specified amount of the specified consumable to the list
        /// </summary>
        /// <param name="consumableType"></param>
        /// <param name="amount"></param>
        public void AddAmount(string consumableType, int amount)
        {
            // make sure we don't already hae this consumable
            if (HasConsumable(consumableType))
            {
                // Every entry with a matching type is increased, not only the first.
                for (int i = 0; i < m_Consumables.Count; i++)
                {
                    if (m_Consumables[i].consumable_type == consumableType)
                    {
                        SConsumableData data = m_Consumables[i];
                        data.amount = data.amount + amount;
                        m_Consumables[i] = data;
                    }
                }
            }
            else
            {
                SConsumableData newData = new SConsumableData(consumableType, amount);
                m_Consumables.Add(newData);
            }
        }

        /// <summary>
        /// Returns true if this list has the specified consumabl
        /// </summary>
        /// <param name="consumableType"></param>
        /// <returns></returns>
        public bool HasConsumable(string consumableType)
        {
            foreach (SConsumableData data in m_Consumables)
            {
                if (data.consumable_type == consumableType)
                    return true;
            }

            return false;
        }
    }
}
