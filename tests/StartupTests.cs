using System.IO;
using Cards;
using Cards.Metagame;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world (frame loop, objects, scene): tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartupTests
{
    /// <summary>
    /// The Player's start (server setting, Main scene) against the server stand-in in this process: with no stored
    /// account and nobody signed in, the chain gets a new account, creates the profile, reads rating and balance,
    /// then sets loadingFinished; the new credentials are kept in PlayerPrefs for the next start.
    /// </summary>
    [Fact]
    public void FreshStartCreatesAccountAndProfileUpToLoadingFinished()
    {
        var profilePath = Path.Combine(Path.GetTempPath(), "startup-tests-" + System.Guid.NewGuid().ToString("N") + ".json");
        using (StartServer(profilePath))
        {
            EngineLoop.Reset();
            PlayerPrefs.DeleteAll();
            // No profile from an earlier start in this process, as on a fresh install.
            PlayerProfile.SetDefault();
            Player.Program.Start();

            Assert.True(EngineLoop.RunUntil(() => GlobalController.Instance != null && GlobalController.Instance.loadingFinished, 900));
            Assert.True(PlayerProfile.Instance.humanId >= 0);
            Assert.Equal(PlayerAccount.Instance.gClientId, PlayerPrefs.GetString("LocalServer.PlayerAccount.gClientId"));
            Assert.NotEqual("", PlayerAccount.Instance.unicorn);
        }
        EngineLoop.Pace = 0;
        EngineLoop.Reset();
        File.Delete(profilePath);
    }

    /// <summary>
    /// The code's Servers.Local is 127.0.0.1:8000; another program on this machine may hold the port for a while.
    /// </summary>
    private static GameServer.GameServerHost StartServer(string profilePath)
    {
        for (int i = 0; ; i++)
        {
            try
            {
                return GameServer.GameServerHost.Start(8000, profilePath, null, Player.Program.HmacKey);
            }
            catch (System.Net.HttpListenerException) when (i < 120)
            {
                System.Threading.Thread.Sleep(500);
            }
        }
    }
}
