// Stand-in for the GameSparks Unity SDK's data types (GameSparks.Core.GSData, GSRequestData):
// a JSON object held as a dictionary; nested objects are GSData, arrays are List<object>,
// whole numbers are long.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    public class GSData
    {
        public IDictionary<string, object> BaseData { get; }

        public GSData() : this(new Dictionary<string, object>()) { }

        public GSData(IDictionary<string, object> data)
        {
            BaseData = new Dictionary<string, object>();
            foreach (var kv in data) BaseData[kv.Key] = Wrap(kv.Value);
        }

        public string JSON => JsonConvert.SerializeObject(Plain(this));

        public override string ToString() => JSON;

        public bool ContainsKey(string key) => BaseData.ContainsKey(key);

        object Get(string key) => key != null && BaseData.TryGetValue(key, out var v) ? v : null;

        public string GetString(string key) => Get(key) as string;

        public long? GetLong(string key)
        {
            var v = Get(key);
            if (v is long || v is int || v is double || v is float || v is decimal)
                return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            return null;
        }

        public int? GetInt(string key) { var l = GetLong(key); return l.HasValue ? (int?)(int)l.Value : null; }

        public bool? GetBoolean(string key) => Get(key) is bool b ? b : (bool?)null;

        public GSData GetGSData(string key) => Get(key) as GSData;

        public List<GSData> GetGSDataList(string key)
        {
            if (!(Get(key) is List<object> l)) return null;
            var r = new List<GSData>();
            foreach (var o in l) if (o is GSData d) r.Add(d);
            return r;
        }

        public List<string> GetStringList(string key)
        {
            if (!(Get(key) is List<object> l)) return null;
            var r = new List<string>();
            foreach (var o in l) if (o is string s) r.Add(s);
            return r;
        }

        /// <summary>Puts a value in this object's own form (used by GSRequestData.Add and the service).</summary>
        public GSData Set(string key, object value) { BaseData[key] = Wrap(value); return this; }

        /// <summary>Parses a JSON object into a GSData (null for anything that is not an object).</summary>
        public static GSData Parse(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            var t = JToken.Parse(json);
            return FromToken(t) as GSData;
        }

        static object FromToken(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var d = new GSData();
                    foreach (var p in (JObject)t) d.BaseData[p.Key] = FromToken(p.Value);
                    return d;
                case JTokenType.Array:
                    var l = new List<object>();
                    foreach (var e in (JArray)t) l.Add(FromToken(e));
                    return l;
                case JTokenType.Integer: return t.Value<long>();
                case JTokenType.Float: return t.Value<double>();
                case JTokenType.Boolean: return t.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return t.ToString();
            }
        }

        /// <summary>Brings any value to the form GSData holds.</summary>
        internal static object Wrap(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b;
                case GSData g: return g;
                case Enum e: return e.ToString();
                case int _: case long _: case short _: case byte _: case uint _: return Convert.ToInt64(v);
                case float _: case double _: case decimal _: return Convert.ToDouble(v);
                case JToken t: return FromToken(t);
                case IDictionary<string, object> dict: return new GSData(dict);
                case IDictionary dict2:
                    var g2 = new GSData();
                    foreach (DictionaryEntry e in dict2) g2.BaseData[e.Key.ToString()] = Wrap(e.Value);
                    return g2;
                case IEnumerable en:
                    var l = new List<object>();
                    foreach (var o in en) l.Add(Wrap(o));
                    return l;
                default: return v.ToString();
            }
        }

        static object Plain(object v)
        {
            if (v is GSData g)
            {
                var d = new Dictionary<string, object>();
                foreach (var kv in g.BaseData) d[kv.Key] = Plain(kv.Value);
                return d;
            }
            if (v is List<object> l) return l.ConvertAll(Plain);
            return v;
        }
    }

    public class GSRequestData : GSData
    {
        public GSRequestData() { }
        public GSRequestData(string json) : base(Parse(json)?.BaseData ?? new Dictionary<string, object>()) { }
        public GSRequestData(IDictionary<string, object> data) : base(data) { }

        public GSRequestData Add(string key, object value) { Set(key, value); return this; }
        public GSRequestData AddString(string key, string value) => Add(key, value);
        public GSRequestData AddNumber(string key, long value) => Add(key, value);
        public GSRequestData AddNumber(string key, double value) => Add(key, value);
        public GSRequestData AddBoolean(string key, bool value) => Add(key, value);
        public GSRequestData AddStringList(string key, List<string> value) => Add(key, value);
    }
}
