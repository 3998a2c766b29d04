/*
 * Reads typed values from a JsonObject by key, turning missing keys into defaults: zero for
 * numbers, false, an empty string, or null for an int list. Get picks the converter from T, and
 * each converter unboxes or converts the raw parsed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleJson {
    public static class SimpleJsonExtensions {

        public static T Get<T>(this JsonObject obj, string key) {
            object o = null;
            obj.TryGetValue(key, out o);

            // A missing key leaves o null. Types without a branch are cast directly, so an absent
            // key for any other value type throws on the final cast.
            if (typeof(T) == typeof(int))
                o = ParseInt(o);
            else if (typeof(T) == typeof(float))
                o = ParseFloat(o);
            else if (typeof(T) == typeof(double))
                o = ParseDouble(o);
            else if (typeof(T) == typeof(bool))
                o = ParseBool(o);
            else if (typeof(T) == typeof(string))
                o = ParseString(o);
            else if (typeof(T) == typeof(List<int>))
                o = ParseListInt(o);
                
            return (T)o;
        }

        public static int ParseInt(object obj) {
            // Needs a boxed long, and the narrowing to int is unchecked.
            return obj == null ? 0 : (int)((long)obj);
        }
        public static float ParseFloat(object obj) {
            return obj == null ? 0f : Convert.ToSingle(obj);
        }
        public static double ParseDouble(object obj) {
            return obj == null ? 0d : Convert.ToDouble(obj);
        }
        public static bool ParseBool(object obj) {
            return obj == null ? false : (bool)obj;
        }
        public static string ParseString(object obj) {
            return obj == null ? string.Empty : (string)obj;
        }
        public static List<int> ParseListInt(object obj) {
            if (obj == null)
                return null;

            var array = (JsonArray)obj;
            return array.Select<object, int>(ParseInt).ToList();
        }
    }
}
