/// <summary>
/// A tutorial step can be activated and can hand back its data as an untyped object.
/// </summary>
public interface ITutorialStep
{
    void ActivateStep();
    object GetTutorialData();
}

public enum State 
{
    Free,
    Closed,
    Opening,
    Opened,
    Lock
};

public enum NodeType { Battle, LoadScene, Dialog, BattleStep, Chest, Arrows, Click }

public enum ConditionType { Scene, Step, Turn, TurnSide }
