using FENLEREN.Debugging;
using FENLEREN.Utils;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace FENLEREN.Purchasing
{
    /// <summary>
    /// Handles the purchasing, and keeping track of, of consumables (In-game currency, etc)
    /// Saves data locally
    /// </summary>
    public class LocalConsumableHandler : IConsumableHandler
    {
        /// <summary>
        /// Renaming this file makes existing players start with an empty balance, since the old
        /// file is no longer read.
        /// </summary>
        private const string kFilename = "clue.dat";

        /// <summary>
        /// Stores a list of all virtual currencies (gems, coins) the player currently has
        /// </summary>
        private ConsumableList m_List = new ConsumableList();

        public event System.Action<ConsumableList> OnConsumablesUpdated;

        /// <summary>
        /// Loads the saved consumables
        /// </summary>
        public void Init()
        {
            LoadConsumables();
        }

        /// <summary>
        /// Empty: this handler subscribes to no events.
        /// </summary>
        public void Destroy()
        {
        }

        /// <summary>
        /// Loads a list of consumables from local storage
        /// </summary>
        public void LoadConsumables()
        {
            m_List = new ConsumableList();
            string json = SecureStorage.Load(kFilename);
            // An empty string means no file or an unexpected header, so the balance stays empty.
            if (json != "")
                m_List = JsonUtility.FromJson<ConsumableList>(json);

            if (OnConsumablesUpdated != null)
                OnConsumablesUpdated(m_List);
        }

        /// <summary>
        /// Called after a player has bought a consumable through IAPController
        /// </summary>
        /// <param name="product"></param>
        /// <param name="receipt"></param>
        public void PurchaseCompleted(ProductMetadata product, StoreReceipt receipt)
        {
            // Reloading first applies the increment to the stored balance; listeners are notified
            // by this reload, before the purchase is added, and not again afterwards.
            LoadConsumables();
            m_List.AddAmount(product.consumable_type, product.amount);
            SaveConsumables();
        }

        /// <summary>
        /// Simulates the player having bought a consumable virtual currency
        /// </summary>
        /// <param name="consumableType"></param>
        /// <param name="amount"></param>
        public void MockConsumablePurchase(string consumableType, int amount = 1)
        {
            LoadConsumables();

            m_List.AddAmount(consumableType, amount);

            SaveConsumables();
        }

        /// <summary>
        /// Subtracts a the specified amount from the consumable type
        /// </summary>
        /// <param name="consumableType"></param>
        /// <param name="amount"></param>
        /// <param name="callback"></param>
        public void UseConsumable(string consumableType, int amount, System.Action<bool> callback)
        {
            bool success = false;

            // Works on the in-memory list without reloading; the file is written only when the
            // subtraction succeeded.
            if (m_List.SubtractAmount(consumableType, amount))
            {
                SaveConsumables();
                success = true;
            }

            // callback must not be null; it runs before listeners receive the updated list.
            callback(success);

            if (OnConsumablesUpdated != null)
                OnConsumablesUpdated(m_List);
        }

        /// <summary>
        /// Saves consumables to local storage
        /// </summary>
        private void SaveConsumables()
        {
            string json = JsonUtility.ToJson(m_List);
            SecureStorage.Save(kFilename, json);
        }
    }
}
