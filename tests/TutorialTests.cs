using System.IO;
using Cards;
using Cards.Metagame;
using Cards.Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TutorialTests
{
    /// <summary>
    /// The shipped graph (Resources/Configs/Tutorial): a node activates only when it is the current step's node,
    /// in its scene, and in battle on its turn and side; activating moves the step on.
    /// </summary>
    [Fact]
    public void NodeActivatesOnlyAtItsStepSceneTurnAndSide()
    {
        EngineLoop.Reset();
        PlayerProfile.SetDefault();
        SceneManager.SceneBuilder = name => { };
        SceneManager.LoadScene("Battle");
        EngineLoop.RunFrame();
        new GameObject("WindowsCanvas").AddComponent<WindowsManager>();
        new GameObject("TutorialLogic").AddComponent<TutorialLogic>();
        EngineLoop.RunFrame();
        var profile = PlayerProfile.Instance.profileData;

        Assert.False(TutorialLogic.CheckCondition(NodeType.Dialog)); // step 0's dialog belongs to Main
        Assert.Equal(0, profile.currentTutorialStep);

        profile.currentTutorialStep = 2; // the battle step: turn 0, the player's side
        var game = new GameObject("GameController").AddComponent<GameController>();
        Turn(game, 1, true);
        Assert.False(TutorialLogic.CheckCondition(NodeType.Arrows)); // the arrows' turn, not their step
        Assert.False(TutorialLogic.CheckCondition(NodeType.BattleStep));
        Turn(game, 0, false);
        Assert.False(TutorialLogic.CheckCondition(NodeType.BattleStep));
        Turn(game, 0, true);
        Assert.True(TutorialLogic.CheckCondition(NodeType.BattleStep));
        Assert.Equal(3, profile.currentTutorialStep);
        Assert.False(TutorialLogic.CheckCardId(18)); // while the battle step is current, only its card (14) may be played
        Turn(game, 1, true); // the player's next turn: its node takes over, or the step's card and (now occupied) cell bind
        Assert.True(TutorialLogic.CheckCondition(NodeType.Arrows));
        Assert.True(TutorialLogic.CheckCardId(18) && TutorialLogic.CheckCardPosition(new FieldPosition(0, 1)));
    }

    /// <summary>
    /// The graph's battle node starts the scripted battle: the tutorial battle config with its fight name, which
    /// GameController and TutorialBotLogic read, then the Battle scene.
    /// </summary>
    [Fact]
    public void BattleNodeStartsTheScriptedTutorialBattle()
    {
        EngineLoop.Reset();
        PlayerProfile.SetDefault();
        string loaded = null;
        SceneManager.SceneBuilder = name => loaded = name;
        SceneManager.LoadScene("Main");
        EngineLoop.RunFrame();
        new GameObject("TutorialLogic").AddComponent<TutorialLogic>();
        EngineLoop.RunFrame();
        PlayerProfile.Instance.profileData.currentTutorialStep = 1;
        TutorialLogic.SetCachedStep(1); // the server holds step 1 already (a resumed tutorial): no save request

        Assert.True(TutorialLogic.CheckCondition(NodeType.Battle));
        EngineLoop.RunFrame();
        Assert.True(BattleConfig.tutroialBattle);
        Assert.Equal("Step0", BattleConfig.specialBattle);
        Assert.True(((TutorialBattleData)TutorialLogic.GetCurrentData()).specialBotLogic);
        Assert.Equal("Battle", loaded);
        BattleConfig.ChooseConfig(false);
    }

    /// <summary>
    /// A new player's scripted battle through the Player: the battle step's hint points at a card and a cell, and the
    /// player's finger drags that card there through BattleInput, whose tutorial checks take no other.
    /// </summary>
    [Fact]
    public void FingerPlaysTheHintedCardOnTheHintedCell()
    {
        using (new TestHost.Session("tutorial"))
        {
            Player.Program.Start();
            EngineLoop.Pace = 0;
            var cell = new FieldPosition(2, 0); // the graph's battle step: card 14 at row 2, column 0
            UnitInfo placed = null;
            try
            {
                Assert.True(EngineLoop.RunUntil(() =>
                {
                    Player.Tutorial.Follow();
                    var model = GameController.Instance != null ? (GameModel)Player.SceneObjects.Get(GameController.Instance, "_gameModel") : null;
                    placed = model != null && model.player1Hero != null ? GameModel.GetUnit(model, true, cell) : null;
                    return placed != null;
                }, 20000));
                Assert.Equal(14, placed.id);
                Assert.Equal(3, PlayerProfile.Instance.profileData.currentTutorialStep);
            }
            finally
            {
                BattleConfig.ChooseConfig(false);
            }
        }
    }




    private static void Turn(GameController game, int turn, bool player1Turn)
    {
        Player.SceneObjects.Set(game, "_gameState", BattleState.WaitingForPlayerCommands);
        Player.SceneObjects.Set(game, "_gameModel", new GameModel { turnCount = turn, player1Turn = player1Turn });
    }
}
