using System.Reflection;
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
        Turn(game, 2, true);
        Assert.False(TutorialLogic.CheckCondition(NodeType.Arrows)); // the arrows' turn, not their step
        Assert.False(TutorialLogic.CheckCondition(NodeType.BattleStep));
        Turn(game, 0, false);
        Assert.False(TutorialLogic.CheckCondition(NodeType.BattleStep));
        Turn(game, 0, true);
        Assert.True(TutorialLogic.CheckCondition(NodeType.BattleStep));
        Assert.Equal(3, profile.currentTutorialStep);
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

    private static void Turn(GameController game, int turn, bool player1Turn)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(GameController).GetField("_gameState", flags).SetValue(game, BattleState.WaitingForPlayerCommands);
        typeof(GameController).GetField("_gameModel", flags).SetValue(game, new GameModel { turnCount = turn, player1Turn = player1Turn });
    }
}
