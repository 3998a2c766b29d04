/*
 * Drives the tutorial as a linear list of nodes from a NodeCanvas asset, indexed by the profile's
 * currentTutorialStep. Gameplay calls CheckCondition with the kind of event that happened. If the
 * node at the current step has that type and its conditions hold, that node becomes current and is
 * activated, which advances the step. The other static checks consult the current node to limit
 * which card, cell or input is allowed. All state is static and is set up in Start.
 */
using Assets.Scripts.AnimationEditor;
using Assets.Scripts.AnimationEditor.Nodes;
using Cards;
using Cards.Metagame;
using Cards.Model;
using Cards.Networking;
using Cards.UI;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialLogic : MonoBehaviour
{
    public string assetName = string.Empty;

    private static NodeCanvas _nodeCanvas;

    private static CompositeDisposable _compositeDisposable;

    private static Node _currentNode;

    private static TutorialLogic _instance;

    private static int _cachedStep;

    public static TutorialLogic Instance
    {
        get
        {
            return _instance;
        }
    }

    public static bool IsTutorial
    {
        get
        {
            // True while the step index still points at a node; TerminateTutorial pushes it past
            // the end.
            return PlayerProfile.Instance.profileData.currentTutorialStep < _nodeCanvas.nodes.Count;
        }
    }

    private void Start()
    {
        _compositeDisposable = new CompositeDisposable();

        _instance = this;

        // Loads every ScriptableObject under Resources/Configs/Tutorial; assetName only appears in
        // the error text.
        ScriptableObject[] array = Resources.LoadAll<ScriptableObject>("Configs/Tutorial");

        if (array == null || array.Length == 0)
        {
            throw new UnityException(string.Concat(new string[]
            {
                "Cannot Load NodeCanvas: The specified path: ",
                assetName,
                " does not point to a save file!"
            }));
        }

        // Single throws unless exactly one loaded object is a NodeCanvas.
        _nodeCanvas = array.Single((ScriptableObject obj) => (obj as NodeCanvas) != null) as NodeCanvas;

        _nodeCanvas.UpdateSteps();
    }

    public static bool CheckCondition(NodeType nodeType)
    {
        if (PlayerProfile.Instance.profileData.currentTutorialStep >= _nodeCanvas.nodes.Count) return false;

        Debug.Log("PlayerProfile.Instance.profileData.currentTutorialStep: " + PlayerProfile.Instance.profileData.currentTutorialStep);

        // Only the node at exactly the current step is considered, so a later node cannot fire
        // until the ones before it have.
        Node node = _nodeCanvas.nodes[PlayerProfile.Instance.profileData.currentTutorialStep];
        if (node.nodeType != nodeType)
        {
            return false;
        }

        // Every condition must pass, and the first failure stops the loop. Turn and TurnSide are
        // only checked while a GameController exists.
        bool flag = true;
        for (int i = 0; i < node.conditions.Length; i++)
        {
            if (node.conditions[i].conditionType == ConditionType.Scene &&
                !SceneManager.GetActiveScene().name.Equals(node.conditions[i].stringValue))
            {
                Debug.Log("WRONG: " + node.conditions[i].conditionType);
                flag = false;
                break;
            }

            if (node.conditions[i].conditionType == ConditionType.Step &&
                PlayerProfile.Instance.profileData.currentTutorialStep != node.conditions[i].intValue)
            {
                Debug.Log("WRONG: " + node.conditions[i].conditionType);
                flag = false;
                break;
            }

            if (node.conditions[i].conditionType == ConditionType.Turn &&
                GameController.Instance != null &&
                GameController.Instance.Turn != node.conditions[i].intValue)
            {
                Debug.Log("WRONG: " + node.conditions[i].conditionType);
                flag = false;
                break;
            }

            if (node.conditions[i].conditionType == ConditionType.TurnSide &&
                GameController.Instance != null &&
                GameController.Instance.TurnSide != node.conditions[i].boolValue)
            {
                Debug.Log("WRONG: " + node.conditions[i].conditionType);
                flag = false;
                break;
            }
        }

        if (flag)
        {
            // Activation increments currentTutorialStep, so the next call looks at the following
            // node.
            _currentNode = node;
            Debug.Log("ACTIVATE NODE: " + node);
            _currentNode.ActivateStep();
            
            return true;
        }

        return false;
    }

    public static void SaveTutorialStep()
    {
        // No request is sent when the step equals the value given to SetCachedStep. The response
        // is ignored, and the subscription is kept in the shared disposable.
        if (PlayerProfile.Instance.profileData.currentTutorialStep == _cachedStep)
        {
            return;
        }

        _compositeDisposable.Add(NetworkManager.Instance.SaveTutorialStep(PlayerProfile.Instance.profileData.currentTutorialStep).Subscribe(delegate (GameRequestResponse x)
        {
        }));
    }

    public static void TryEndTutorial()
    {
        // Ends the tutorial only from the final node: with 5 nodes and step 4, 4 + 1 >= 5, so the
        // step becomes 5 and IsTutorial turns false.
        if (PlayerProfile.Instance.profileData.currentTutorialStep + 1 >= _nodeCanvas.nodes.Count)
        {
            PlayerProfile.Instance.profileData.currentTutorialStep++;
            SaveTutorialStep();
        }
    }

    public static void TerminateTutorial()
    {
        // Count + 1 lies past the last node, so IsTutorial and CheckCondition both report that no
        // tutorial is running.
        PlayerProfile.Instance.profileData.currentTutorialStep = _nodeCanvas.nodes.Count + 1;
        SaveTutorialStep();
    }

    public static object GetCurrentData()
    {
        return _currentNode.GetTutorialData();
    }

    public static bool CheckCardId(int cardId)
    {
        // With no current battle step, any card is allowed; with one, only the card id it names is
        // allowed.
        if (_currentNode != null && _currentNode is BattleStepNode battleStepNode)
        {
            return battleStepNode.stepData.cardId == cardId;
        }

        return true;
    }

    public static bool CheckCardPosition(FieldPosition targetPosition)
    {
        if (_currentNode != null && _currentNode is BattleStepNode battleStepNode)
        {
            return targetPosition.column == battleStepNode.stepData.column &&
                   targetPosition.row == battleStepNode.stepData.row;
        }

        return true;
    }

    public static bool CheckCardPositionOnOpenCardInfo(FieldPosition targetPosition)
    {
        // Outside the tutorial any cell is accepted. Inside it, only the OpenPanelNode's cell is
        // accepted, and no cell is accepted for other node types.
        if (!IsTutorial)
        {
            return true;
        }

        if (_currentNode != null && _currentNode is OpenPanelNode openPanelNode)
        {
            return targetPosition.column == openPanelNode.openPanelData.column &&
                   targetPosition.row == openPanelNode.openPanelData.row;
        }

        return false;
    }

    public static bool CheckCardNumberOnOpenCardInfo(int cardNum)
    {
        // Same rule as the cell check, but matched on the card number.
        if (!IsTutorial)
        {
            return true;
        }

        if (_currentNode != null && _currentNode is OpenPanelNode openPanelNode)
        {
            return cardNum == openPanelNode.openPanelData.card;
        }

        return false;
    }

    public static bool CheckInput()
    {
        return _currentNode.nodeType == NodeType.Click;
    }

    public static void SetCachedStep(int step)
    {
        _cachedStep = step;
    }
}
