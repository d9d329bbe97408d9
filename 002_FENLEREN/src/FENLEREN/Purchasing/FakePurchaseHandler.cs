/*
 * Simulates a store for testing. Products come from the metadata passed to Init, prices are fixed,
 * and ownership is an in-memory list of product ids bought since construction. Purchase looks the
 * product up and runs the confirmation coroutine supplied to the constructor. After a 0.5 second
 * wait it raises success or failure, according to the bool that coroutine reported. Success adds
 * the id to the owned list, so IsOwned turns true only after a completed fake purchase. All
 * coroutines run through CoroutineExecutor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FENLEREN.Debugging;
using UnityEngine;
using FENLEREN.Utils;

namespace FENLEREN.Purchasing
{
    public class FakePurchaseHandler : IPurchaseHandler
    {
        private ProductMetadata[] m_Products;
        private List<string> m_FakeReceipts = new List<string>();

        public event Action<ProductMetadata, StoreReceipt, bool> OnPurchaseSucceeded;
        public event Action<ProductMetadata, string> OnPurchaseFailed;
        public event Action OnInitialized;

        /// <summary>
        /// Holds the id of the one purchase in progress. DelayedResult reads it and resets it to
        /// empty, so a second Purchase started before the first resolves replaces it.
        /// </summary>
        private string m_PendingPurchaseId = "";

        /// <summary>
        /// Given a callback that takes the user's yes/no answer, returns the coroutine that gathers
        /// that answer. Purchase runs it before any result is raised.
        /// </summary>
        private Func<Action<bool>, IEnumerator> m_PurchaseConfirmationDelegate;
        
        public FakePurchaseHandler(Func<Action<bool>, IEnumerator> purchaseConfirmationDelegate)
        {
            m_PurchaseConfirmationDelegate = purchaseConfirmationDelegate;
        }
        
        public void Init(IReceiptValidator[] receiptValidators, ProductMetadata[] products)
        {
            M.Log("IAP.FakePurchaseHandler", "Init");
            m_Products = products;

            // Raised synchronously, so listeners must subscribe before Init is called.
            if (OnInitialized != null) OnInitialized();
        }

        public bool IsInitialized()
        {
            return true;
        }
        
        ProductMetadata GetProductMetadataById(string productId)
        {
            for (var i = 0; i < m_Products.Length; i++)
            {
                if (m_Products[i].GetProductID() == productId)
                {
                    return m_Products[i];
                }
            }

            return null;
        }
        
        public void PrintReceipts()
        {
        }

        public bool IsOwned(string productId, bool verifyReceipt)
        {
            // verifyReceipt is not consulted. Ownership only means that a fake purchase of this id
            // succeeded.
            return m_FakeReceipts.Contains(productId);
        }

        public string GetLocalizedPriceString(string productId)
        {
            return "0.00";
        }

        public Decimal GetLocalizedPrice(string productId)
        {
            return (Decimal) 0.0;
        }

        public string GetIsoCurrencyCode(string productId)
        {
            return "GBP";
        }

        public string GetLocalizedDescription(string productId)
        {
            // Produces text such as "coins (100)" for consumable_type "coins" and amount 100.
            return GetProductMetadataById(productId).consumable_type + " ("+GetProductMetadataById(productId).amount+")";
        }

        public string GetLocalizedTitle(string productId)
        {
            return GetProductMetadataById(productId).consumable_type + " ("+GetProductMetadataById(productId).amount+")";
        }

        IEnumerator _PurchaseConfirmationRoutine(Action<bool> callback)
        {
            yield return m_PurchaseConfirmationDelegate(delegate(bool result)
            {
                callback(result);
            });
        }

        IEnumerator DelayedResult(bool result, float delay)
        {
            // Looked up before the wait, so the product reported is the one pending when the delay
            // starts.
            var product = GetProductMetadataById(m_PendingPurchaseId);
            yield return new WaitForSeconds(delay);
            if (result)
            {
                m_FakeReceipts.Add(m_PendingPurchaseId);
                
                if (OnPurchaseSucceeded != null)
                {
                    // An empty string skips JSON parsing, so this receipt carries no store,
                    // transaction id or payload.
                    var receipt = new StoreReceipt("");
                    OnPurchaseSucceeded(product, receipt, false);
                }
            }
            else
            {
                if (OnPurchaseFailed != null) OnPurchaseFailed(product, "Intentional fail");
            }

            m_PendingPurchaseId = "";
        }
        
        public void RestorePurchases(Action<bool> callback)
        {
            callback(true);
        }

        public void Purchase(string productId)
        {
            var product = GetProductMetadataById(productId);
            // An unknown id raises neither success nor failure.
            if (product != null)
            {
                m_PendingPurchaseId = productId;
                CoroutineExecutor.Instance.StartRoutine(_PurchaseConfirmationRoutine(delegate(bool result)
                {
                    CoroutineExecutor.Instance.StartRoutine(DelayedResult(result, 0.5f));
                }));
            }
        }
    }
}
