// Stand-in for the engine's PlayerPrefs (a JSON file in persistentDataPath) and JsonUtility (the engine's field rules, via Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;
        static string File_ => Path.Combine(EngineHost.persistentDataPath ?? "", "playerprefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null && loadedFrom == File_) return prefs;
                loadedFrom = File_;
                prefs = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(loadedFrom))
                        foreach (var p in JObject.Load(new JsonTextReader(new StringReader(File.ReadAllText(loadedFrom))) { DateParseHandling = DateParseHandling.None }).Properties())
                            prefs[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>()
                                : p.Value.Type == JTokenType.Float ? p.Value.Value<float>() : p.Value.Value<string>();
                }
                catch (Exception e) when (e is IOException || e is JsonException) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
                return prefs;
            }
        }

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteAll() => Prefs.Clear();
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void Save()
        {
            if (prefs == null || EngineHost.persistentDataPath == null) return;
            var o = new JObject();
            foreach (var kv in Prefs) o[kv.Key] = kv.Value is float f ? new JValue((double)(decimal)f) : JToken.FromObject(kv.Value);
            Directory.CreateDirectory(EngineHost.persistentDataPath);
            File.WriteAllText(File_, o.ToString());
        }
    }

    public static class JsonUtility
    {
        sealed class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var list = new List<MemberInfo>();
                // Fields whose type is an engine Object are left out here, whereas Unity's
                // JsonUtility writes such a reference as an object holding its instance ID.
                for (var k = t; k != null && k != typeof(object) && k.Assembly != typeof(Object).Assembly; k = k.BaseType)
                    list.InsertRange(0, k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => Cloner.Serialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType)));
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                var f = (FieldInfo)member;
                var inner = p.ValueProvider;
                p.ValueProvider = new NullFill(inner, f.FieldType);
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(t))
                {
                    c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                if (c.DefaultCreator == null || c.DefaultCreatorNonPublic) c.DefaultCreator = () => Cloner.Create(t);
                return c;
            }
        }

        // The engine writes null strings as "", null lists/arrays as [] and null nested objects with their defaults.
        sealed class NullFill : IValueProvider
        {
            readonly IValueProvider inner; readonly Type type;
            public NullFill(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = inner.GetValue(target);
                if (v != null) return v;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                return type.IsAbstract ? null : Cloner.Create(type);
            }
        }

        /// <summary>
        /// MaxDepth 64 allows far deeper nesting than Unity's serializer, which stops at a depth of
        /// 10 nested classes.
        /// </summary>
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MaxDepth = 64
        };

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            var o = Cloner.Create(type);
            FromJsonOverwrite(json, o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            try
            {
                if (!json.TrimStart().StartsWith("{")) throw new JsonReaderException("JSON must represent an object type.");
                JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(settings).Serialize(w, obj);
            return sw.ToString();
        }
    }
}
