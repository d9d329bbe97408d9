/*
 * Keeps one lazily created instance holding a map from event name to a list of listeners.
 * RegisterListener appends to the name's list, creating it on first use, and UnregisterListener
 * removes one entry from it. SendEvent passes its argument to each listener in the list. The enum
 * overloads only forward eventName.ToString(), so an enum value and its name as a string reach the
 * same listeners.
 */
using System;
using System.Collections.Generic;
using FENLEREN.Debugging;
using UnityEngine.Events;

namespace FENLEREN.Core
{
    /// <summary>
    /// Named events with an object argument. An enum event is registered under its name, so it is
    /// sent with that name.
    /// </summary>
    public class EventManager : IEventManager
    {
        private static EventManager s_Instance;
        public static EventManager Instance
        {
            get
            {
                // Made on the first read of Instance, as a plain object rather than a Unity
                // component.
                if (s_Instance == null)
                    s_Instance = new EventManager();
                return s_Instance;
            }
        }

        private Dictionary<string, List<UnityAction<object>>> m_Listeners = new Dictionary<string, List<UnityAction<object>>>();

        public void RegisterListener(Enum eventName, UnityAction<object> listener)
        {
            RegisterListener(eventName.ToString(), listener);
        }

        public void RegisterListener(string eventName, UnityAction<object> listener)
        {
            List<UnityAction<object>> listeners;
            if (!m_Listeners.TryGetValue(eventName, out listeners))
            {
                listeners = new List<UnityAction<object>>();
                m_Listeners.Add(eventName, listeners);
            }
            // Duplicates are not checked: a listener registered twice is called twice per
            // SendEvent, and each UnregisterListener removes only one copy.
            listeners.Add(listener);
        }

        public void UnregisterListener(string eventName, UnityAction<object> listener)
        {
            List<UnityAction<object>> listeners;
            // An unknown name or listener is ignored; an emptied list stays in the map, so
            // LogActiveEventListeners can report it with 0 listeners.
            if (m_Listeners.TryGetValue(eventName, out listeners))
                listeners.Remove(listener);
        }

        public void UnregisterListener(Enum eventName, UnityAction<object> listener)
        {
            UnregisterListener(eventName.ToString(), listener);
        }

        /// <summary>
        /// Listeners are called in registration order, on a copy of the list, so one may
        /// unregister itself while the event is sent.
        /// </summary>
        public void SendEvent(string eventName, object eventArg = null)
        {
            List<UnityAction<object>> listeners;
            if (!m_Listeners.TryGetValue(eventName, out listeners))
                return;

            // A listener added during the send is not called until the next SendEvent with this
            // name.
            UnityAction<object>[] copy = listeners.ToArray();
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i](eventArg);
            }
        }

        public void LogActiveEventListeners()
        {
            foreach (KeyValuePair<string, List<UnityAction<object>>> kvp in m_Listeners)
            {
                M.LogF("Core.EventManager", "{0}: {1} listener(s)", kvp.Key, kvp.Value.Count);
            }
        }
    }
}
