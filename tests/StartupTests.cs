using System;
using System.IO;
using System.Linq;
using Cards;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using Cards.UI;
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
        using (new TestHost.Session("startup"))
        {
            Player.Program.Start();

            Assert.True(EngineLoop.RunUntil(Player.Program.Targets["loading"], 900));
            Assert.True(PlayerProfile.Instance.humanId >= 0);
            Assert.Equal(PlayerAccount.Instance.gClientId, PlayerPrefs.GetString("LocalServer.PlayerAccount.gClientId"));
            Assert.NotEqual("", PlayerAccount.Instance.unicorn);
        }
    }

    /// <summary>
    /// The start with nothing listening: the request that gets no answer shows the scene's alert; with the server up,
    /// its button runs the start-up again, up to the filled main menu.
    /// </summary>
    [Fact]
    public void NoServerShowsTheAlertWhoseButtonRestartsTheStart()
    {
        var profilePath = Path.Combine(Path.GetTempPath(), "startup-tests-" + Guid.NewGuid().ToString("N") + ".json");
        TestHost.FreshInstall();
        Player.Program.Start();
        Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<Alert>() != null, 300));
        var alert = UnityEngine.Object.FindObjectOfType<Alert>();
        Assert.Equal("No connection", Player.SceneObjects.Text(alert, "_messageText"));
        using (TestHost.StartServer(profilePath))
        {
            alert.OnClick();
            Assert.True(EngineLoop.RunUntil(Player.Program.Targets["menu"], 900));
        }
        TestHost.FreshInstall();
        File.Delete(profilePath);
    }

    /// <summary>
    /// The app leaving the screen after the start schedules the inactive-player notification a day later; back on the
    /// screen it is cancelled; with a battle chest opening, the next pause adds the chest-ready one at its remaining time.
    /// </summary>
    [Fact]
    public void PauseSchedulesTheInactivePlayerAndChestReadyNotifications()
    {
        using (new TestHost.Session("startup"))
        {
            Player.Program.Start();
            Assert.True(EngineLoop.RunUntil(Player.Program.Targets["loading"], 900));

            EngineLoop.ApplicationPause(true);
            Assert.Equal(new[] { TimeSpan.FromHours(24) }, LocalNotification.Pending.Values.Select(n => n.delay));
            EngineLoop.ApplicationPause(false);
            Assert.Empty(LocalNotification.Pending);

            var started = ServerTime.Instance.Now().AddHours(-1);
            PlayerProfile.Instance.profileData.activeChests = new[] { new Chest { chestType = ChestType.Battle, settingsId = 21, startOpeningTime = (started - GameHelper.Epoch).TotalMilliseconds } };
            EngineLoop.ApplicationPause(true);
            var remaining = started.AddMilliseconds(BalanceInfo.chestsBalanceData.GetChestSettings(21).openTime) - ServerTime.Instance.Now();
            Assert.Equal(2, LocalNotification.Pending.Count);
            Assert.InRange(LocalNotification.Pending.Values.Min(n => n.delay), remaining, remaining + TimeSpan.FromSeconds(1));
        }
    }
}
