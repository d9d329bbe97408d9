/*
 * Contract for a store backend. Init takes receipt validators and the product list, and an
 * OnInitialized event exists. Purchases report through success or failure events, and the
 * localized price, title, description and currency code are looked up by product id.
 */
using System;
using UnityEngine;

namespace FENLEREN.Purchasing
{
	public interface IPurchaseHandler
	{
		event Action<ProductMetadata, StoreReceipt, bool> OnPurchaseSucceeded;

		event Action<ProductMetadata, string> OnPurchaseFailed;

		event Action OnInitialized;

		void Init(IReceiptValidator[] receiptValidators, ProductMetadata[] products);

		bool IsInitialized();

		void Purchase(string productId);

		void RestorePurchases(Action<bool> callback);

		bool IsOwned(string productId, bool verifyReceipt);

		string GetLocalizedPriceString(string productId);

		string GetLocalizedDescription(string productId);

		string GetLocalizedTitle(string productId);

		string GetIsoCurrencyCode(string productId);

		decimal GetLocalizedPrice(string productId);
	}
}
