/*
 * Validates a receipt on the device with Unity IAP's CrossPlatformValidator, using the app's
 * tangle data and identifier. It succeeds only when the receipt verifies and contains an entry for
 * this product's id. The callback fires before returning with the same answer, and
 * defaultReturnValue is not used.
 */
using UnityEngine.Purchasing.Security;
using UnityEngine;

namespace FENLEREN.Purchasing
{
    public class LocalReceiptValidator : IReceiptValidator
    {
        public bool Validate(ProductMetadata product, string receipt, bool defaultReturnValue, System.Action<bool> callback)
        {
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(),
                Application.identifier);
            
            try
            {
                var result = validator.Validate(receipt.ToString());

                foreach (IPurchaseReceipt productReceipt in result)
                {
                    if (productReceipt.productID == product.product_id)
                    {
                        callback(true);
                        return true;
                    }
                }

                callback(false);
                return false;
            }
            catch (IAPSecurityException)
            {
                callback(false);
                return false;
            }
        }
    }
}
