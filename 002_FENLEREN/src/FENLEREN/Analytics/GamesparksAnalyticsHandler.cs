/*
 * Sends analytics events to GameSparks as AnalyticsRequest messages. Initialize ignores its
 * options and registers converters for plain and purchase events. LogEvent picks one by the
 * event's exact runtime type and warns when there is no match. Plain events are sent with the
 * event name as the request key and the parameter dictionary as the request data.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using FENLEREN.Debugging;

namespace FENLEREN.Analytics
{
	public class GamesparksAnalyticsHandler : Singleton<GamesparksAnalyticsHandler>, IAnalyticsHandler
	{
		private Dictionary<Type, Action<object, AnalyticsEvent>> m_EventHandlers = new Dictionary<Type, Action<object, AnalyticsEvent>>();

		public void Initialize(Dictionary<string, string> options = null)
		{
			M.Log("AnalyticsSystem.GamesparksAnalyticsHandler", "Gamesparks analytics initializing...");

			AddCustomEventHandler(typeof(AnalyticsEvent), GamesparksEventHandlers.LogEvent);
			AddCustomEventHandler(typeof(AnalyticsPurchaseEvent), GamesparksEventHandlers.LogPurchaseEvent);
		}

		public void AddCustomEventHandler(Type eventType, Action<object, AnalyticsEvent> handler)
		{
			// Registering a type twice replaces the earlier converter and logs a warning.
			if (m_EventHandlers.ContainsKey(eventType))
			{
				M.LogWarning("AnalyticsSystem.GamesparksAnalyticsHandler", "overriding existing event handler for " + eventType.ToString());
				m_EventHandlers[eventType] = handler;
				return;
			}

			m_EventHandlers.Add(eventType, handler);
		}

		public void LogEvent(AnalyticsEvent analyticsEvent)
		{
			if (m_EventHandlers.ContainsKey(analyticsEvent.GetType()))
			{
				m_EventHandlers[analyticsEvent.GetType()].Invoke(null, analyticsEvent);
				return;
			}

			M.LogWarning("AnalyticsSystem.GamesparksAnalyticsHandler", "no event handler specified for type: " + analyticsEvent.GetType().ToString());

		}

		public void Destroy()
		{

		}
	}

	public static class GamesparksEventHandlers
	{
		public static void LogEvent(object system, AnalyticsEvent analyticsEvent)
		{
			// Wraps the event's parameter dictionary as GameSparks request data.
			GSRequestData data = new GSRequestData(analyticsEvent.Parameters);
			// Sent without waiting: the response callback does nothing with the result.
			new AnalyticsRequest().SetKey(analyticsEvent.Name).SetData(data).Send((_) =>
			{

			});
		}

		public static void LogPurchaseEvent(object system, AnalyticsEvent analyticsEvent)
		{
		}
	}
}
