/*
 * Contract for a named event bus. Listeners subscribe or unsubscribe by string or enum name, and
 * events are sent by string name with an optional object argument.
 */
using System;
using UnityEngine.Events;

namespace FENLEREN.Core
{
	public interface IEventManager
	{
		void RegisterListener(Enum eventName, UnityAction<object> listener);
		void RegisterListener(string eventName, UnityAction<object> listener);

		void UnregisterListener(string eventName, UnityAction<object> listener);
		void UnregisterListener(Enum eventName, UnityAction<object> listener);

		void SendEvent(string eventName, object eventArg = null);

		void LogActiveEventListeners();
	}
}
