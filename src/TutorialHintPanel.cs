/*
 * Shows a pointing hint for the current tutorial step, chosen by the runtime type of
 * TutorialLogic.GetCurrentData(). StepData loops a finger dragging from a hand card to a field
 * cell. An int[] bobs an arrow above each listed card. OpenPanelData points at a collection card,
 * a field cell or a named object, and can close the hint once a given window is enabled. Looping
 * tweens go into _sequences and subscriptions into _compositeDisposable; both are rebuilt in each
 * OnShow and killed or disposed in OnHide. OnHide also re-enables the panel's raycaster and
 * reports a Click condition, except on a few tutorial steps.
 */
using System;
using System.Collections.Generic;
using Cards;
using DG.Tweening;
using Cards.Metagame;
using Cards.UI;
using Cards.Model;
using Cards.Visualization;
using UnityEngine;
using UnityEngine.UI;
using Cards.Metagame.Chests;
using UniRx;
using UniRx.Triggers;
using WebSocketSharp;

public class TutorialHintPanel : BaseWindow
{
    [SerializeField] private RectTransform _finger;
    [SerializeField] private RectTransform[] _arrows;
    [SerializeField] private GraphicRaycaster _graphicRaycaster;
    [SerializeField] private Canvas _fingerCanvas;
    [SerializeField] private GameObject _specialPopUp;
    [SerializeField] private Animator _animator;
    [SerializeField] private ParticleSystem _particleSystem;

    /// <summary>
    /// Subtracted from target positions so the finger sits a little below-left of the point it
    /// marks.
    /// </summary>
    private readonly Vector3 OFFSET = new Vector3(.2f, .25f, 1);
    private readonly Vector3 CARD_UPGRADE_OFFSET = new Vector3(1.5f, 1.5f, 0);
    private readonly float TWEEN_TIME = 1f;

    private CompositeDisposable _compositeDisposable;
    private List<Sequence> _sequences;

    protected override void OnShow()
    {
        base.OnShow();

        _animator.SetTrigger("CLickEnd");
        // Recreated on each show because OnHide disposes the old CompositeDisposable, and a
        // disposed UniRx CompositeDisposable immediately disposes anything added to it later.
        _sequences = new List<Sequence>();
        _compositeDisposable = new CompositeDisposable();
        var data = TutorialLogic.GetCurrentData();
        // Every hint element starts hidden, so only the branch matching the data turns its own
        // elements on.
        _specialPopUp.SetActive(false);
        _finger.gameObject.SetActive(false);
        for (int i = 0; i < _arrows.Length; i++)
        {
            _arrows[i].gameObject.SetActive(false);
        }

        if (data is StepData)
        {
            StepData sData = (StepData)data;
            _specialPopUp.SetActive(sData.isSpecialPopup);
            _finger.gameObject.SetActive(true);
            _finger.position = BattleVisualizationHelper.GetCardPosition((sData.cardId < 10000), sData.card);
            Vector3 position = BattleVisualizationHelper.GetUnitPosition(true, new FieldPosition(sData.row, sData.column), 0) - OFFSET;

            // One loop: press trigger, wait 0.5 s, drag for 1 s to the cell, particles for card
            // ids below 10000, release trigger, wait 1.5 s, move back for 1 s. SetLoops(-1)
            // repeats it until OnHide kills it.
            Sequence mySequence = DOTween.Sequence();
            mySequence.AppendCallback(() => _animator.SetTrigger("ClickDown"));
            mySequence.AppendInterval(.5f);
            mySequence.Append(_finger.DOMove(position, TWEEN_TIME));
            if (sData.cardId < 10000)
            {
                mySequence.AppendCallback(() => _particleSystem.Play());
            }
            mySequence.AppendCallback(() => _animator.SetTrigger("ClickUp"));
            mySequence.AppendInterval(1.5f);
            // _finger.position is read while the sequence is built, so the return target is the
            // card position set above, not wherever the finger is later.
            mySequence.Append(_finger.DOMove(_finger.position, TWEEN_TIME));
            mySequence.SetLoops(-1);

            _sequences.Add(mySequence);
        }

        if (data is int[])
        {
            int[] sData = (int[])data;
            // Each entry needs its own arrow, so _arrows must be at least as long as the array.
            for (int i = 0; i < sData.Length; i++)
            {
                _arrows[i].gameObject.SetActive(true);
                _arrows[i].position = BattleVisualizationHelper.GetCardPosition(true, sData[i]) + Vector3.up * 1.5f;


                // The arrow sits 1.5 above the card and bobs 0.5 higher and back, taking 1 s each
                // way.
                Vector3 pos = _arrows[i].position + Vector3.up * .5f;

                Sequence mySequence = DOTween.Sequence();
                mySequence.Append(_arrows[i].DOMove(pos, TWEEN_TIME));
                mySequence.Append(_arrows[i].DOMove(_arrows[i].position, TWEEN_TIME));
                mySequence.SetLoops(-1);

                _sequences.Add(mySequence);
            }
        }

        if (data is OpenPanelData)
        {
            OpenPanelData sData = (OpenPanelData)data;

            // A card of -1 means no collection card; any other value points at that card in the
            // open collection panel.
            if (sData.card != -1)
            {
                var cardPanel = FindObjectOfType<CollectionCardsPanel>();
                var position = cardPanel.GetCardPosition(sData.card);


                if (position.transform is RectTransform)
                {
                    // Turning off this panel's raycaster while adding one on the target lets
                    // clicks reach the highlighted element.
                    _graphicRaycaster.enabled = false;
                    _finger.gameObject.SetActive(true);

                    var follower = _finger.GetComponent<FingerTransformFollower>();

                    if (follower != null)
                    {
                        // A follower keeps the finger on the target as it moves. Without one, the
                        // finger is placed once.
                        follower.Init(Vector3.zero, position.transform);
                    }
                    else
                    {
                        _finger.position = position.transform.position;
                    }

                    position.AddComponent<GraphicRaycaster>();

                    WaitOpenPanel(sData.windowsIndex);
                }
            }
            else
            {
                // The field-cell case uses side false in GetUnitPosition, unlike the StepData
                // drag, which uses true.
                if (string.IsNullOrEmpty(sData.name) && sData.column != -1 && sData.row != -1)
                {
                    _finger.gameObject.SetActive(true);

                    _finger.position = BattleVisualizationHelper.GetUnitPosition(false, new FieldPosition(sData.row, sData.column), 0) - OFFSET;

                    WaitOpenPanel(sData.windowsIndex);
                }
                else if (sData.column == -1 && sData.row == -1 && sData.name.IsNullOrEmpty())
                {
                    WindowsManager.Instance.ShowWindow<NicknamePanel>();
                    Hide();
                }
                else if (!string.IsNullOrEmpty(sData.name))
                {
                    // GameObject.Find only returns active objects, so an inactive target shows no
                    // finger and installs no wait.
                    if (GameObject.Find(sData.name) != null)
                    {
                        Debug.Log(" I FIND: " + sData.name);
                        _finger.gameObject.SetActive(true);

                        var obj = GameObject.Find(sData.name);

                        var follower = _finger.GetComponent<FingerTransformFollower>();

                        if (follower != null)
                        {
                            follower.Init(OFFSET, obj.transform);
                        }
                        else
                        {
                            _finger.position = obj.transform.position - OFFSET;
                        }

                        if (obj.transform is RectTransform)
                        {
                            obj.AddComponent<GraphicRaycaster>();
                        }
                        _graphicRaycaster.enabled = false;

                        // An optional second object whose GraphicRaycaster is also switched off
                        // while the hint is shown.
                        if (!string.IsNullOrEmpty(sData.additionalMenuToDisable) && GameObject.Find(sData.additionalMenuToDisable) != null)
                        {
                            var battleUI = GameObject.Find(sData.additionalMenuToDisable);
                            var battleUIRaycaster = battleUI.GetComponent<GraphicRaycaster>();

                            if (battleUIRaycaster != null)
                            {
                                battleUIRaycaster.enabled = false;
                            }
                        }

                        WaitOpenPanel(sData.windowsIndex);
                    }
                }
            }

            // Runs for every OpenPanelData case, including the one that has just called Hide.
            _fingerCanvas.overrideSorting = sData.isOverrideSorting;
            _animator.SetTrigger("ClickLoop");
        }

        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Index 0 means no wait and 1–5 select a window; any other value leaves window null and fails
    /// at the next dereference.
    /// </summary>
    private void WaitOpenPanel(int windowsIndex)
    {
        BaseWindow window = null;

        if (windowsIndex == 0)
        {
            return;
        }
        else if (windowsIndex == 1)
        {
            window = WindowsManager.Instance.GetWindow<BattleCardInfo>();
        }
        else if (windowsIndex == 2)
        {
            window = WindowsManager.Instance.GetWindow<NicknamePanel>();
        }
        else if (windowsIndex == 3)
        {
            window = WindowsManager.Instance.GetWindow<ChestSettingsPanel>();
        }
        else if (windowsIndex == 4)
        {
            window = WindowsManager.Instance.GetWindow<ShopPanel>();
        }
        else if (windowsIndex == 5)
        {
            window = WindowsManager.Instance.GetWindow<UpgradeCardPanel>();
        }

        Debug.Log("WIndow: " + window);

        // OnEnableAsObservable emits each time the window's GameObject is enabled, so opening that
        // window closes the hint.
        var observer = window.gameObject.OnEnableAsObservable();

        Debug.Log("ENABLED: " + observer);

        _compositeDisposable.Add(observer.Subscribe(x =>
        {
            Debug.Log("HIDE");
            Hide();
        }, e =>
        {
            DebugLogger.LogError("Something wrong with Tutorial dialog panel");
        }));
    }

    protected override void OnHide()
    {
        base.OnHide();

        // The sequences loop forever, so they must be killed here or the finger and arrows keep
        // moving after the hint is hidden.
        for (int i = 0; i < _sequences.Count; i++)
        {
            _sequences[i].Kill();
        }

        _compositeDisposable.Dispose();
        _graphicRaycaster.enabled = true;

        // On the listed tutorial steps, hiding the hint doesn't report the Click condition.
        if (PlayerProfile.Instance.profileData.currentTutorialStep != 39 && PlayerProfile.Instance.profileData.currentTutorialStep != 29
            && PlayerProfile.Instance.profileData.currentTutorialStep != 45 && PlayerProfile.Instance.profileData.currentTutorialStep != 51
            && PlayerProfile.Instance.profileData.currentTutorialStep != 53)
        {
            TutorialLogic.CheckCondition(NodeType.Click);
        }
    }
}
