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
        Assert.Equal(GameController.Instance.Victory ? "VICTORY!" : "DEFEAT!", Player.SceneObjects.Text(filler, "_result"));
    }

    /// <summary>
    /// A ladder fight as FightMenu's Fight button opens it: the opponent from the server's stand-in, each command sent
    /// to it; after two, the finger presses the battle settings menu's auto-win, a win the server accepts with a battle
    /// chest in a free slot, which the result screen shows.
    /// </summary>
    [Fact]
    public void LadderFightTalksToTheServerAndItsWinGivesABattleChest()
    {
        var requests = new System.Collections.Generic.List<string>();
        var log = GameServer.GameServerHost.Log;
        GameServer.GameServerHost.Log = line => { lock (requests) requests.Add(line); };
        try
        {
            RunBattle("ladder", () =>
            {
                var filler = UnityEngine.Object.FindObjectOfType<ResultCanvasFiller>();
                Assert.Equal("VICTORY!", Player.SceneObjects.Text(filler, "_result"));
                var data = Cards.Metagame.PlayerProfile.Instance.profileData;
                Assert.Equal(Cards.Metagame.Chests.ChestType.Battle, data.lastChest.chestType);
                Assert.Contains(data.activeChests, c => c.chestId == data.lastChest.chestId);
                Assert.True(((ChestSkinChooser)Player.SceneObjects.Get(filler, "_chestImage")).gameObject.activeSelf);
                lock (requests)
                {
                    Assert.Contains(requests, r => r.Contains("profileAct.getTestOpponent"));
                    Assert.Contains(requests, r => r.Contains("profileAct.surrenderTest"));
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

    private static void RunBattle(string battle, Action check, Func<bool> winWhen = null)
    {
        using (new TestHost.Session("battle"))
        {
            Player.Program.Start();
            EngineLoop.Pace = 0;
            Assert.True(EngineLoop.RunUntil(Player.Program.Targets["loading"], 3000));
            // A player past the tutorial, whose end is saved on the server as the last step.
            TutorialLogic.TerminateTutorial();
            EngineLoop.RunFrames(10);
            Player.BattleScenes.Choose(battle);
            GlobalController.Instance.StartBattle();
            try
            {
                if (winWhen != null)
                {
                    // On its next turn the finger opens the settings menu and presses auto-win.
                    Assert.True(EngineLoop.RunUntil(winWhen, 60000));
                    Player.Finger.AutoWin = true;
                }
                Assert.True(EngineLoop.RunUntil(Player.BattleScenes.ResultShown, 60000));
                Assert.Equal("", BattleConfig.battleErrorMessage);
                check();
            }
            finally
            {
                Player.Finger.AutoWin = false;
                BattleConfig.ChooseConfig(false);
            }
        }
    }



}
