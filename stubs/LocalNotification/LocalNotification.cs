// Stand-in for the local-notifications plugin (LocalNotification): keeps what is scheduled and cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalNotification
{
    public class Scheduled
    {
        public int id;
        public TimeSpan delay;
        public string title;
        public string message;
        public Color32 bgColor;
    }

    public static readonly Dictionary<int, Scheduled> Pending = new Dictionary<int, Scheduled>();
    public static readonly List<int> Cancelled = new List<int>();

    /// <summary>
    /// Only records the request in Pending; unlike the plugin, schedules no system notification.
    /// </summary>
    public static int SendNotification(int id, TimeSpan delay, string title, string message, Color32 bgColor)
    {
        Pending[id] = new Scheduled { id = id, delay = delay, title = title, message = message, bgColor = bgColor };
        return id;
    }

    public static void CancelNotification(int id)
    {
        Pending.Remove(id);
        Cancelled.Add(id);
    }
}
