/*
 * Lists the store product kinds: consumable, non-consumable and subscription.
 */
namespace FENLEREN.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}
}
