/*
 * Sends analytics events to Amazon Mobile Analytics, signing in through a Cognito identity pool.
 * Initialize does nothing unless it is given options. With options, it attaches the AWS Unity
 * initializer to this object and reads the pool id, the app id and two region names. It then
 * builds the credentials and the analytics manager and registers default converters for plain and
 * purchase events. LogEvent picks a converter by the event's exact runtime type and passes it the
 * manager. Focus changes pause or resume the session once the manager exists.
 */
using System;
using System.Collections.Generic;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalytics;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using Amazon.Runtime;
using FENLEREN.Debugging;
using UnityEngine;

namespace FENLEREN.Analytics
{
	public class AmazonAnalyticsHandler : Singleton<AmazonAnalyticsHandler>, IAnalyticsHandler
	{
		string IdentityPoolId = "";
		string AppId = "";
		string CognitoRegion = "";
		string AnalyticsRegion = "";
		private MobileAnalyticsManager m_AnalyticsManager;
		private CognitoAWSCredentials m_CognitoCredentials;

		/// <summary>
		/// Keyed by exact type, so a subclass with no entry of its own is not matched by its base
		/// class's converter and only logs a warning.
		/// </summary>
		private Dictionary<Type, Action<object, AnalyticsEvent>> m_EventHandlers = new Dictionary<Type, Action<object, AnalyticsEvent>>();

		public void Initialize(Dictionary<string, string> options = null)
		{
			if(options != null)
			{
				M.Log("AnalyticsSystem.AmazonAnalyticsHandler", "Init Amazon Analytics Handler" + System.DateTime.Now.ToString("hh.mm.ss.ffffff"));
				// Attaches the AWS SDK's Unity initializer to this object before any client is
				// created below.
				UnityInitializer.AttachToGameObject(this.gameObject);

				InitAmazonTask(options, "");
			}
		}

		void InitAmazonTask(Dictionary<string, string> options, string msg)
		{
			// Sets the SDK's HTTP client to UnityWebRequest before the credentials and manager are
			// built.
			AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;
			// All four keys must be present, because the dictionary indexer throws
			// KeyNotFoundException for a missing key.
			IdentityPoolId = options["identity_pool_id"];
			AppId = options["app_id"];
			CognitoRegion = options["cognito_region"];
			AnalyticsRegion = options["analytics_region"];

			// Region strings are system names such as "us-east-1", resolved through
			// RegionEndpoint.GetBySystemName.
			m_CognitoCredentials = new CognitoAWSCredentials(IdentityPoolId, RegionEndpoint.GetBySystemName(CognitoRegion));

			m_AnalyticsManager = MobileAnalyticsManager.GetOrCreateInstance(AppId, m_CognitoCredentials, RegionEndpoint.GetBySystemName(AnalyticsRegion));

			AddCustomEventHandler(typeof(AnalyticsEvent), AmazonEventHandlers.LogEvent);
			AddCustomEventHandler(typeof(AnalyticsPurchaseEvent), AmazonEventHandlers.LogPurchaseEvent);

			M.Log("AnalyticsSystem.AmazonAnalyticsHandler", "[" + System.DateTime.Now.ToString("hh.mm.ss.ffffff") + "] End (" + msg + ") Init Amazon Analytics Handler");
		}

		public void AddCustomEventHandler(Type eventType, Action<object, AnalyticsEvent> handler)
		{
			// Registering a type twice replaces the earlier converter and logs a warning.
			if(m_EventHandlers.ContainsKey(eventType))
			{
				M.LogWarning("AnalyticsSystem.AmazonAnalyticsHandler", "overriding existing event handler for " + eventType.ToString());
				m_EventHandlers[eventType] = handler;
				return;
			}

			m_EventHandlers.Add(eventType, handler);
		}

		public void LogEvent(AnalyticsEvent analyticsEvent)
		{
			if(m_EventHandlers.ContainsKey(analyticsEvent.GetType()))
			{
				// The manager goes in as the untyped first argument, and the Amazon converters
				// cast it back.
				m_EventHandlers[analyticsEvent.GetType()].Invoke(m_AnalyticsManager, analyticsEvent);
				return;
			}

			M.LogWarning("AnalyticsSystem.AmazonAnalyticsHandler", "no event handler specified for type: " + analyticsEvent.GetType().ToString());
		}

		void OnApplicationFocus(bool focus)
		{
			// Before Initialize has built the manager, focus changes are ignored.
			if(m_AnalyticsManager != null)
			{
				if(focus)
				{
					m_AnalyticsManager.ResumeSession();
					return;
				}
				m_AnalyticsManager.PauseSession();
			}
		}

		public void Destroy()
		{

		}
	}

	public static class AmazonEventHandlers
	{
		public static void LogEvent(object system, AnalyticsEvent analyticsEvent)
		{
			var customEvent = new CustomEvent(analyticsEvent.Name);

			foreach (var i in analyticsEvent.Parameters)
			{
				// Values of these five numeric types become metrics converted to double. Any other
				// value, including bool, becomes a string attribute; a null value throws at the
				// GetType call.
				if (i.Value.GetType() == typeof(int) || i.Value.GetType() == typeof(float) || i.Value.GetType() == typeof(decimal) || i.Value.GetType() == typeof(double) ||
					i.Value.GetType() == typeof(long))
				{
					customEvent.AddMetric(i.Key, Convert.ToDouble(i.Value));
				} else
				{
					customEvent.AddAttribute(i.Key, i.Value.ToString());
				}
			}

			((MobileAnalyticsManager)system).RecordEvent(customEvent);
		}

		public static void LogPurchaseEvent(object system, AnalyticsEvent analyticsEvent)
		{
			// Exact type check, so a subclass of AnalyticsPurchaseEvent is rejected with a
			// warning.
			if (analyticsEvent.GetType() == typeof(AnalyticsPurchaseEvent))
			{
				AnalyticsPurchaseEvent purchaseEvent = (AnalyticsPurchaseEvent)analyticsEvent;
				// Quantity is sent as 1, and when PriceFormatted is empty the price's own ToString
				// text is used instead.
				var monetizationEvent = new MonetizationEvent
				{
					Quantity = 1,
					ItemPrice = purchaseEvent.Price,
					ProductId = purchaseEvent.ProductId,
					ItemPriceFormatted = purchaseEvent.PriceFormatted != "" ? purchaseEvent.PriceFormatted : purchaseEvent.Price.ToString(),
					Store = purchaseEvent.Store,
					TransactionId = purchaseEvent.TransactionId,
					Currency = purchaseEvent.Currency
				};

				((MobileAnalyticsManager)system).RecordEvent(monetizationEvent);
			} else
			{
				M.LogWarning("AnalyticsSystem.AmazonEventHandlers", "Trying to call LogPurchaseEvent but parameter is not of type AnalyticsPurchaseEvent!");
			}
		}
	}
}
