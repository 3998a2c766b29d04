// Stands in for Unity's engine (UnityEngine): the Android Java bridge; no Java runtime, so it keeps the calls it is given and returns defaults.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public readonly string className;
        public readonly List<(string method, object[] args)> Calls = new List<(string, object[])>();
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        public void Call(string methodName, params object[] args) => Calls.Add((methodName, args));
        public T Call<T>(string methodName, params object[] args) { Calls.Add((methodName, args)); return Default<T>(); }
        public void CallStatic(string methodName, params object[] args) => Calls.Add((methodName, args));
        public T CallStatic<T>(string methodName, params object[] args) { Calls.Add((methodName, args)); return Default<T>(); }
        public T Get<T>(string fieldName) => default;
        /// <summary>
        /// The value is dropped and Get always returns the type's default, so a field set here is
        /// never read back, whereas Unity writes the Java field.
        /// </summary>
        public void Set<T>(string fieldName, T val) { }
        public T GetStatic<T>(string fieldName) => Default<T>();
        internal static T Default<T>() => typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject(typeof(T).Name) : default;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
