using GameSparks.Core;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FENLEREN.Purchasing
{
    /// <summary>
    /// Keeps track of the virtual goods the local player owns through Gamesparks
    /// </summary>
    public class GamesparksGoodsHandler : Singleton<GamesparksGoodsHandler>
    {
        /// <summary>
        /// PlayerPrefs key of the locally cached owned goods; changing it leaves previously saved
        /// goods unread.
        /// </summary>
        private const string k_SteamVirtualGoods = "SteamVirtualGoods";
        private List<string> m_PlayerPrefsVirtualGoodsSaved = new List<string>();
        /// <summary>
        /// Appended to on every account-details reply and never cleared; IsOwned only tests
        /// membership, so repeated keys do not change its result.
        /// </summary>
        private List<string> m_OwnedVirtualGoods = new List<string>();

        public event System.Action<List<string>> OnVirtualGoodsUpdated;

        public void Init(ProductMetadata[] products)
        {
            // we need to listen for purchase events because we may need to notify Gamesparks
            Singleton<IAPController>.Instance.OnPurchaseSucceeded += OnPurchaseSucceeded;

            // subscribe to Gamesparks authentication so we can update the virtual goods we own
            GS.GameSparksAuthenticated += OnGameSparksAuthenticated;


            // Loads the local cache at startup so IsOwned can answer before GameSparks
            // authenticates.
            UpdateCachedVirtualGoods(products);
        }

        /// <summary>
        /// Called after gamesparks is authenticated
        /// </summary>
        /// <param name="playerId"></param>
        private void OnGameSparksAuthenticated(string playerId)
        {
            RetrieveVirtualGoods();
        }

        /// <summary>
        /// Called after IAPController successfully purchases a product
        /// </summary>
        /// <param name="product"></param>
        /// <param name="isStartupCheck"></param>
        private void OnPurchaseSucceeded(ProductMetadata product, bool isStartupCheck)
        {
            // Every successful purchase, including startup checks, triggers a full fetch of owned
            // goods.
            RetrieveVirtualGoods();
        }

        /// <summary>
        /// Retrieves a list of all virtual goods the local player currently has from Gamesparks
        /// </summary>
        private void RetrieveVirtualGoods()
        {
            new GameSparks.Api.Requests.AccountDetailsRequest().Send(AccountDetailsResponseCallback);
        }

        /// <summary>
        /// Callback when Gamesparks returns the list of virtual goods for the local player
        /// </summary>
        /// <param name="response"></param>
        private void AccountDetailsResponseCallback(GameSparks.Api.Responses.AccountDetailsResponse response)
        {
            if (!response.HasErrors)
            {
                if (response.VirtualGoods.BaseData != null)
                {
                    foreach (var kvp in response.VirtualGoods.BaseData)
                    {
                        m_OwnedVirtualGoods.Add(kvp.Key);
                        // Each owned good is mirrored into the local cache, which is saved once
                        // after the loop.
                        SavePurchasedVirtualGood(kvp.Key);
                    }

                    PlayerPrefsSerializer.Save(k_SteamVirtualGoods, m_PlayerPrefsVirtualGoodsSaved);
                }
                
                // Fires even when BaseData is null, with the owned list unchanged.
                if (OnVirtualGoodsUpdated != null)
                    OnVirtualGoodsUpdated(m_OwnedVirtualGoods);
            }
        }

        /// <summary>
        /// Returns true if the local player produc is owned
        /// </summary>
        /// <param name="productId"></param>
        public bool IsOwned(string productId)
        {
            // The local cache is checked first so ownership is known before, or without, a server
            // reply.
            if(m_PlayerPrefsVirtualGoodsSaved != null && m_PlayerPrefsVirtualGoodsSaved.Contains(productId))
            {
                return true;
            }
            else if(m_OwnedVirtualGoods != null)
            {
                for (int i = 0; i < m_OwnedVirtualGoods.Count; i++)
                {
                    if (productId == m_OwnedVirtualGoods[i])
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves a virtual good in PlayerPrefs to query from
        /// We can't always instantly query from Gamesparks so we save locally
        /// </summary>
        /// <param name="productId"></param>
        public void SavePurchasedVirtualGood(string productId)
        {
            if(m_PlayerPrefsVirtualGoodsSaved == null)
                m_PlayerPrefsVirtualGoodsSaved = new List<string>();

            if (!m_PlayerPrefsVirtualGoodsSaved.Contains(productId))
                m_PlayerPrefsVirtualGoodsSaved.Add(productId);
        }

        private void UpdateCachedVirtualGoods(ProductMetadata[] products)
        {
            // The saved cache replaces whatever the in-memory list held.
            m_PlayerPrefsVirtualGoodsSaved = PlayerPrefsSerializer.Load<List<string>>(k_SteamVirtualGoods);

            // Search through all non-consumable products players already own. 
            for (int i = 0; i < products.Length; i++)
            {
                // Store products with a receipt count as owned even if GameSparks has not reported
                // them; they reach PlayerPrefs only on the next account-details save.
                if(products[i].hasReceipt && !m_PlayerPrefsVirtualGoodsSaved.Contains(products[i].GetProductID()))
                    m_PlayerPrefsVirtualGoodsSaved.Add(products[i].GetProductID());
            }
        }
    }
}
