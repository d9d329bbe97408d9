/*
 * Serializable value pairing a consumable type key with an amount; edited copies must be written
 * back into their list.
 */
using System;

namespace FENLEREN.Purchasing
{
    [Serializable]
    public struct SConsumableData
    {
        public string consumable_type;
        public int amount;

        public SConsumableData(string type, int amount)
        {
            consumable_type = type;
            this.amount = amount;
        }
    }
}
