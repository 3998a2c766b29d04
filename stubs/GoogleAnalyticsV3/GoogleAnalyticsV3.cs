// Stand-in for Google Analytics for Unity (GoogleAnalyticsV3), analytics: keeps the session state and the screens it is given.
using System.Collections.Generic;

public class GoogleAnalyticsV3
{
    static readonly GoogleAnalyticsV3 _instance = new GoogleAnalyticsV3();

    public static GoogleAnalyticsV3 getInstance() { return _instance; }

    public bool SessionStarted { get; private set; }
    public readonly List<string> LoggedScreens = new List<string>();

    public void StartSession() { SessionStarted = true; }

    public void StopSession() { SessionStarted = false; }

    public void LogScreen(string title) { LoggedScreens.Add(title); }
}
