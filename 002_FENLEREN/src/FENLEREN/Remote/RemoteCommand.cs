using System;
using System.Collections.Generic;
using System.Reflection;
using FENLEREN.Debugging;
using UnityEngine;

namespace FENLEREN.Remote
{
    /// <summary>
    /// Specifies that this function can be executed remotely through RemoteCommands
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RemoteCommandAttribute : DebugFunctionAttribute
    {
        public RemoteCommandAttribute(string description)
            : base(description)
        {
        }
    }

    /// <summary>
    /// Stores a remote command
    /// </summary>
    [Serializable]
    public class RemoteCommand
    {
        [SerializeField]
        public string[] parameters;
        [SerializeField]
        public string functionName = "";
    }

    /// <summary>
    /// Encodes the required parameters for a remote command
    /// </summary>
    [Serializable]
    public class RemoteCommandSignature
    {
        [SerializeField]
        public string functionName;
        [SerializeField]
        public RemoteCommandParameter[] parameters;

        /// <summary>
        /// Records only the method name and each parameter's name and type; overloads produce
        /// signatures with the same functionName.
        /// </summary>
        public RemoteCommandSignature(MethodInfo methodInfo)
        {
            functionName = methodInfo.Name;

            var methodParameters = methodInfo.GetParameters();
            List<RemoteCommandParameter> newParameters = new List<RemoteCommandParameter>();
            for (int i = 0; i < methodParameters.Length; i++)
            {
                newParameters.Add(new RemoteCommandParameter(methodParameters[i].Name, methodParameters[i].ParameterType));
            }

            parameters = newParameters.ToArray();
        }
    }
    /// <summary>
    /// Encodes the name and type of a parameter a remote command can accept
    /// </summary>
    [Serializable]
    public class RemoteCommandParameter
    {
        [SerializeField]
        public string fieldName;
        /// <summary>
        /// JsonUtility does not serialize System.Type, so this field is missing from JSON despite
        /// SerializeField.
        /// </summary>
        [SerializeField]
        public Type type;

        public RemoteCommandParameter(string fieldName, Type type)
        {
            this.fieldName = fieldName;
            this.type = type;
        }
    }

    /// <summary>
    /// Holds the commands that have been marked with [RemoteCommand]
    /// </summary>
    public static class RemoteCommandSystem
    {
        /// <summary>
        /// Methods whose signatures GetCommandSignatures reports, in list order.
        /// </summary>
        private static List<MethodInfo> s_Commands = new List<MethodInfo>();

        public static void Init()
        {
        }

        public static void Execute(RemoteCommand command)
        {
            // A null parameters array is rejected, while an empty array is accepted for commands
            // without arguments.
            if (!String.IsNullOrEmpty(command.functionName) && command.parameters != null)
            {
                Execute(command.functionName, command.parameters);
            }
        }

        /// <summary>
        /// Returns a list of signatures. You can send these across network to be processed
        /// </summary>
        /// <returns></returns>
        public static List<RemoteCommandSignature> GetCommandSignatures()
        {
            List<RemoteCommandSignature> newSignatures = new List<RemoteCommandSignature>();

            for (int i = 0; i < s_Commands.Count; i++)
            {
                // Signatures are rebuilt on every call and not cached.
                RemoteCommandSignature newSignature = new RemoteCommandSignature(s_Commands[i]);
                newSignatures.Add(newSignature);
            }

            return newSignatures;
        }

        public static void Execute(string functionName, params string[] parameters)
        {
        }

        /// <summary>
        /// Converts the object to the specified type
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object ConvertObjectToType(object obj, Type type)
        {
            // Only enum types match here, since every enum's BaseType is Enum. Enum.Parse accepts
            // a member name or a numeric string such as "2"; the cast to int needs an int-backed
            // enum, otherwise it throws InvalidCastException.
            if(type.BaseType == typeof(Enum))
            {
                int value = (int)Enum.Parse(type, obj.ToString());
                return Enum.ToObject(type, value);
            }

            // obj must implement IConvertible; e.g. "42" to int gives 42, parsed with the current
            // culture.
            return Convert.ChangeType(obj, type);
        }
    }
}
