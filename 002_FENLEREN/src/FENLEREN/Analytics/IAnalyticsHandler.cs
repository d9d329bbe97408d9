/*
 * Contract each analytics backend implements so AnalyticsSystem can initialize it, send it events
 * and destroy it.
 */
using System;
using System.Collections.Generic;

namespace FENLEREN.Analytics
{
	public interface IAnalyticsHandler
	{
		void Initialize(Dictionary<string, string> options = null);

		void AddCustomEventHandler(Type eventType, Action<object, AnalyticsEvent> handler);

		void LogEvent(AnalyticsEvent analyticsEvent);

		void Destroy();
	}
}
