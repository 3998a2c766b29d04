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
        using (TestHost.StartServer(profilePath))
        {
            TestHost.FreshInstall();
            Player.Program.Start();

            Assert.True(EngineLoop.RunUntil(() => GlobalController.Instance != null && GlobalController.Instance.loadingFinished, 900));
            Assert.True(PlayerProfile.Instance.humanId >= 0);
            Assert.Equal(PlayerAccount.Instance.gClientId, PlayerPrefs.GetString("LocalServer.PlayerAccount.gClientId"));
            Assert.NotEqual("", PlayerAccount.Instance.unicorn);
        }
        TestHost.FreshInstall();
        File.Delete(profilePath);
    }
}
