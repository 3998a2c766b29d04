using UnityEngine;

/// <summary>What the tests that start the Player against the server stand-in in this process share.</summary>
static class TestHost
{
    /// <summary>The balance as the start loads it: the BasicBalanceData asset and the server's Configs/Balance.</summary>
    public static void LoadBalance()
    {
        Cards.Model.BasicBalanceData basic = Resources.Load<Cards.Model.BasicBalanceData>("Configs/BasicBalanceData");
        basic.ConvertScriptables();
        Cards.Model.BalanceInfo.basicBalanceData = basic;
        Xunit.Assert.True(Cards.Model.BalanceInfo.FromJson(Resources.Load<TextAsset>("Configs/Balance").text));
    }

    /// <summary>
    /// The server stand-in on the code's Servers.Local (127.0.0.1:8000); another program on this machine may hold the
    /// port for a while.
    /// </summary>
    public static GameServer.GameServerHost StartServer(string profilePath)
    {
        GameServer.GameServerHost server = null;
        OnFreePort(() => server = GameServer.GameServerHost.Start(8000, profilePath, null, Player.Program.HmacKey));
        return server;
    }

    /// <summary>Starts a listener on port 8000, which another program on this machine may hold for a while.</summary>
    public static void OnFreePort(System.Action start)
    {
        for (int i = 0; ; i++)
        {
            try { start(); return; }
            catch (System.Net.HttpListenerException) when (i < 120) { System.Threading.Thread.Sleep(500); }
        }
    }

    /// <summary>
    /// The server stand-in on a new profile file, after a fresh install; at its end a fresh install again, the server
    /// stopped and the file deleted.
    /// </summary>
    public sealed class Session : System.IDisposable
    {
        public readonly string ProfilePath;
        readonly System.IDisposable _server;

        public Session(string name)
        {
            ProfilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + "-tests-" + System.Guid.NewGuid().ToString("N") + ".json");
            _server = StartServer(ProfilePath);
            FreshInstall();
        }

        public void Dispose()
        {
            FreshInstall();
            _server.Dispose();
            System.IO.File.Delete(ProfilePath);
        }
    }

    /// <summary>
    /// No account, profile or touch left from an earlier start in this process, as on a fresh install; requests go to
    /// this machine (Servers.Local), as the Player sets it.
    /// </summary>
    public static void FreshInstall()
    {
        Cards.GeneralGonfig.CurrentServer = Cards.Servers.Local;
        Cards.GeneralGonfig.UseHttp = true;
        Cards.Networking.NetworkManagerBestHttp.Instance.Reset();
        Cards.PlayerAccount.Instance.gClientId = Cards.PlayerAccount.Instance.gClientSecret = Cards.PlayerAccount.Instance.unicorn = string.Empty;
        Cards.Metagame.PlayerProfile.SetDefault();
        PlayerPrefs.DeleteAll();
        Input.touches = new Touch[0];
        EngineLoop.Pace = 0;
        EngineLoop.Reset();
    }
}
