using System;
using System.IO;
using Cards;
using Cards.UI;
using UnityEngine;
using Xunit;

public class BattleSceneTests
{
    /// <summary>
    /// From the Player's start to the menu, then a battle opened as FightMenu's variant buttons open it: the Battle scene's
    /// GameController plays "order vs undead" against SophisticatedBotLogic through the visualisation, the player's
    /// finger dragging cards through BattleInput, until a hero dies; the ResultScreen shows the result.
    /// </summary>
    [Fact]
    public void SpecialBattleRunsToTheResultScreen()
    {
        RunBattle("order vs undead", () =>
        {
            var filler = UnityEngine.Object.FindObjectOfType<ResultCanvasFiller>();
            Assert.Equal(GameController.Instance.Victory ? "VICTORY!" : "DEFEAT!", ((TMPro.TMP_Text)Player.SceneObjects.Get(filler, "_result")).text);
        });
    }

    private static void RunBattle(string battle, Action check)
    {
        var profilePath = Path.Combine(Path.GetTempPath(), "battle-tests-" + Guid.NewGuid().ToString("N") + ".json");
        using (StartServer(profilePath))
        {
            FreshInstall();
            Player.Program.Start();
            EngineLoop.Pace = 0;
            Assert.True(EngineLoop.RunUntil(() => GlobalController.Instance != null && GlobalController.Instance.loadingFinished, 3000));
            // A player past the tutorial, whose end is saved on the server as the last step.
            TutorialLogic.TerminateTutorial();
            EngineLoop.RunFrames(10);
            Player.BattleScenes.Choose(battle);
            GlobalController.Instance.StartBattle();
            try
            {
                Assert.True(EngineLoop.RunUntil(Player.BattleScenes.ResultShown, 60000));
                Assert.Equal("", BattleConfig.battleErrorMessage);
                check();
            }
            finally
            {
                BattleConfig.ChooseConfig(false);
                FreshInstall();
            }
        }
        File.Delete(profilePath);
    }

    /// <summary>
    /// A start in this process begins with no account, as a fresh install does.
    /// </summary>
    private static void FreshInstall()
    {
        Cards.Networking.NetworkManagerBestHttp.Instance.Reset();
        PlayerAccount.Instance.gClientId = PlayerAccount.Instance.gClientSecret = PlayerAccount.Instance.unicorn = string.Empty;
        Cards.Metagame.PlayerProfile.SetDefault();
        PlayerPrefs.DeleteAll();
        EngineLoop.Pace = 0;
        EngineLoop.Reset();
    }

    private static GameServer.GameServerHost StartServer(string profilePath)
    {
        for (int i = 0; ; i++)
        {
            try { return GameServer.GameServerHost.Start(8000, profilePath, null, Player.Program.HmacKey); }
            catch (System.Net.HttpListenerException) when (i < 120) { System.Threading.Thread.Sleep(500); }
        }
    }
}
