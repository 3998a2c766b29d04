// Stands in for Unity's engine (UnityEngine): Debug (to the console), Random, Application, Screen and Input (no device: nothing is touched).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();

        static void Write(string prefix, object message)
        {
            lock (s_Lock) Console.Out.WriteLine(prefix + (message is null ? "Null" : message.ToString()));
        }

        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
        /// <summary>
        /// Does nothing here, where Unity pauses the Editor.
        /// </summary>
        public static void Break() { }
    }

    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();
        /// <summary>
        /// Max itself never comes back here, since NextDouble stays below 1; Unity's float Range
        /// and value can return max and 1.
        /// </summary>
        public static float Range(float min, float max) => min + (float)s_Random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : s_Random.Next(min, max);
        public static float value => (float)s_Random.NextDouble();
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

    public static class Application
    {
        /// <summary>
        /// Settable fixed defaults here; in Unity these three are read-only and come from the
        /// device and the build.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string version { get; set; } = "1.0.0";
        /// <summary>PERSISTENT_DATA_PATH, else PersistentData in the current directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is string e && e != "" ? e : Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>The URLs the game asked to open (the stand-in opens nothing).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// RefreshRate is always 60 here, and width and height are settable defaults; Unity reads
        /// all of them from the display.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    // No device: nothing is touched unless a test sets the touches or the mouse position; as on a device, the mouse
    // position follows the first touch.
    public static class Input
    {
        static Touch[] s_Touches = new Touch[0];
        public static Touch[] touches { get => s_Touches; set { s_Touches = value; if (value.Length > 0) mousePosition = value[0].position; } }
        public static int touchCount => touches.Length;
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
    }
}
