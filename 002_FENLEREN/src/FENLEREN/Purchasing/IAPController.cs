/*
 * Central entry point for in-app purchases: a singleton that sits between the game and a pluggable
 * purchase handler, receipt validators and an optional consumable handler. Init subscribes to the
 * handler's events, loads product definitions from an asset bundle and hands them to the handler,
 * then starts the consumable handler. Handler results flow back through PurchaseSucceeded and
 * PurchaseFailed. These forward consumables to the consumable handler, re-raise events for the
 * game and log analytics. Consumable counts are answered from a cached list that is replaced
 * whenever the consumable handler reports an update.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using FENLEREN.AssetBundles;
using FENLEREN.Debugging;
using FENLEREN.Analytics;

namespace FENLEREN.Purchasing
{
    public class IAPController : Singleton<IAPController>
    {
        /// <summary>
        /// Starts as an empty list so counts can be queried before the consumable handler reports.
        /// It is replaced wholesale in OnConsumablesLoaded.
        /// </summary>
        private ConsumableList m_CachedConsumableList = new ConsumableList();
       
        private List<ProductMetadata> m_ProductMetadata = new List<ProductMetadata>();
        private IConsumableHandler m_ConsumableHandler;
        private IPurchaseHandler m_PurchaseHandler;
        private IReceiptValidator[] m_ReceiptValidators;

        public event Action OnProductsUpdated;
        public event Action OnConsumablesUpdated;
        public event Action<ProductMetadata, string> OnPurchaseFailed;
        public event Action<ProductMetadata, bool> OnPurchaseSucceeded;
        public event Action<ProductMetadata, StoreReceipt> OnPurchaseSucceededWithReceipt;
        
        public void Init(IPurchaseHandler purchaseHandler, IConsumableHandler consumableHandler, string productsAssetBundle, params IReceiptValidator[] receiptValidators)
        {
            M.Log("IAP.IAPController", "Init");
            m_PurchaseHandler = purchaseHandler;
            m_ReceiptValidators = receiptValidators;
            // Subscribing before LoadPurchases matters. LoadPurchases calls the handler's Init,
            // and a handler may raise OnInitialized from inside it, as FakePurchaseHandler does;
            // that event would otherwise be missed.
            m_PurchaseHandler.OnPurchaseSucceeded += PurchaseSucceeded;
            m_PurchaseHandler.OnPurchaseFailed += PurchaseFailed;
            m_PurchaseHandler.OnInitialized += OnHandlerInitialized;
            m_ConsumableHandler = consumableHandler;
            
            LoadPurchases(productsAssetBundle);            
            
            if (m_ConsumableHandler != null)
            {
                // Subscribed before Init for the same reason, so a load finished during Init still
                // updates the cache.
                m_ConsumableHandler.OnConsumablesUpdated += OnConsumablesLoaded;
                m_ConsumableHandler.Init();
            }
            else M.Log("IAP.IAPController", "No ConsumableHandler set");
        }

        void OnHandlerInitialized()
        {
            // Prices and titles come from the handler, so listeners refresh product displays when
            // it becomes ready.
            if (OnProductsUpdated != null) OnProductsUpdated();
        }

        public void ForceConsumableReload()
        {
            if (m_ConsumableHandler != null)
            {
                m_ConsumableHandler.LoadConsumables();
            }
        }

        public bool IsHandlerInitialized()
        {
            return m_PurchaseHandler.IsInitialized();
        }
        
        public void RestorePurchases(Action<bool> callback)
        {
            M.Log("IAP.IAPController", "RestorePurchases");
            m_PurchaseHandler.RestorePurchases(callback);
        }

        private void LoadPurchases(string assetBundle)
        {
            M.Log("IAP.IAPController", "LoadPurchases");
            var bundle = AssetBundleManager.Instance.LoadBundle(assetBundle);
            // Every ProductMetadata asset in the bundle becomes a product, and the list replaces
            // any previous one.
            m_ProductMetadata = new List<ProductMetadata>(bundle.LoadAllAssets<ProductMetadata>());

            m_PurchaseHandler.Init(m_ReceiptValidators, m_ProductMetadata.ToArray());
        }

        public List<ProductMetadata> GetProductMetadata()
        {
            return m_ProductMetadata;
        }

        private void PurchaseSucceeded(ProductMetadata product, StoreReceipt receipt, bool isStartupCheck)
        {
            // Only consumables with a non-empty consumable_type are credited through the
            // consumable handler. Other purchases are only reported.
            if (product.GetProductType() == ProductType.Consumable && product.consumable_type != "")
            {
                if (m_ConsumableHandler != null)
                {
                    m_ConsumableHandler?.PurchaseCompleted(product, receipt);
                }
                else M.LogWarning("IAP.IAPController", "No ConsumableHandler set!");
            }
            
            if (OnPurchaseSucceeded != null)
            {
                M.Log("IAP.IAPController", "invoking OnPurchaseSucceeded");
                OnPurchaseSucceeded(product, isStartupCheck);
            }
            else M.Log("IAP.IAPController", "PurchaseSucceeded: no event listeners");

            // Skipped when no receipt is passed.
            if (OnPurchaseSucceededWithReceipt != null && receipt != null)
            {
                OnPurchaseSucceededWithReceipt(product, receipt);
            }
            
            // Raised on every success, including the startup checks for owned non-consumables.
            if (OnProductsUpdated != null) OnProductsUpdated();

            // Startup checks re-report purchases already made, so only fresh purchases are logged
            // as analytics purchases. This call reads the receipt's transaction id and store name.
            if (!isStartupCheck)
            {
                M.Log("IAP.IAPController", "Sending AnalyticsPurchase events for "+product.GetProductID());
                Singleton<AnalyticsSystem>.Instance.LogEvent(new AnalyticsPurchaseEvent(product.GetAmount(), (float)GetLocalizedPrice(product), product.GetProductID(), receipt.GetTransactionId(), GetIsoCurrencyCode(product), receipt.GetStoreName(), GetLocalizedPriceString(product)));
            }
        }

        private void PurchaseFailed(ProductMetadata product, string reason)
        {
            M.LogWarningF("IAP.IAPController", "Purchase '{0}' failed. Reason: '{1}'", product.product_id, reason);
            
            if (OnPurchaseFailed != null)
            {
                OnPurchaseFailed(product, reason);
            }
        }
        

        void OnConsumablesLoaded(ConsumableList list)
        {
            m_CachedConsumableList = list;
            
            if (OnProductsUpdated != null) OnProductsUpdated();
            if (OnConsumablesUpdated != null) OnConsumablesUpdated();
        }

        public void Purchase(string productId)
        {
            // Logged before the handler is asked, so an attempt is recorded even if the store then
            // fails.
            Singleton<AnalyticsSystem>.Instance.LogEvent(new AnalyticsEvent("InitiatedPurchase").AddParameter("ContentType", productId));
            m_PurchaseHandler.Purchase(productId);
        }

        /// <summary>
        /// Linear search by product_id that returns null for an unknown id. IsOwned logs that case
        /// as a warning and treats it as not owned.
        /// </summary>
        public ProductMetadata GetProductMetadata(string product_id)
        {
            for (var i = 0; i < m_ProductMetadata.Count; i++)
            {
                if (m_ProductMetadata[i].product_id == product_id)
                {
                    return m_ProductMetadata[i];
                }
            }

            return null;
        }

        public bool IsOwned(string product_id, bool verifyReceipt)
        {
            var metadata = GetProductMetadata(product_id);
            if (metadata != null)
            {
                return IsOwned(metadata, verifyReceipt); 
            }

            M.LogWarningF("IAP.IAPController", "isOwned: product '{0}' not found", product_id);
            return false;
        }

        public bool IsOwned ([NotNull] ProductMetadata metadata, bool verifyReceipt)
        {
            // A consumable counts as owned while the cached count for its consumable_type is above
            // zero: 3 left gives true, 0 gives false. verifyReceipt does not apply here.
            if (metadata.GetProductType() == ProductType.Consumable)
            {
                return GetNumConsumables(metadata.consumable_type) > 0;
            }

            // Every non-consumable type defers to the handler, which decides how verifyReceipt is
            // used.
            return m_PurchaseHandler.IsOwned(metadata.product_id, verifyReceipt);
        }

        public string GetLocalizedPriceString(ProductMetadata metadata)
        {
            // A null product gives an empty price string. The other lookups below do not check for
            // null.
            if (metadata == null) return "";
            string price = m_PurchaseHandler.GetLocalizedPriceString(metadata.GetProductID());
            return price;
        }

        public Decimal GetLocalizedPrice(ProductMetadata metadata)
        {
            return m_PurchaseHandler.GetLocalizedPrice(metadata.GetProductID());
        }

        public string GetIsoCurrencyCode(ProductMetadata metadata)
        {
            return m_PurchaseHandler.GetIsoCurrencyCode(metadata.GetProductID());
        }

        public string GetLocalizedDescription(ProductMetadata metadata)
        {
            return m_PurchaseHandler.GetLocalizedDescription(metadata.GetProductID());
        }

        public string GetLocalizedTitle(ProductMetadata metadata)
        {
            return m_PurchaseHandler.GetLocalizedTitle(metadata.GetProductID());
        }

        public void UseConsumable(string consumableType, int amount, Action<bool> callback)
        {
            if (m_ConsumableHandler != null)
            {
                // The callback is not invoked when there is no consumable handler.
                m_ConsumableHandler.UseConsumable(consumableType, amount, callback);
            }
            else M.LogWarning("IAP.IAPController", "No ConsumableHandler set!");
        }

        public int GetNumConsumables(string consumableType)
        {
            // Reads the cache only. Call ForceConsumableReload to ask the handler for fresh
            // counts.
            return m_CachedConsumableList.GetAmount(consumableType);
        }
    }
}
