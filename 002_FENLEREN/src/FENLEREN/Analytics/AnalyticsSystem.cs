/*
 * Sends each analytics event to every registered handler in turn. Init takes the handlers as
 * dictionary keys, so each one appears once, and calls Initialize on each with its own options.
 * This class has no way to undo Disable: once it is set, LogEvent only logs that the event was
 * dropped.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using FENLEREN.Debugging;

namespace FENLEREN.Analytics
{
	public class AnalyticsSystem : Singleton<AnalyticsSystem>
	{
		private IAnalyticsHandler[] m_Analyticshandlers;
		private bool m_Disabled = false;

		public void Init(Dictionary<IAnalyticsHandler, Dictionary<string, string>> handlersWithInitOptions)
		{
			m_Analyticshandlers = handlersWithInitOptions.Keys.ToArray();
			for(int i = 0; i < m_Analyticshandlers.Length; i++)
			{
				m_Analyticshandlers[i].Initialize(handlersWithInitOptions[m_Analyticshandlers[i]]);
			}
		}

		public void Disable()
		{
			this.m_Disabled = true;
		}

		public void LogEvent(AnalyticsEvent analyticsEvent)
		{
			if(m_Disabled)
			{
				M.LogF("Analytics", "Tried to log event '{0}', but analytics are disabled (GDPR)", analyticsEvent.Name);
			} else
			{
				// Before Init, events are dropped with a warning instead of throwing.
				if (m_Analyticshandlers != null)
				{
					M.LogF("Analytics", "Logging analytics event: {0}", analyticsEvent.ToString());
					for (int i = 0; i < m_Analyticshandlers.Length; i++)
					{
						m_Analyticshandlers[i].LogEvent(analyticsEvent);
					}
				} else
				{
					M.LogWarning("Analytics", "Tried to log event but no analytics handlers initialized!");
				}
			}
		}

		public void Destroy()
		{
			// Safe to call before Init, since it just returns.
			if (m_Analyticshandlers == null)
				return;

			for(int i = 0; i < m_Analyticshandlers.Length; i++)
			{
				m_Analyticshandlers[i].Destroy();
			}
		}

	}
}
