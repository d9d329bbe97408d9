// Stand-in for Unity's engine API: JsonUtility with Unity's field rules, and Instantiate's copy, which
// follows the same rules (what Unity serializes is what Instantiate copies).
#pragma warning disable SYSLIB0050 // IsSerializable: Unity's [Serializable] rule, not formatter serialization
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>Unity's serialization rules: instance fields that are public or [SerializeField], not
    /// [NonSerialized], readonly or static, whose type Unity can serialize (primitives, enums, strings, Unity
    /// structs, UnityEngine.Object references, [Serializable] classes/structs, and arrays/List of these).
    /// Properties, dictionaries, interfaces and delegates are not serialized.</summary>
    internal static class SerializationRules
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        internal static readonly Assembly Engine = typeof(Object).Assembly;

        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var f)) return f;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
                return s_Fields[type] = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)).Where(IsSerialized).ToArray();
            }
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType, false);

        internal static bool IsSerializableType(Type t, bool element)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return !element && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), true);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !element && IsSerializableType(t.GetGenericArguments()[0], true);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t == typeof(decimal) || t == typeof(object)) return false;
            if (t.Assembly == Engine && (t.IsValueType || typeof(UnityEventBase).IsAssignableFrom(t) || t == typeof(AnimationCurve) || t == typeof(RectOffset))) return true;
            return t.IsSerializable && !(t.Namespace != null && t.Namespace.StartsWith("System"));
        }

        internal static object DefaultFor(Type t, Type declaring)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || t.IsAssignableFrom(declaring) || declaring.IsAssignableFrom(t)) return null;
            return New(t);
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>After reading, Unity leaves no null string, list or serializable class in the object.</summary>
        internal static void FillNulls(object o, int depth)
        {
            if (o == null || depth > 7 || o is Object && !(o is MonoBehaviour || o is ScriptableObject) && depth > 0) return;
            foreach (var f in Fields(o.GetType()))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                var v = f.GetValue(o);
                if (v == null) { v = DefaultFor(f.FieldType, f.DeclaringType); if (v != null) f.SetValue(o, v); }
                if (v is IList list) { foreach (var e in list) if (e != null && !(e is string) && !e.GetType().IsPrimitive) FillNulls(e, depth + 1); }
                else if (v != null && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && !(v is string)) FillNulls(v, depth + 1);
            }
        }
    }

    /// <summary>Newtonsoft contract with Unity's field rules; UnityEngine.Object fields are left out (or, for
    /// .asset files, read as the name of another asset).</summary>
    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        readonly bool m_Assets;
        internal UnityContractResolver(bool assets) { m_Assets = assets; }
        /// <summary>
        /// Outside .asset reading, fields of UnityEngine.Object type, and arrays or Lists of them,
        /// are left out, so ToJson writes nothing for them and FromJson leaves them unchanged;
        /// Unity's JsonUtility writes such references as instance IDs.
        /// </summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
            SerializationRules.Fields(objectType).Where(f => m_Assets || !typeof(Object).IsAssignableFrom(f.FieldType)
                && !(f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                && !(f.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))).Cast<MemberInfo>().ToList();
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            var f = (FieldInfo)member;
            p.Readable = p.Writable = true; p.Ignored = false;
            p.ValueProvider = new NullToDefault(f);
            return p;
        }
        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var c = base.CreateObjectContract(objectType);
            c.DefaultCreator = () => SerializationRules.New(objectType);
            c.DefaultCreatorNonPublic = false;
            return c;
        }
        protected override JsonContract CreateContract(Type objectType)
        {
            // Unity types and [Serializable] classes are written field by field, never through converters.
            if (objectType.Assembly == SerializationRules.Engine && objectType.IsValueType && !objectType.IsEnum || (objectType.IsSerializable && !objectType.IsPrimitive && objectType != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(objectType) && !objectType.IsEnum))
                return CreateObjectContract(objectType);
            return base.CreateContract(objectType);
        }

        sealed class NullToDefault : IValueProvider
        {
            readonly FieldInfo m_Field;
            public NullToDefault(FieldInfo f) { m_Field = f; }
            public void SetValue(object target, object value) => m_Field.SetValue(target, value);
            public object GetValue(object target) => m_Field.GetValue(target) ?? SerializationRules.DefaultFor(m_Field.FieldType, m_Field.DeclaringType);
        }
    }

    /// <summary>In .asset files an Object field holds the name of another asset of the same bundle/folder.</summary>
    internal sealed class AssetReferenceConverter : JsonConverter
    {
        readonly Func<string, Type, Object> m_Resolve;
        public AssetReferenceConverter(Func<string, Type, Object> resolve) { m_Resolve = resolve; }
        public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
        public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer s)
        {
            var tok = JToken.Load(reader);
            return tok.Type == JTokenType.String && m_Resolve != null ? m_Resolve((string)tok, t) : null;
        }
        public override bool CanWrite => false;
        public override void WriteJson(JsonWriter w, object v, JsonSerializer s) => throw new NotSupportedException();
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = Settings(false, null);
        static JsonSerializerSettings Settings(bool assets, Func<string, Type, Object> resolve) => new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(assets),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = assets ? new List<JsonConverter> { new AssetReferenceConverter(resolve) } : new List<JsonConverter>(),
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Indented output uses Newtonsoft's two-space indentation, while Unity's pretty print
            // indents by four spaces.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var o = SerializationRules.New(type);
            Populate(json, o, s_Settings);
            return o;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            Populate(json, objectToOverwrite, s_Settings);
        }

        static void Populate(string json, object target, JsonSerializerSettings settings)
        {
            try { JsonConvert.PopulateObject(json, target, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            SerializationRules.FillNulls(target, 0);
        }

        /// <summary>Reads a .asset file: JSON of the fields plus "m_Script": the ScriptableObject type's name.</summary>
        internal static ScriptableObject LoadScriptableObject(string json, Type wanted, Func<string, Type, Object> resolve)
        {
            // Unity's .asset files are YAML, with m_Script a reference to the script asset; this
            // stub reads JSON that names the type by its simple or full name, and a file that
            // fails to parse or names no fitting type gives null.
            JObject j;
            try { j = JObject.Parse(json); } catch (JsonException) { return null; }
            var script = (string)j["m_Script"];
            if (script == null) return null;
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => (t.Name == script || t.FullName == script) && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null || !wanted.IsAssignableFrom(type)) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Populate(json, so, Settings(true, resolve));
            EngineLoop.SendMessageTo(so, "Awake");
            EngineLoop.SendMessageTo(so, "OnEnable");
            return so;
        }
    }

    /// <summary>Instantiate: copies a GameObject tree (or the tree of a component's object) with its components'
    /// serialized fields; references to objects inside the copied tree point at their copies. Engine
    /// components copy all their state; runtime UnityEvent listeners are not copied (as in Unity).</summary>
    internal static class Cloner
    {
        static readonly HashSet<string> s_Plumbing = new HashSet<string> { "m_GameObject", "m_Parent", "m_Children", "m_Awoken", "m_Started", "m_OnEnableSent", "m_StartPending", "m_Registered", "m_Destroyed" };

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? pose)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                var copy = (Object)SerializationRules.New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { EngineLoop.SendMessageTo(copy, "Awake"); EngineLoop.SendMessageTo(copy, "OnEnable"); }
                return copy;
            }
            var root = CloneTree(srcGo, map);
            foreach (var kv in map.ToList()) if (kv.Key is Component c) CopyFields(c, (Component)kv.Value, map);
            root.name = srcGo.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            // With worldSpace the clone takes the source's world position and rotation but keeps
            // its local scale; Unity's instantiateInWorldSpace also keeps the world scale under
            // the new parent.
            if (pose.HasValue) { root.transform.position = pose.Value.pos; root.transform.rotation = pose.Value.rot; }
            else if (worldSpace) { root.transform.position = srcGo.transform.position; root.transform.rotation = srcGo.transform.rotation; }
            foreach (var g in root.SelfAndDescendants(true).ToList())
                foreach (var mb in g.m_Components.OfType<MonoBehaviour>().ToList())
                    if (!mb.m_Destroyed) EngineLoop.Register(mb);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.m_ActiveSelf = src.activeSelf; go.layer = src.layer; go.tag = src.tag;
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                map[c] = c is Transform ? go.transform : go.AttachNew(c.GetType());
            }
            foreach (var child in src.transform.m_Children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == SerializationRules.Engine;
                var fields = engine ? t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !s_Plumbing.Contains(f.Name))
                                    : SerializationRules.Fields(t).Where(f => f.DeclaringType == t);
                foreach (var f in fields) f.SetValue(dst, Copy(f.GetValue(src), engine, map));
            }
        }

        static object Copy(object v, bool engine, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case string _: return v;
                case UnityEventBase e: return SerializationRules.New(e.GetType());
                case Delegate _: return engine ? v : null;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), engine, map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(Copy(x, engine, map));
                    return list;
                case IDictionary d:
                    var dict = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry x in d) dict[x.Key] = Copy(x.Value, engine, map);
                    return dict;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (!t.IsSerializable && !(engine && t.IsValueType)) return engine ? v : null;
            var copy = t.IsValueType ? v : SerializationRules.New(t);
            var fieldOwner = t.Assembly == SerializationRules.Engine;
            foreach (var f in fieldOwner ? t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : SerializationRules.Fields(t))
                f.SetValue(copy, Copy(f.GetValue(v), fieldOwner, map));
            return copy;
        }
    }
}
