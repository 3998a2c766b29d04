/*
 * Plays the current tutorial dialog. It reads DialogData from TutorialLogic, optionally renders an
 * enemy unit prefab through a dedicated camera into a RawImage, and advances one phrase per Click,
 * showing the enemy or hero bubble as isEnemyPhrase says. When the phrases run out, when there are
 * none, or after the first click in alternative mode, it destroys the unit, hides the panel and
 * reports a Click condition. OnHide also reports Battle and asks TutorialLogic to end the
 * tutorial.
 */
using Cards;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using TMPro;

public class TutorialDialogPanel : BaseWindow
{
    [SerializeField] private Camera _unitCamera;
    [SerializeField] private RenderTexture _tutorialTexture;
    [SerializeField] private RawImage _enemyImage;
    [SerializeField] private GameObject _enemyBubble;
    [SerializeField] private GameObject _heroBubble;
    [SerializeField] private GameObject _heroImage;
    [SerializeField] private TMP_Text _enemyText;
    [SerializeField] private TMP_Text _heroText;
    [SerializeField] private Canvas _canvas;

    private DialogData _dialogData;
    private GameObject _unit;
    private int _currentDialogStep;

    protected override void OnShow()
    {
        base.OnShow();
        _dialogData = (DialogData)TutorialLogic.GetCurrentData();

        // With no phrases the dialog closes at once, the same way as after the last click.
        if (_dialogData.phrase.Length == 0)
        {
            if (_unit != null)
            {
                Destroy(_unit);
            }
            Hide();
            TutorialLogic.CheckCondition(NodeType.Click);
            return;
        }

        // An orderInLayer of zero or less leaves the canvas on its parent's sorting.
        _canvas.overrideSorting = _dialogData.orderInLayer > 0;
        _canvas.sortingOrder = _dialogData.orderInLayer;
        if (_unitCamera != null)
        {
            _unitCamera.gameObject.SetActive(true);
            _unitCamera.targetTexture = _tutorialTexture;

            _enemyImage.texture = _tutorialTexture;
            _enemyImage.gameObject.SetActive(true);
        }
        else
        {
            _enemyImage.gameObject.SetActive(false);
        }


        // A non-empty enemy name loads Units/<name>/<name>Prefab from Resources and parents it
        // under the unit camera, so it appears in the render texture.
        if (_dialogData.enemyName != string.Empty && !string.IsNullOrEmpty(_dialogData.enemyName))
        {
            _unit = Instantiate(Resources.Load($"Units/{_dialogData.enemyName}/{_dialogData.enemyName}Prefab", typeof(GameObject)), _unitCamera.transform) as GameObject;
            if (_unit != null)
            {
                // The unit is placed one unit in front of the camera and slightly lower, then
                // turned 180° to face the camera.
                _unit.transform.localPosition = new Vector3(0, -0.5f, 1f);
                _unit.transform.Rotate(Vector3.up, 180);
            }
        }

        _currentDialogStep = 0;
        ChangePhrase();
        transform.SetAsLastSibling();
    }

    public void Click()
    {
        _currentDialogStep++;


        // With three phrases, the first two clicks show phrases 1 and 2 and the third closes.
        // Alternative dialogs close on the first click.
        if (_currentDialogStep < _dialogData.phrase.Length && !_dialogData.isAlternative)
        {
            ChangePhrase();
        }
        else
        {
            if (_unit != null)
            {
                Destroy(_unit);
            }
            Hide();
            TutorialLogic.CheckCondition(NodeType.Click);
        }
    }

    private void ChangePhrase()
    {
        if (_dialogData.isAlternative)
        {
            // Alternative mode uses two phrases in one step. The enemy says phrase[step]; the hero
            // says the same phrase after a victory and phrase[step + 1] otherwise, so the data
            // needs at least two phrases.
            _enemyBubble.SetActive(_dialogData.isEnemyPhrase[_currentDialogStep]);
            _heroBubble.SetActive(!_dialogData.isEnemyPhrase[_currentDialogStep]);
            // When the localization lookup gives null, the raw phrase key is shown.
            _enemyText.text = Lean.Localization.LeanLocalization.GetTranslationText(_dialogData.phrase[_currentDialogStep]) ?? _dialogData.phrase[_currentDialogStep];
            _heroText.text = GameController.Instance.Victory ? Lean.Localization.LeanLocalization.GetTranslationText(_dialogData.phrase[_currentDialogStep]) ?? _dialogData.phrase[_currentDialogStep] : Lean.Localization.LeanLocalization.GetTranslationText(_dialogData.phrase[_currentDialogStep + 1]) ?? _dialogData.phrase[_currentDialogStep + 1];
        }
        else
        {
            // Both texts get the same phrase and only one bubble is visible, so isEnemyPhrase must
            // be at least as long as phrase.
            _enemyBubble.SetActive(_dialogData.isEnemyPhrase[_currentDialogStep]);
            _heroBubble.SetActive(!_dialogData.isEnemyPhrase[_currentDialogStep]);
            _enemyText.text = Lean.Localization.LeanLocalization.GetTranslationText(_dialogData.phrase[_currentDialogStep]) ?? _dialogData.phrase[_currentDialogStep];
            _heroText.text = Lean.Localization.LeanLocalization.GetTranslationText(_dialogData.phrase[_currentDialogStep]) ?? _dialogData.phrase[_currentDialogStep];
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
        TutorialLogic.CheckCondition(NodeType.Battle);
        TutorialLogic.TryEndTutorial();
    }
}
