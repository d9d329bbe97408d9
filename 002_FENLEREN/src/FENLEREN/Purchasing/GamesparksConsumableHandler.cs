using UnityEngine;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using UnityEngine.Purchasing;

/// <summary>
/// Handles purchases of consumables through GamesparksController
/// </summary>
namespace FENLEREN.Purchasing
{
    /// <summary>
    /// The balance lives on the GameSparks server; m_List is only a copy rebuilt from each
    /// account-details reply.
    /// </summary>
    public class GamesparksConsumableHandler : IConsumableHandler
    {
        /// <summary>
        /// Stores a list of all virtual currencies (gems, coins) the player currently has
        /// </summary>
        private ConsumableList m_List = new ConsumableList();

        public event System.Action<ConsumableList> OnConsumablesUpdated;

        /// <summary>
        /// Subscribe to necessary events
        /// </summary>
        public void Init()
        {
            // Balances are first loaded only after GameSparks authenticates, so the list is empty
            // until then.
            GameSparks.Core.GS.GameSparksAuthenticated += OnGameSparksAuthenticated;
        }

        /// <summary>
        /// Unsubscribe from necessary events when the game is exited
        /// </summary>
        public void Destroy()
        {
            // Must pair with Init, because the static event otherwise keeps a reference to this
            // handler and keeps calling it.
            GameSparks.Core.GS.GameSparksAuthenticated -= OnGameSparksAuthenticated;
        }

        /// <summary>
        /// Called after gamesparks is authenticated
        /// </summary>
        /// <param name="playerId"></param>
        private void OnGameSparksAuthenticated(string playerId)
        {
            LoadConsumables();
        }

        /// <summary>
        /// Loads a list of consumables from Gamesparks
        /// </summary>
        public void LoadConsumables()
        {
            new GameSparks.Api.Requests.AccountDetailsRequest().Send(AccountDetailsResponseCallback);
        }

        /// <summary>
        /// Callback when Gamesparks returns the list of consumables for the local player
        /// </summary>
        /// <param name="response"></param>
        private void AccountDetailsResponseCallback(GameSparks.Api.Responses.AccountDetailsResponse response)
        {
            // The list is replaced before the error check, so a failed reply leaves an empty list
            // and raises no update event.
            m_List = new ConsumableList();
            if (!response.HasErrors)
            {
                if (response.VirtualGoods.BaseData != null)
                {
                    foreach (var kvp in response.VirtualGoods.BaseData)
                    {
                        // Each server value is turned to text and parsed; a value that is not an
                        // int throws FormatException and stops the loop.
                        int amount = int.Parse(kvp.Value.ToString());
                        m_List.AddAmount(kvp.Key, amount);
                    }
                }

                // Listeners are notified only for a reply without errors.
                if (OnConsumablesUpdated != null)
                    OnConsumablesUpdated(m_List);
            }
        }

        /// <summary>
        /// Simulates the player having bought a consumable virtual currency
        /// </summary>
        /// <param name="consumableType"></param>
        /// <param name="amount"></param>
        public void MockConsumablePurchase(string consumableType, int amount = 1)
        {
        }

        /// <summary>
        /// Called after a player has bought a consumable through IAPController
        /// </summary>
        /// <param name="product"></param>
        /// <param name="receipt"></param>
        public void PurchaseCompleted(ProductMetadata product, StoreReceipt receipt)
        {
            M.Log("IAP.GamesparksConsumableHandler", "GS consumable handler purchase complete: " + receipt.ToString());

            // The receipt is forwarded as a Google Play purchase; the local balance changes only
            // after GameSparks accepts it and the reload completes.
            HandleGooglePlayPurchase(receipt);
        }

        /// <summary>
        /// Sends the latest StoreReceipt for a virtual good to Gamesparks
        /// to verify and record transaction on Apple Store
        /// </summary>
        /// <param name="receipt"></param>
        private void HandleApplePurchase(StoreReceipt receipt)
        {
            string payload = receipt.GetApplePayload();
            // An empty Apple payload is logged and no request is sent, so the balance is not
            // refreshed.
            if (payload != "")
            {
                bool sandbox = false;
                new GameSparks.Api.Requests.IOSBuyGoodsRequest()
                .SetReceipt(payload)
                .SetSandbox(sandbox)
                .Send(HandlePurchaseVirtualGoodResponse);
            }
            else
                M.Log("IAP.GamesparksConsumableHandler", "Gameparks consumable handler: payload empty!");
        }

        /// <summary>
        /// Sends the latest StoreReceipt for a virtual good to Gamesparks
        /// to verify and record transaction on Google Play
        /// </summary>
        /// <param name="receipt"></param>
        private void HandleGooglePlayPurchase(StoreReceipt receipt)
        {
            StoreReceipt.SGooglePayload payload = receipt.GetGooglePayload();

            // With an empty payload nothing reaches GameSparks and the balance stays as it was.
            if (payload.IsNotEmpty())
            {
                new GameSparks.Api.Requests.GooglePlayBuyGoodsRequest()
                .SetSignature(payload.signature)
                .SetSignedData(payload.json)
                .Send(HandlePurchaseVirtualGoodResponse);
            }
            else
            {
                M.LogWarning("IAP.GamesparksConsumableHandler", "GameSparks consumable handler: purchase not handled! receipt was not passed to GameSparks for validation (unsupported platform / fake purchase?)");
            }
        }

        /// <summary>
        /// Sends the latest StoreReceipt for a virtual good to Gamesparks
        /// to verify and record transaction on Steam
        /// </summary>
        /// <param name="receipt"></param>
        private void HandleSteamPurchase(StoreReceipt receipt)
        {
            // The receipt's text is used as the Steam order id; an empty one sends no request.
            if (receipt.ToString() != "")
            {
                new GameSparks.Api.Requests.SteamBuyGoodsRequest()
                    .SetOrderId(receipt.ToString())
                    .Send(HandlePurchaseVirtualGoodResponse);
            }
        }

        /// <summary>
        /// Callback after Gamesparks has processed a virtual good purchase
        /// </summary>
        /// <param name="response"></param>
        private void HandlePurchaseVirtualGoodResponse(GameSparks.Api.Responses.BuyVirtualGoodResponse response)
        {
            // The balance is reloaded from the server rather than adjusted locally, so the list
            // always mirrors the server.
            if (!response.HasErrors)
                LoadConsumables();
        }

        /// <summary>
        /// Subtracts a the specified amount from the consumable type
        /// Checks server for user consumable balance, if succesful calls callback
        /// </summary>
        /// <param name="consumableType"></param>
        /// <param name="amount"></param>
        /// <param name="callback"></param>
        public void UseConsumable(string consumableType, int amount, System.Action<bool> callback)
        {
            // Only one consume request may be pending; a call made while one is pending is dropped
            // and its callback is never invoked.
            if (m_ConsumeResultCallback == null)
            {
                m_ConsumeResultCallback = callback;

                new GameSparks.Api.Requests.ConsumeVirtualGoodRequest()
                    .SetQuantity(amount)
                    .SetShortCode(consumableType)
                    .Send(UseConsumableResponse);
            }
            else
            {
                M.Log("IAP.GamesparksConsumableHandler", "previous consume callback was never fired - aborting");
            }

        }

        /// <summary>
        /// Non-null exactly while a consume request is pending.
        /// </summary>
        private System.Action<bool> m_ConsumeResultCallback;

        /// <summary>
        /// Called after Gamesparks has processed the virtual good consumption
        /// </summary>
        /// <param name="response"></param>
        private void UseConsumableResponse(GameSparks.Api.Responses.ConsumeVirtualGoodResponse response)
        {
            bool success = !response.HasErrors;

            if (m_ConsumeResultCallback != null)
                m_ConsumeResultCallback(success);

            // Cleared after the callback runs so the next UseConsumable can start.
            m_ConsumeResultCallback = null;

            // The callback has already fired before this reload completes, so at callback time
            // listeners still hold the old balance.
            if (success)
                LoadConsumables();

        }
    }
}
