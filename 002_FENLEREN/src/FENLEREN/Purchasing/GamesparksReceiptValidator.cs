/*
 * Validates receipts through GameSparks and gives its answer through a callback once the server
 * replies. Requests made before the GameSparks session is authenticated either get their default
 * answer at once or, when the default is false, wait in a queue. The first request queued into an
 * empty queue subscribes to the authentication event. That handler replays the whole queue once
 * GS.Authenticated is true, then unsubscribes. The bool returned is never the server's verdict,
 * only the default or an immediate false.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace FENLEREN.Purchasing
{
    public class GamesparksReceiptValidator : IReceiptValidator
    {
        struct QueuedValidation
        {
            public ProductMetadata product;
            public string receipt;
            public bool defaultReturnValue;
            public Action<bool> callback;

            public QueuedValidation(ProductMetadata product, string receipt, bool defaultReturnValue, Action<bool> callback)
            {
                this.product = product;
                this.receipt = receipt;
                this.defaultReturnValue = defaultReturnValue;
                this.callback = callback;
            }
        }

        /// <summary>
        /// FIFO of requests deferred until authentication. The handler is added only when the first
        /// item enters an empty queue, so it is subscribed once per batch.
        /// </summary>
        private Queue<QueuedValidation> m_QueuedValidations = new Queue<QueuedValidation>();

        void _OnGameSparksAuthenticated(string authToken)
        {
            if (GS.Authenticated)
            {
                // Each replayed request goes back through Validate, which now passes the
                // authentication check and sends its request, so nothing is requeued.
                while (m_QueuedValidations.Count > 0)
                {
                    Validate(m_QueuedValidations.Dequeue());
                }
                
                // Unsubscribed only after a successful drain. An event fired while still
                // unauthenticated leaves the handler in place for the next one.
                GS.GameSparksAuthenticated -= _OnGameSparksAuthenticated;
            }
        }

        bool Validate(QueuedValidation queuedValidation)
        {
            return Validate(queuedValidation.product, queuedValidation.receipt, queuedValidation.defaultReturnValue, queuedValidation.callback);
        }
        
        public bool Validate(ProductMetadata product, string receipt, bool defaultReturnValue, Action<bool> callback)
        {
            if (!GS.Authenticated)
            {
                if (!defaultReturnValue)
                {
                    if (m_QueuedValidations.Count == 0)
                    {
                        GS.GameSparksAuthenticated += _OnGameSparksAuthenticated;
                    }
                    m_QueuedValidations.Enqueue(new QueuedValidation(product, receipt, defaultReturnValue, callback));
                }
                else
                {
                    callback(defaultReturnValue);
                }
                // The caller gets the default straight away, and a queued request's callback fires
                // later.
                return defaultReturnValue;
            }
            
            var receiptObject = new StoreReceipt(receipt);
            var googlePayload = receiptObject.GetGooglePayload();
            // The signed purchase data and its signature are sent to GameSparks, which checks them
            // on the server.
            if (googlePayload.IsNotEmpty())
            {
                
                new GooglePlayBuyGoodsRequest()
                                .SetSignature(googlePayload.signature)
                                .SetSignedData(googlePayload.json)
                                .SetUniqueTransactionByPlayer(true)  //set to false for test only ... for multiple validations
                                .Send((response) => {
                                    if(response.HasErrors)
                                    {
                                        //Failed
                                        if (response.Errors.ContainsKey("verificationError") && response.Errors.GetString("verificationError") == "5") {
                                            //Duplicate transaction
                                            callback(true);
                                            return;
                                        }
                                  
                                        callback(false);
                                    }
                                    else
                                    {
                                        callback(true);
                                    }
                                });
                // The server's answer reaches only the callback. The return value is the caller's
                // default.
                return defaultReturnValue;
            }

            callback(false);
            return false;
        }
    }
}
