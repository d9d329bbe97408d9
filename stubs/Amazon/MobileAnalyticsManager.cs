// Stands in for the AWS Mobile Analytics client (Amazon.MobileAnalytics.MobileAnalyticsManager): an
// analytics service that accepts events and keeps them in memory; it sends nothing.
using System.Collections.Generic;
using Amazon.Runtime;

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
	public class MobileAnalyticsManager
	{
		static readonly Dictionary<string, MobileAnalyticsManager> s_Instances = new Dictionary<string, MobileAnalyticsManager>();

		readonly List<CustomEvent> m_Events = new List<CustomEvent>();

		MobileAnalyticsManager(string appId, AWSCredentials credentials, RegionEndpoint region)
		{
			AppId = appId;
			Credentials = credentials;
			Region = region;
		}

		public string AppId { get; }

		public AWSCredentials Credentials { get; }

		public RegionEndpoint Region { get; }

		/// <summary>The events recorded so far, oldest first.</summary>
		public IReadOnlyList<CustomEvent> RecordedEvents => m_Events;

		public bool SessionPaused { get; private set; }

		/// <summary>The manager for that app id, made on first request.</summary>
		public static MobileAnalyticsManager GetOrCreateInstance(string appId, AWSCredentials credentials, RegionEndpoint region)
		{
			MobileAnalyticsManager manager;
			if (!s_Instances.TryGetValue(appId, out manager))
				s_Instances[appId] = manager = new MobileAnalyticsManager(appId, credentials, region);
			return manager;
		}

		public void RecordEvent(CustomEvent analyticsEvent)
		{
			m_Events.Add(analyticsEvent);
		}

		public void PauseSession()
		{
			SessionPaused = true;
		}

		public void ResumeSession()
		{
			SessionPaused = false;
		}
	}

	/// <summary>A named event with string attributes and numeric metrics.</summary>
	public class CustomEvent
	{
		public CustomEvent(string eventType)
		{
			EventType = eventType;
		}

		public string EventType { get; }

		public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

		public Dictionary<string, double> Metrics { get; } = new Dictionary<string, double>();

		public void AddAttribute(string attributeName, string attributeValue)
		{
			Attributes[attributeName] = attributeValue;
		}

		public void AddMetric(string metricName, double metricValue)
		{
			Metrics[metricName] = metricValue;
		}
	}

	/// <summary>A purchase event.</summary>
	public class MonetizationEvent : CustomEvent
	{
		public MonetizationEvent() : base("Monetization")
		{
		}

		public string ProductId { get; set; }

		public int? Quantity { get; set; }

		public double? ItemPrice { get; set; }

		public string ItemPriceFormatted { get; set; }

		public string Currency { get; set; }

		public string Store { get; set; }

		public string TransactionId { get; set; }
	}
}
