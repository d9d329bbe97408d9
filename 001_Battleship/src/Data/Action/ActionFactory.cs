/*
 * Registers game action types by their TYPE_ID string and turns actions into JSON and back.
 * RegisterType uses reflection to check each type and bind its static CreateInstance,
 * SerialiseJson and DeserialiseJson into delegates, which are stored in a static dictionary.
 * Serialise and Deserialise look an action's type id up in that dictionary and call the bound
 * delegate. Every action type must therefore be registered before any of its instances is
 * serialised or deserialised.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Battleship.Data.Action
{
    public static class ActionFactory
    {
        /// <summary>
        /// The delegate signatures must match the static methods each action declares exactly, or
        /// Delegate.CreateDelegate throws during registration.
        /// </summary>
        private delegate GameAction CreateInstanceDelegate(string pid, params object[] args);
        private delegate string SerialiseDelegate(GameAction action);
        private delegate GameAction DeserialiseDelegate(string json);

        private struct ActionEntry
        {
            public string tid;
            public DeserialiseDelegate deserialiseJson;
            public SerialiseDelegate serialiseJson;
            public CreateInstanceDelegate createInstance;
        }

        /// <summary>
        /// Both dictionaries are static, so registrations last for the whole application domain and
        /// are shared by every caller.
        /// </summary>
        private static Dictionary<string, ActionEntry> s_Actions = new Dictionary<string, ActionEntry>();
        private static Dictionary<Type, string> s_TypeToActionType = new Dictionary<Type, string>();

        public static void RegisterType(Type type)
        {
            // Checks run in a fixed order, and the first one that fails throws. A type is added to
            // the dictionaries only after it passes all of them.
            if ( !type.IsSubclassOf(typeof(GameAction)) )
            {
                throw new Exception(String.Format("Unable to Register ActionType: Type '{0}' is not a Subclass of GameAction", type.ToString()));
            }

            FieldInfo tid = type.GetField("TYPE_ID", BindingFlags.Static | BindingFlags.Public);
            if (tid == null)
            {
                throw new Exception(String.Format("Unable to Register ActionType: Type '{0}' does not have a public static string TYPE_ID", type.ToString()));
            }

            // GetValue(null) reads the static field. The cast throws if TYPE_ID is not a string.
            string tidValue = (string)tid.GetValue(null);
                
            MethodInfo createInstance = type.GetMethod("CreateInstance", BindingFlags.Static | BindingFlags.Public);
            if (createInstance == null)
            {
                throw new Exception(String.Format("Unable to Register ActionType: Type '{0}' does not implement public static CreateInstance", type.ToString()));
            }

            MethodInfo deserialiseJson = type.GetMethod("DeserialiseJson", BindingFlags.Static | BindingFlags.Public);
            if (deserialiseJson == null)
            {
                throw new Exception(String.Format("Unable to Register ActionType: Type '{0}' does not implement public static DeserialiseJson", type.ToString()));
            }

            MethodInfo serialiseJson = type.GetMethod("SerialiseJson", BindingFlags.Static | BindingFlags.Public);
            if (serialiseJson == null)
            {
                throw new Exception(String.Format("Unable to Register ActionType: Type '{0}' does not implement public static SerialiseJson", type.ToString()));
            }
            
            // A second type with the same TYPE_ID is rejected. Registering the same type twice
            // also lands here, because its TYPE_ID is already present.
            if ( s_Actions.ContainsKey(tidValue))
            {
                throw new Exception(String.Format("Unable to Register ActionType: Another type with TYPE_ID '{0}' is already registered", tidValue));
            }

            ActionEntry entry = new ActionEntry();
            entry.tid = tidValue;
            entry.createInstance = (CreateInstanceDelegate)Delegate.CreateDelegate(typeof(CreateInstanceDelegate), createInstance);
            entry.serialiseJson = (SerialiseDelegate)Delegate.CreateDelegate(typeof(SerialiseDelegate), serialiseJson);
            entry.deserialiseJson = (DeserialiseDelegate)Delegate.CreateDelegate(typeof(DeserialiseDelegate), deserialiseJson);
            s_Actions.Add(tidValue, entry);

            s_TypeToActionType.Add(type, tidValue);
        }

        /// <summary>
        /// Returns null and logs an error when action.type was never registered. Otherwise it
        /// returns the JSON from that type's own SerialiseJson.
        /// </summary>
        public static string Serialise(GameAction action)
        {
            string actionType = action.type;
            if ( !s_Actions.ContainsKey(actionType) )
            {
                FENLEREN.Debugging.M.LogErrorF("ActionFactory", "Unknown Action with type '{0}'", actionType);

                return null;
            }

            return s_Actions[actionType].serialiseJson(action);
        }

        /// <summary>
        /// Joins the actions' JSON with commas inside a wrapper object. For example, two actions
        /// give {"chain":[{…},{…}]} and an empty array gives {"chain":[]}. The doubled braces in
        /// the format string escape literal braces.
        /// </summary>
        public static string Serialise(GameAction[] chain)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < chain.Length; ++i)
            {
                var action = chain[i];
                sb.Append(Serialise(action));
                if (i + 1 < chain.Length)
                {
                    sb.Append(',');
                }
            }

            var json = new StringBuilder();
            json.AppendFormat("{{\"chain\":[{0}]}}", sb.ToString());

            return json.ToString();
        }

        /// <summary>
        /// Parses in two passes. It first reads the JSON as a base GameAction only to learn its
        /// type, then hands the same JSON to that type's deserialiser so the subclass fields are
        /// filled.
        /// </summary>
        public static GameAction Deserialise(string json)
        {
            GameAction action;

            try
            {
                // Any exception from JsonUtility is caught, logged and turned into a null return.
                action = JsonUtility.FromJson<GameAction>(json);
            }
            catch
            {
                FENLEREN.Debugging.M.LogErrorF("ActionFactory", "Unable to parse JSON as a GameAction");
                return null;
            }

            if (!s_Actions.ContainsKey(action.type))
            {
                FENLEREN.Debugging.M.LogErrorF("ActionFactory", "Unknown Action with type '{0}'", action.type);
                return null;
            }

            // This handles a single action object, not the wrapper that Serialise(GameAction[])
            // writes.
            return s_Actions[action.type].deserialiseJson(json);
        }
    }
}
