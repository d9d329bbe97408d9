/*
 * Implements the purchase handler on top of Unity IAP, acting as its store listener. Init
 * registers each ProductMetadata with the configuration builder and starts initialization. Once
 * the store reports ready, it raises OnInitialized, refetches all products, confirms pending
 * transactions and re-validates receipts for non-consumables, re-reporting those that pass as
 * startup successes. New purchases arrive in ProcessPurchase and are run through every receipt
 * validator. UnvalidatedPurchase records track which validators have passed until all agree or one
 * fails, and the outcome sets ProductMetadata.hasReceipt and decides which event is raised.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Purchasing.Security;
using UnityEngine;
using UnityEngine.Purchasing;
using FENLEREN.Debugging;

namespace FENLEREN.Purchasing
{
    public class UnityPurchaseHandler : IPurchaseHandler, IStoreListener
    {
        private IStoreController m_StoreController;
        private IExtensionProvider m_ExtensionProvider;
        private IReceiptValidator[] m_ReceiptValidators;
		private ProductMetadata[] m_Products;
        
		public event Action<ProductMetadata, StoreReceipt, bool> OnPurchaseSucceeded;
        
		public event Action<ProductMetadata, string> OnPurchaseFailed;

		public event Action OnInitialized;
		
        public void Init(IReceiptValidator[] receiptValidators, ProductMetadata[] products)
        {
            M.Log("IAP.UnityPurchaseHandler", "Init");
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            m_ReceiptValidators = receiptValidators;
            m_Products = products;
            
            for (var i = 0; i < m_Products.Length; i++)
            {
                M.Log("IAP.UnityPurchaseHandler", "Adding product "+m_Products[i].GetProductID());
                // The cast maps by numeric value, so the project's ProductType members must be in
                // the same order as Unity's.
                builder.AddProduct(m_Products[i].GetProductID(), (UnityEngine.Purchasing.ProductType)m_Products[i].GetProductType());
            }
            
            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsInitialized()
        {
            // Both are set together in OnInitialized. Until then every store lookup below returns
            // null or an empty value.
            return m_StoreController != null && m_ExtensionProvider != null;
        }

        Product GetUnityProductById(string productId)
        {
            if (IsInitialized())
            {
                for (var i = 0; i < m_StoreController.products.all.Length; i++)
                {
                    if (m_StoreController.products.all[i].definition.id == productId)
                    {
                        return m_StoreController.products.all[i];
                    }
                }
            }

            return null;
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

        public bool IsOwned(string productId, bool verifyReceipt)
        {
            var metadata = GetProductMetadataById(productId);

            bool owned = true;
            if (verifyReceipt)
            {
                string receipt = "";
                
                var product = GetUnityProductById(productId);
                if (product != null)
                {
                    receipt = product.receipt;
                }

                // owned is the AND of every validator's immediate return. Validators that call
                // back synchronously also update hasReceipt before it is read below. An empty or
                // missing receipt gives false without validating.
                owned = !string.IsNullOrEmpty(receipt) && _ValidateReceipt(metadata, receipt, true); 
            }

            if (!owned && !verifyReceipt)
            {
                string __receipt = "";
                
                var __product = GetUnityProductById(productId);
                if (__product != null)
                {
                    __receipt = __product.receipt;
                }

                owned = !string.IsNullOrEmpty(__receipt) && _ValidateReceipt(metadata, __receipt, true);
            }

            // Requires metadata to be known. With verifyReceipt false, owned stays true, so the
            // result reduces to the hasReceipt flag.
            return metadata.hasReceipt && owned;
        }

        public string GetLocalizedPriceString(string productId)
        {
            var product = GetUnityProductById(productId);
            if (product != null)
            {
                return product.metadata.localizedPriceString;
            }

            return "";
        }

        public Decimal GetLocalizedPrice(string productId)
        {
            var product = GetUnityProductById(productId);
            if (product != null)
            {
                return product.metadata.localizedPrice;
            }
            return 0;
        }

        public string GetIsoCurrencyCode(string productId)
        {
            var product = GetUnityProductById(productId);
            if (product != null)
            {
                return product.metadata.isoCurrencyCode;
            }

            return "";
        }

        public string GetLocalizedDescription(string productId)
        {
            var product = GetUnityProductById(productId);
            if (product != null)
            {
                return product.metadata.localizedDescription;
            }

            return "";
        }

        public string GetLocalizedTitle(string productId)
        {
            var product = GetUnityProductById(productId);
            if (product != null)
            {
                // Removes every bracketed group, each matched lazily to its nearest closing
                // bracket. For example, "Gold Pack (App)" becomes "Gold Pack " with the trailing
                // space kept.
                return Regex.Replace(product.metadata.localizedTitle, "\\((.*?)\\)", "");
            }

            return "";
        }

        public void RestorePurchases(Action<bool> callback)
        {
            // Restore is not supported by this handler, which reports false at once.
            callback(false);
        }

        public void Purchase(string productId)
        {
            if (IsInitialized())
            {
                m_StoreController.InitiatePurchase(productId);
            }
            else
            {
			    M.LogWarning("IAP.UnityPurchaseHandler", "Initiate purchase failed - Unity IAP not initialized");
				var product = GetProductMetadataById(productId);
				// The metadata may be null when the id is not one of the registered products.
				if (OnPurchaseFailed != null) OnPurchaseFailed(product, "Store not initialized");
            }
        }

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            M.Log("IAP.UnityPurchaseHandler", "store initialized!");
            m_StoreController = controller;
            m_ExtensionProvider = extensions;

            // Raised before the refetch and receipt checks, so listeners see the store ready
            // before any startup success events.
            if (OnInitialized != null) OnInitialized();

            _RefetchIAPS();
        }
        
        void _RefetchIAPS()
        {
            HashSet<ProductDefinition> fetchList = new HashSet<ProductDefinition>();
            foreach (var product in m_StoreController.products.all)
            {
                fetchList.Add(product.definition);
            }

            // Re-requests every known product definition. Pending purchases are confirmed and
            // receipts verified only after this fetch succeeds.
            m_StoreController.FetchAdditionalProducts(fetchList, _FetchCallback, _FetchFailCallback);
        }

        void _FetchFailCallback(InitializationFailureReason obj)
        {
            // On failure nothing else happens: pending purchases stay unconfirmed and no startup
            // receipt checks run.
            M.Log("IAP.UnityPurchaseHandler", "_FetchFailCallback");
        }

        void _FetchCallback()
        {
            M.Log("IAP.UnityPurchaseHandler", "_FetchCallback");
            foreach (var product in m_StoreController.products.all)
            {
                // Confirms each product, clearing any transaction that ProcessPurchase left
                // Pending, for example because no success listener was attached yet.
                m_StoreController.ConfirmPendingPurchase(product);
            }
            
            _VerifyReceipts(true);
        }

        void _VerifyReceipts(bool isStartupCheck)
        {
            for (var i = 0; i < m_Products.Length; i++)
            {
                var pm = m_Products[i];
                // Only non-consumables are checked here.
                if (pm.product_type != ProductType.NonConsumable) continue;

                var receipt = "";
                
                var product = GetUnityProductById(pm.product_id);
                if (product != null && product.hasReceipt)
                {
                    receipt = product.receipt;
                }

                if (receipt != "")
                {
                    // defaultReturnValue true makes validators that cannot check yet, such as
                    // GameSparks before authentication, answer success at once instead of
                    // queueing.
                    _ValidateReceipt(pm, receipt, true, ((result, reason) =>
                    {
                        // _ValidateReceipt sets hasReceipt just before this callback when all
                        // validators passed. It is false after a failure, so no event fires then.
                        if (pm.hasReceipt)
                        {
                            if (OnPurchaseSucceeded != null)
                            {
                                OnPurchaseSucceeded(pm, new StoreReceipt(receipt), isStartupCheck);
                            }
                        }
                    }));
                }

            }
        }
        
        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            M.LogF("IAP.UnityPurchaseHandler", "store init failed with reason '{0}'", error);
        }

        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            M.LogF("IAP.UnityPurchaseHandler", "Purchase fail: '{0}', reason: '{1}'", product.definition.id, reason);
            var metadata = GetProductMetadataById(product.definition.id);
            if (OnPurchaseFailed != null)
            {
                OnPurchaseFailed(metadata, reason.ToString());
            }
            else M.LogWarning("IAP.UnityPurchaseHandler", "Purchase failed but no one listened!");
        }

        /// <summary>
        /// In-flight validations. An entry is removed on the first failure or once every validator
        /// passes, and callbacks for removed entries are ignored.
        /// </summary>
        List<UnvalidatedPurchase> m_UnvalidatedPurchases = new List<UnvalidatedPurchase>();

        bool _ValidateReceipt(ProductMetadata product, string receipt, bool defaultReturnValue, Action<bool, string> callback = null)
        {
            var unvalidatedPurchase = new UnvalidatedPurchase(product, receipt);
            m_UnvalidatedPurchases.Add(unvalidatedPurchase);
            
            // Starts true and is ANDed with each validator's immediate return. With no validators
            // it stays true and the callback never runs.
            bool returnVal = true;
            for (var i = 0; i < m_ReceiptValidators.Length; i++)
            {
                var rv = m_ReceiptValidators[i];
                returnVal &= rv.Validate(product, receipt, defaultReturnValue, delegate(bool result)
                {
                    if (m_UnvalidatedPurchases.Contains(unvalidatedPurchase))
                    {
                        if (result)
                        {
                            // Validators are counted by type name as each success arrives. With
                            // two validators, the local one passes at once (1 of 2) and GameSparks
                            // passes later (2 of 2), so the purchase succeeds. If GameSparks fails
                            // first, the entry is removed and a later local pass is ignored.
                            unvalidatedPurchase.PassedValidation(rv.GetType().ToString());
                            if (unvalidatedPurchase.GetValidationsPassed().Length ==
                                m_ReceiptValidators.Length)
                            {
                                m_UnvalidatedPurchases.Remove(unvalidatedPurchase);
                                product.hasReceipt = true;
                                if (callback != null) callback(true, "");
                            }
                        }
                        else
                        {
                            m_UnvalidatedPurchases.Remove(unvalidatedPurchase);
                            // One failure decides the outcome, and the failing validator's type
                            // name is passed as the reason.
                            product.hasReceipt = false;
                            if (callback != null) callback(false, rv.GetType().ToString());
                        }
                    }
                });
            }

            return returnVal;
        }
        
        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args)
        {
            var metadata = GetProductMetadataById(args.purchasedProduct.definition.id);
            if (metadata != null && OnPurchaseSucceeded != null)
            {
                StoreReceipt receipt = new StoreReceipt(args.purchasedProduct.receipt);
                
                // defaultReturnValue false makes validators that cannot check yet defer rather
                // than assume success.
                _ValidateReceipt(metadata, receipt.ToString(), false, ((result, reason) =>
                {
                    if (result)
                    {
                        OnPurchaseSucceeded(metadata, receipt, false);
                    }
                    else
                    {
                        OnPurchaseFailed(metadata, "unknown");
                    }
                }));

                // Complete is returned straight away, before validation finishes, so Unity IAP
                // treats the transaction as finished whatever the validators later decide.
                return PurchaseProcessingResult.Complete;
            }
            
            // Pending keeps the transaction open in Unity IAP when the product is unknown or
            // nothing listens for success. _FetchCallback confirms such transactions at the next
            // startup.
            return PurchaseProcessingResult.Pending;
        }
    }
}
