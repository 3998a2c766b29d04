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
        RunBattle("order vs undead", ShowsTheResult);
    }

    private static void ShowsTheResult()
    {
        var filler = UnityEngine.Object.FindObjectOfType<ResultCanvasFiller>();
        Assert.Equal(GameController.Instance.Victory ? "VICTORY!" : "DEFEAT!", ((TMPro.TMP_Text)Player.SceneObjects.Get(filler, "_result")).text);
    }

    /// <summary>
    /// A ladder fight as FightMenu's Fight button opens it: the opponent from the server's stand-in, each command sent
    /// to it, and the player leaving mid-battle (the settings menu's leave) is a defeat the server accepts.
    /// </summary>
    [Fact]
    public void LadderFightTalksToTheServerAndLeavingLoses()
    {
        var requests = new System.Collections.Generic.List<string>();
        var log = GameServer.GameServerHost.Log;
        GameServer.GameServerHost.Log = line => { lock (requests) requests.Add(line); };
        try
        {
            RunBattle("ladder", () =>
            {
                var filler = UnityEngine.Object.FindObjectOfType<ResultCanvasFiller>();
                Assert.Equal("DEFEAT!", ((TMPro.TMP_Text)Player.SceneObjects.Get(filler, "_result")).text);
                lock (requests)
                {
                    Assert.Contains(requests, r => r.Contains("profileAct.getTestOpponent"));
                    Assert.Contains(requests, r => r.Contains("profileAct.surrenderTest") || r.Contains("surrender"));
                }
            }, () => { lock (requests) return requests.FindAll(r => r.Contains("profileAct.sendTestCommand")).Count >= 2; } );
        }
        finally
        {
            GameServer.GameServerHost.Log = log;
        }
    }

    /// <summary>
    /// A campaign chapter as its button opens it: the campaign's opponent, played to a hero's death.
    /// </summary>
    [Fact]
    public void CampaignChapterBattleRunsToTheResultScreen()
    {
        RunBattle("campaign:0:0", ShowsTheResult);
    }

    private static void RunBattle(string battle, Action check, Func<bool> leaveWhen = null)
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
                if (leaveWhen != null)
                {
                    // On the player's turn the hand leaves the cards for the settings menu's leave button.
                    Assert.True(EngineLoop.RunUntil(() => GameController.Instance != null && leaveWhen() &&
                        Player.SceneObjects.Get(GameController.Instance, "_gameState").ToString() == "WaitingForPlayerCommands", 60000));
                    UnityEngine.Object.FindObjectOfType<Player.Finger>().enabled = false;
                    GameController.Instance.LeaveGame();
                }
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
        Input.touches = new Touch[0];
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
