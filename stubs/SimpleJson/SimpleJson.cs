// Stand-in for the SimpleJson library (replacement over Newtonsoft.Json): JsonObject, JsonArray and
// SimpleJson.SerializeObject / DeserializeObject. Parsed numbers come back as long (integers) or double.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJson
{
    /// <summary>A JSON object; ToString gives its JSON text.</summary>
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString() { return SimpleJson.SerializeObject(this); }
    }

    /// <summary>A JSON array; ToString gives its JSON text.</summary>
    public class JsonArray : List<object>
    {
        public override string ToString() { return SimpleJson.SerializeObject(this); }
    }

    public static class SimpleJson
    {
        static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static string SerializeObject(object json)
        {
            return JsonConvert.SerializeObject(json);
        }

        public static object DeserializeObject(string json)
        {
            return ToValue(JsonConvert.DeserializeObject<JToken>(json, ReadSettings));
        }

        /// <summary>JsonObject, JsonArray and plain values come from the parsed tree; any other type is read by Newtonsoft.</summary>
        public static T DeserializeObject<T>(string json)
        {
            var value = DeserializeObject(json);
            if (value is T || value == null && !typeof(T).IsValueType) return (T)value;
            return JsonConvert.DeserializeObject<T>(json);
        }

        static object ToValue(JToken token)
        {
            if (token == null) return null;
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JsonObject();
                    foreach (var p in (JObject)token) obj[p.Key] = ToValue(p.Value);
                    return obj;
                case JTokenType.Array:
                    var array = new JsonArray();
                    foreach (var item in token) array.Add(ToValue(item));
                    return array;
                case JTokenType.Integer:
                    var number = ((JValue)token).Value;
                    return number is System.Numerics.BigInteger ? (object)(double)(System.Numerics.BigInteger)number : Convert.ToInt64(number);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
