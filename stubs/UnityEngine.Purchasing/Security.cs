// Stands in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and for the GooglePlayTangle and
// AppleTangle classes its obfuscator generates from the store keys: the keys here are StandInStore's.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public GooglePlayReceipt(string productID, string transactionID) { this.productID = productID; this.transactionID = transactionID; }
        public string productID { get; }
        public string transactionID { get; }
    }

    /// <summary>The Google Play public key receipts are checked against: StandInStore's.</summary>
    public class GooglePlayTangle
    {
        public static byte[] Data() => StandInStore.PublicKey;
    }

    /// <summary>The Apple root certificate; StandInStore issues no Apple receipts, so there is none.</summary>
    public class AppleTangle
    {
        public static byte[] Data() => Array.Empty<byte>();
    }

    public class CrossPlatformValidator
    {
        readonly byte[] m_GooglePublicKey;
        readonly string m_AppBundleId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            m_GooglePublicKey = googlePublicKey;
            m_AppBundleId = appBundleId;
        }

        /// <summary>Checks the receipt's signature with the Google Play key and its app id; throws IAPSecurityException if it fails.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            var (store, json, signature) = StandInStore.Parse(unityIAPReceipt);
            if (store != "GooglePlay") throw new IAPSecurityException("Store not supported: " + store);
            using (var rsa = RSA.Create())
            {
                try
                {
                    rsa.ImportSubjectPublicKeyInfo(m_GooglePublicKey, out _);
                    if (rsa.VerifyData(Encoding.UTF8.GetBytes(json), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    {
                        var purchase = JObject.Parse(json);
                        if ((string)purchase["packageName"] != m_AppBundleId) throw new IAPSecurityException("Receipt is for another app");
                        return new IPurchaseReceipt[] { new GooglePlayReceipt((string)purchase["productId"], (string)purchase["orderId"]) };
                    }
                }
                catch (Exception e) when (e is CryptographicException || e is FormatException || e is ArgumentNullException) { }
            }
            throw new IAPSecurityException("Invalid receipt signature");
        }
    }
}
