/*
 * Models an analytics event as a name plus named parameters. The purchase subclass carries store
 * and transaction details in fields instead of parameters. AddParameter returns the event, so
 * calls can be chained. Adding the same name twice throws, because Dictionary.Add rejects
 * duplicate keys.
 */
using System.Collections.Generic;

namespace FENLEREN.Analytics
{
	public class AnalyticsEvent
	{
		public string Name;
		public Dictionary<string, object> Parameters = new Dictionary<string, object>();

		public AnalyticsEvent(string name)
		{
			Name = name;
		}

		public virtual AnalyticsEvent AddParameter(string name, object value)
		{
			Parameters.Add(name, value);
			return this;
		}

		public override string ToString()
		{
			string parametersStr = "";

			// Builds text such as "a: 1, b: x", with separators only between entries.
			foreach (var item in Parameters)
			{
				if (parametersStr != "")
					parametersStr += ", ";
				parametersStr += item.Key + ": " + item.Value;
			}

			return string.Format("'{0}', parameters: '{1}'", Name, parametersStr);
		}
	}

	public class AnalyticsPurchaseEvent : AnalyticsEvent
	{
		public int Quantity;
		public float Price;
		public string ProductId;

		public string TransactionId;
		public string Currency;
		public string Store;

		public string PriceFormatted;

		public AnalyticsPurchaseEvent(int quantity, float price, string productId, string transactionId, string currency, string store, string priceFormatted = "")
			: base("")
		{
			Quantity = quantity;
			Price = price;
			ProductId = productId;
			TransactionId = transactionId;
			Currency = currency;
			Store = store;
			PriceFormatted = priceFormatted;
		}

		public override string ToString()
		{
			return string.Format("'PurchaseEvent', product id: '{0}'", ProductId);
		}
	}
}
