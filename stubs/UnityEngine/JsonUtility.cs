// Stands in for Unity's engine (UnityEngine): JsonUtility over Newtonsoft.Json with Unity's field rules
// (public or [SerializeField] fields, no properties, no dictionaries; UnityEngine.Object references by Resources path in asset files).
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, UnitySerializer.Settings);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = SerialRules.NewInstance(type);
            if (type.IsPrimitive || type == typeof(string)) throw new ArgumentException("JSON must represent an object type.");
            FromJsonOverwrite(json, ref target);
            return target;
        }
        static void FromJsonOverwrite(string json, ref object target)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)))
                UnitySerializer.Instance.Populate(reader, target);
            NoNulls(target, 0);
        }

        // Unity's rule: a serialized list, array or serializable class is never null after reading; missing or null reads back empty.
        static void NoNulls(object target, int depth)
        {
            if (target == null || depth > 10) return;
            if (target is IList list) { foreach (var e in list) if (e != null && SerialRules.IsSerializableClass(e.GetType())) NoNulls(e, depth + 1); return; }
            foreach (var f in SerialRules.SerializedFields(target.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(target);
                if (v == null)
                {
                    if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (SerialRules.IsListType(t) || (SerialRules.IsSerializableClass(t) && t != typeof(object))) v = SerialRules.NewInstance(t);
                    else continue;
                    f.SetValue(target, v);
                }
                if (v is IList || SerialRules.IsSerializableClass(t)) NoNulls(v, depth + 1);
            }
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            FromJsonOverwrite(json, ref objectToOverwrite);
        }
    }

    internal static class UnitySerializer
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new UnityObjectConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };
        internal static readonly JsonSerializer Instance = JsonSerializer.Create(Settings);
    }

    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        static bool Unserializable(Type t) => typeof(IDictionary).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)
            || (t.IsInterface && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>)));

        protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (objectType.IsPrimitive || objectType == typeof(string) || objectType.IsEnum) return base.GetSerializableMembers(objectType);
            return SerialRules.SerializedFields(objectType).Where(f => !Unserializable(f.FieldType)).Cast<MemberInfo>().ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Readable = p.Writable = true;
            p.PropertyName = member.Name;
            p.Ignored = false;
            if (member is FieldInfo f) p.ValueProvider = new UnityValueProvider(p.ValueProvider, f.FieldType);
            return p;
        }

        // Unity writes a null string as "", a null array/list as [].
        sealed class UnityValueProvider : IValueProvider
        {
            readonly IValueProvider m_Inner; readonly Type m_Type;
            public UnityValueProvider(IValueProvider inner, Type type) { m_Inner = inner; m_Type = type; }
            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
            public object GetValue(object target) => m_Inner.GetValue(target) ?? SerialRules.Empty(m_Type);
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var c = base.CreateObjectContract(objectType);
            c.MemberSerialization = MemberSerialization.Fields;
            if (c.CreatorParameters.Count > 0 || c.DefaultCreator == null)
            {
                c.OverrideCreator = null;
                c.DefaultCreator = () => SerialRules.NewInstance(objectType);
                c.DefaultCreatorNonPublic = false;
            }
            return c;
        }
    }

    // UnityEngine.Object references: written as {"instanceID": n}; read from a Resources path string (or an inline ScriptableObject).
    internal sealed class UnityObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("instanceID");
            writer.WriteValue(((Object)value).GetInstanceID());
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            // A string is loaded as a Resources path, and an inline object without instanceID
            // becomes a ScriptableObject; Unity's JsonUtility reads neither form.
            if (token.Type == JTokenType.String) return Resources.Load((string)token, objectType);
            if (token.Type == JTokenType.Object && typeof(ScriptableObject).IsAssignableFrom(objectType) && (!objectType.IsAbstract || token["$type"] != null) && token["instanceID"] == null)
                return Resources.LoadScriptable(objectType, token, objectType.Name);
            return null;
        }
    }
}
