// Stands in for the app store behind Unity IAP (Google Play's billing service): an in-process store whose
// purchases fail as unpaid unless a test has called MarkPaid; a paid purchase gets a Google Play style receipt
// signed with this store's RSA key (GooglePlayTangle.Data() holds the public half).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public static class StandInStore
    {
        static readonly RSA s_Key = RSA.Create(2048);
        static readonly Dictionary<string, int> s_Paid = new Dictionary<string, int>();
        /// <summary>Receipts of non-consumables bought: the account's purchases, found again at every initialisation.</summary>
        static readonly Dictionary<string, string> s_Owned = new Dictionary<string, string>();
        /// <summary>Receipts of purchases the game has not completed yet.</summary>
        internal static readonly Dictionary<string, string> s_Pending = new Dictionary<string, string>();

        internal static byte[] PublicKey => s_Key.ExportSubjectPublicKeyInfo();

        /// <summary>Records one payment for productId: the next InitiatePurchase of it succeeds.</summary>
        public static void MarkPaid(string productId) => s_Paid[productId] = s_Paid.GetValueOrDefault(productId) + 1;

        /// <summary>Whether this store signed signedData (a Google Play purchase's json and signature).</summary>
        public static bool Issued(string signedData, string signature)
        {
            try { return s_Key.VerifyData(Encoding.UTF8.GetBytes(signedData), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1); }
            catch (Exception e) when (e is FormatException || e is ArgumentNullException) { return false; }
        }

        /// <summary>Whether this store issued a Unity IAP receipt (the Product.receipt string).</summary>
        public static bool Issued(string receipt)
        {
            try { var (store, json, signature) = Parse(receipt); return store == "GooglePlay" && Issued(json, signature); }
            catch (IAPSecurityException) { return false; }
        }

        /// <summary>Forgets payments, purchases and pending purchases.</summary>
        public static void Reset() { s_Paid.Clear(); s_Owned.Clear(); s_Pending.Clear(); }

        internal static (string store, string json, string signature) Parse(string receipt)
        {
            try
            {
                var unified = JObject.Parse(receipt);
                var payload = JObject.Parse((string)unified["Payload"]);
                return ((string)unified["Store"], (string)payload["json"], (string)payload["signature"]);
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException)
            {
                throw new IAPSecurityException("Receipt data is not a Unity IAP receipt");
            }
        }

        static string IssueReceipt(string productId)
        {
            string token = Guid.NewGuid().ToString("N");
            string json = JsonConvert.SerializeObject(new
            {
                orderId = "GPA." + token.Substring(0, 20), packageName = Application.identifier, productId, purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                purchaseState = 0, purchaseToken = token
            });
            string signature = Convert.ToBase64String(s_Key.SignData(Encoding.UTF8.GetBytes(json), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            return JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = token, Payload = JsonConvert.SerializeObject(new { json, signature }) });
        }

        internal class Controller : IStoreController, IExtensionProvider
        {
            readonly IStoreListener m_Listener;
            public Controller(IStoreListener listener) { m_Listener = listener; }
            public ProductCollection products { get; } = new ProductCollection();

            /// <summary>Lists products not listed yet; every product is priced 0.99 USD, its title is its id.</summary>
            internal void Add(IEnumerable<ProductDefinition> definitions)
            {
                foreach (var d in definitions.Where(d => products.m_Products.All(p => p.definition.id != d.id)))
                    products.m_Products.Add(new Product(d, new ProductMetadata("$0.99", d.id, "", "USD", 0.99m))
                        { receipt = s_Owned.GetValueOrDefault(d.id) ?? s_Pending.GetValueOrDefault(d.id) });
            }

            public void FetchAdditionalProducts(HashSet<ProductDefinition> definitions, Action successCallback, Action<InitializationFailureReason> failCallback)
            {
                Add(definitions);
                successCallback();
            }

            public void ConfirmPendingPurchase(Product product) => s_Pending.Remove(product.definition.id);

            public void InitiatePurchase(string productId)
            {
                var product = products.m_Products.FirstOrDefault(p => p.definition.id == productId);
                PurchaseFailureReason? failure =
                    product == null ? PurchaseFailureReason.ProductUnavailable
                    : s_Pending.ContainsKey(productId) ? PurchaseFailureReason.ExistingPurchasePending
                    : product.definition.type != ProductType.Consumable && s_Owned.ContainsKey(productId) ? PurchaseFailureReason.DuplicateTransaction
                    : s_Paid.GetValueOrDefault(productId) == 0 ? PurchaseFailureReason.PaymentDeclined
                    : null;
                if (failure != null)
                {
                    m_Listener.OnPurchaseFailed(product ?? new Product(new ProductDefinition(productId, ProductType.Consumable), null), failure.Value);
                    return;
                }
                s_Paid[productId]--;
                product.receipt = IssueReceipt(productId);
                if (product.definition.type != ProductType.Consumable) s_Owned[productId] = product.receipt;
                Deliver(product);
            }

            /// <summary>The purchase stays pending until the listener answers Complete or confirms it later.</summary>
            internal void Deliver(Product product)
            {
                s_Pending[product.definition.id] = product.receipt;
                if (m_Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                    s_Pending.Remove(product.definition.id);
            }
        }
    }
}
