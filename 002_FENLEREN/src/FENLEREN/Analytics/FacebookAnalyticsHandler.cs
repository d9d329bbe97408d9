/*
 * Passes analytics events to the Facebook SDK's app-event and purchase logging. Initialize ignores
 * its options and registers one converter for plain events and one for purchase events. LogEvent
 * picks a converter by the event's exact runtime type and passes null as the system argument,
 * because the converters call the static FB API directly. Both converters skip the SDK call while
 * FB is not initialized, so events sent before then appear only in the local log.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using FENLEREN.Debugging;

namespace FENLEREN.Analytics
{
	public class FacebookAnalyticsHandler : Singleton<FacebookAnalyticsHandler>, IAnalyticsHandler
	{
		private Dictionary<Type, Action<object, AnalyticsEvent>> m_EventHandlers = new Dictionary<Type, Action<object, AnalyticsEvent>>();

		public void Initialize(Dictionary<string, string> options = null)
		{
			M.Log("AnalyticsSystem.FacebookAnalyticsHandler", "FB analytics initializing...");

			AddCustomEventHandler(typeof(AnalyticsEvent), FacebookEventHandlers.LogEvent);
			AddCustomEventHandler(typeof(AnalyticsPurchaseEvent), FacebookEventHandlers.LogPurchaseEvent);
		}

		public void AddCustomEventHandler(Type eventType, Action<object, AnalyticsEvent> handler)
		{
			if (m_EventHandlers.ContainsKey(eventType))
			{
				M.LogWarning("AnalyticsSystem.FacebookAnalyticsHandler", "overriding existing event handler for " + eventType.ToString());
				m_EventHandlers[eventType] = handler;
				return;
			}

			m_EventHandlers.Add(eventType, handler);
		}

		public void LogEvent(AnalyticsEvent analyticsEvent)
		{
			// An exact type match is required, so subclasses without their own entry only produce
			// a warning.
			if (m_EventHandlers.ContainsKey(analyticsEvent.GetType()))
			{
				m_EventHandlers[analyticsEvent.GetType()].Invoke(null, analyticsEvent);
				return;
			}

			M.LogWarning("AnalyticsSystem.FacebookAnalyticsHandler", "no event handler specified for type: " + analyticsEvent.GetType().ToString());

		}

		public void Destroy()
		{

		}
	}

	public static class FacebookEventHandlers
	{
		public static void LogEvent(object system, AnalyticsEvent analyticsEvent)
		{
			// Special case for "sum to" events
			float? valueToSum = null;
			if(analyticsEvent.Parameters.ContainsKey("valueToSum"))
			{
				// A valueToSum parameter must be stored as a boxed float, since an int or double
				// here makes the unboxing cast throw InvalidCastException. The key also stays in
				// the parameters sent with the event.
				valueToSum = (float) analyticsEvent.Parameters["valueToSum"];
			}
			
			M.Log("AnalyticsSystem.FacebookEventHandlers", "Logging FB event: " + analyticsEvent.Name);
			if(FB.IsInitialized)
				FB.LogAppEvent(analyticsEvent.Name, valueToSum, analyticsEvent.Parameters);
		}

		public static void LogPurchaseEvent(object system, AnalyticsEvent analyticsEvent)
		{
			// Events of any other type are ignored without a warning.
			if(analyticsEvent.GetType() == typeof(AnalyticsPurchaseEvent))
			{
				AnalyticsPurchaseEvent purchaseEvent = (AnalyticsPurchaseEvent) analyticsEvent;

				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters.Add("Store", purchaseEvent.Store);
				parameters.Add("TransactionID", purchaseEvent.TransactionId);
				// Only these four fields go as parameters; price and currency are passed to
				// LogPurchase on their own.
				parameters.Add("fb_num_items", purchaseEvent.Quantity);
				parameters.Add("fb_content_id", purchaseEvent.ProductId);

				M.Log("AnalyticsSystem.FacebookEventHandlers", "Logging FB purchase: " + purchaseEvent.Price + ", " + purchaseEvent.Currency + ", " + purchaseEvent.ProductId);
				if(FB.IsInitialized)
					FB.LogPurchase(purchaseEvent.Price, purchaseEvent.Currency, parameters);
			}
		}
	}
}
