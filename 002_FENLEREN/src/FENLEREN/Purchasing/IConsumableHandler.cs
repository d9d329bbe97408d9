/*
 * Contract for a backend that loads, uses and credits consumables after purchases, reporting
 * results through a callback and an update event.
 */
using System;

namespace FENLEREN.Purchasing
{
	public interface IConsumableHandler
	{
		void Init();

		void LoadConsumables();

		void UseConsumable(string consumableType, int count, Action<bool> callback);

		void PurchaseCompleted(ProductMetadata product, StoreReceipt receipt);

		void MockConsumablePurchase(string consumableType, int amount = 1);

		event Action<ConsumableList> OnConsumablesUpdated;

		void Destroy();
	}
}
