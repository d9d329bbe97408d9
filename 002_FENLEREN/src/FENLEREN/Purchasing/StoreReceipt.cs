/*
 * Wraps a store receipt JSON string with Store, TransactionID and Payload fields, parsed once in
 * the constructor with JsonUtility, and exposes store-specific views of the payload. The
 * GooglePlay payload is itself JSON holding the signed purchase data and its signature, so it is
 * parsed a second time on request.
 */
using System;
using UnityEngine;

namespace FENLEREN.Purchasing
{
    public class StoreReceipt
    {
        [Serializable]
        struct SReceipt
        {
            public string Store;
            public string TransactionID;
            public string Payload;
        }

        [Serializable]
        public struct SGooglePayload
        {
            public string json;
            public string signature;

            public bool IsNotEmpty()
            {
                return json != "" && signature != "";
            }
        }
        
        private SReceipt m_Receipt;
        private string m_ReceiptJson = "";

        public StoreReceipt(string receipt)
        {
            m_ReceiptJson = receipt;
            // An empty string is not parsed, which leaves every field of m_Receipt null.
            if (m_ReceiptJson != "")
            {
                m_Receipt = JsonUtility.FromJson<SReceipt>(m_ReceiptJson);
            }
        }

        public SGooglePayload GetGooglePayload()
        {
            if (m_Receipt.Store == "GooglePlay")
            {
                // Parsed on every call, with nothing cached.
                var deets = JsonUtility.FromJson<SGooglePayload>(m_Receipt.Payload);
                return deets;
            }
            else
            {
                return new SGooglePayload();
            }
        }

        public string GetTransactionId()
        {
            return m_Receipt.TransactionID;
        } 

        public string GetStoreName()
        {
            return m_Receipt.Store;
        }

        public string GetApplePayload()
        {
            if (m_Receipt.Store == "AppleAppStore")
            {
                return m_Receipt.Payload;
            }
            else
            {
                return "";
            }
        }

        public override string ToString()
        {
            // Returns the original JSON unchanged, so validators receive exactly what the store
            // sent.
            return m_ReceiptJson;
        }
    }
}
