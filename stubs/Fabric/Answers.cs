// Stand-in for Fabric Answers (Fabric.Answers), analytics: keeps the events it is given.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric.Answers
{
    public static class Answers
    {
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> LoggedEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            LoggedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, customAttributes));
        }
    }
}

namespace Fabric.Answers.Internal
{
    /// <summary>An event as the Java side holds it.</summary>
    public class AnswersEventInstanceJavaObject
    {
        public AndroidJavaObject javaObject;

        public AnswersEventInstanceJavaObject(string eventType)
        {
            javaObject = new AndroidJavaObject(eventType);
        }
    }
}
