/*
 * Drives one chest slot in a chest panel, showing it as locked, empty, or holding a chest that is
 * closed, opening or ready. Initialize picks the locked or empty layout directly and otherwise
 * hands over to UpdateChestState. UpdateChestState works out the state from the chest's start
 * time, its settings' open time and server time. While the chest is opening, a one-second UniRx
 * interval refreshes the countdown and the gem price, and when the target time passes it calls
 * UpdateChestState again so the slot switches to opened. The timer subscription lives in
 * _compositeDisposable, which UpdateChestState replaces and SetFree disposes, and OnClick routes
 * taps by the current state.
 */
using System;
using System.Linq;
using Cards;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityTime = UnityEngine.Time;
using Cards.Networking;
using Cards.UI;
using Lean.Localization;

public class BattleChestController : MonoBehaviour
{
    [SerializeField]
    private ChestsPanel _chestsPanel;
    [SerializeField]
    private TMP_Text _priceText;
    [SerializeField]
    private TMP_Text _targetText;
    [SerializeField]
    private TMP_Text _openText;
    [SerializeField]
    private GameObject _crystalImage;
    [SerializeField]
    private GameObject _lockText;
    [SerializeField]
    private GameObject _chestGameObject;
    [SerializeField]
    private GameObject _buttonGameObject;
    [SerializeField]
    private Image _circle;
    [SerializeField]
    private Sprite[] _circles;
    [SerializeField]
    private ChestSkinChooser _skinChooser;

    /// <summary>
    /// Chest shown in this slot; null while the slot is locked or empty, which makes Id return -1.
    /// </summary>
    private Chest _chest;
    private State _currentState;
    private CompositeDisposable _compositeDisposable;
    /// <summary>
    /// Moment the opening finishes; the timer counts down to it and the gem price is derived from
    /// the time left.
    /// </summary>
    private DateTime _targetTime;

    public State CurrentState
    {
        get { return _currentState; }
    }

    public int Id
    {
        get
        {
            return _chest != null ? _chest.chestId : -1;
        }
    }

    /// <summary>
    /// A new slot starts empty with the chest hidden until Initialize runs.
    /// </summary>
    private void Awake()
    {
        _chestGameObject.SetActive(false);
        _compositeDisposable = new CompositeDisposable();
        _currentState = State.Free;
    }

    public void Initialize(Chest chest, bool slotIsOpened, bool otherChestOpening)
    {
        // An unbought slot shows the unlock price from the chest config and switches to Lock, so
        // the next tap buys the slot.
        if (!slotIsOpened)
        {
            _lockText.SetActive(true);
            _crystalImage.SetActive(true);
            _priceText.text = BalanceInfo.chestsBalanceData.ChestsConfig.unlockChestSlot.ToString();
            _openText.gameObject.SetActive(false);
            _currentState = State.Lock;
            _buttonGameObject.SetActive(true);
        }
        else
        {
            _lockText.SetActive(false);
            // The chest object is shown only when a chest is given, and its active flag, read just
            // below, decides between the chest branch and the empty branch.
            _chestGameObject.SetActive(chest != null);
            _buttonGameObject.SetActive(false);
            if (_chestGameObject.activeSelf)
            {
                _circle.sprite = _circles[0];
                _chest = chest;
                // The chest is grayed out when another battle or super battle chest in the profile
                // has already started opening and this one has not.
                _skinChooser.GetComponent<Image>().color = PlayerProfile.Instance.profileData.activeChests.Any(ch => ch != _chest && (ch.chestType == ChestType.Battle || ch.chestType == ChestType.BattleSuper) && ch.startOpeningTime > 0) && _chest.startOpeningTime <= 0 ? Color.gray : Color.white;
            }
            else
            {
                _chest = null;
                SetFree();
                return;
            }
            _skinChooser.Initialize(chest.chestType, chest.settingsId);
            UpdateChestState();
        }
    }

    /// <summary>
    /// Works out the state from _chest.startOpeningTime: zero or less means Closed; otherwise the
    /// finish time is compared with server time to give Opening or Opened. Each call replaces the
    /// subscription container, so a running countdown is dropped before a new one starts.
    /// </summary>
    public void UpdateChestState()
    {
        if (_chest == null)
        {
            return;
        }
        if (_compositeDisposable != null)
        {
            _compositeDisposable.Dispose();
        }
        _compositeDisposable = new CompositeDisposable();

        // A start time above zero selects the price layout with the gem icon; otherwise it selects
        // the ready layout with the open label.
        SetButtonPrice(_chest.startOpeningTime > 0);

        if (_chest.startOpeningTime <= 0)
        {
            if (_compositeDisposable != null)
            {
                _compositeDisposable.Dispose();
            }
            _currentState = State.Closed;
            // Repeats the grayed-out test from Initialize: while another battle chest is opening
            // the prompt is blank. Otherwise it shows the localized start text, or the key itself
            // when no translation exists.
            _targetText.text = PlayerProfile.Instance.profileData.activeChests.Any(ch => ch != _chest && (ch.chestType == ChestType.Battle || ch.chestType == ChestType.BattleSuper) && ch.startOpeningTime > 0) && _chest.startOpeningTime <= 0 ? string.Empty : LeanLocalization.GetTranslationText("StartOpenChest")??"StartOpenChest";
            _priceText.gameObject.SetActive(false);
        }
        else
        {
            ChestSettings chestSettings = BalanceInfo.chestsBalanceData.GetChestSettings(_chest.settingsId);
            // The finish time is the start plus the settings' openTime in milliseconds, or the
            // start plus one hour during the tutorial.
            _targetTime = TutorialLogic.IsTutorial ? GameHelper.ParseDateTime(_chest.startOpeningTime).AddHours(1) : GameHelper.ParseDateTime(_chest.startOpeningTime)
            .AddMilliseconds(chestSettings.openTime);
            if (_targetTime.CompareTo(ServerTime.Instance.Now()) > 0)
            {
                _currentState = State.Opening;
                _priceText.gameObject.SetActive(true);
                StartTimer();
            }
            else
            {
                // The finish time has already passed, so the slot shows the ready layout and opens
                // on the next tap.
                SetButtonPrice(false);
                _currentState = State.Opened;
            }
        }
        if (_currentState == State.Opening)
        {
            TimeSpan t = _targetTime.Subtract(ServerTime.Instance.Now());
            _targetText.text = StringUtils.GetTimeText(t);
            // The gem price is the whole number of gem periods left, plus one. For example, 90,000
            // ms left at 60,000 ms per gem gives 1, shown as 2, and any time under one period
            // still costs 1.
            int crystals = (int)(t.TotalMilliseconds / BalanceInfo.chestsBalanceData.ChestsConfig.milisecondsForGem);
            crystals++;
            _priceText.text = crystals.ToString();
            StartTimer();
        }
    }

    private void SetButtonPrice(bool isOpening)
    {
        _targetText.gameObject.SetActive(true);
        if (!isOpening)
        {
            _targetText.text = LeanLocalization.GetTranslationText("ChestReady") ?? "ChestReady";
        }
        _crystalImage.SetActive(isOpening);
        _openText.gameObject.SetActive(!isOpening);
        _priceText.gameObject.SetActive(isOpening);
    }

    /// <summary>
    /// Opening and Opened both show the settings window with false, while Closed passes the panel's
    /// other-chest check instead.
    /// </summary>
    public void OnClick()
    {
        switch (_currentState)
        {
            case State.Closed:
                if (TutorialLogic.IsTutorial)
                {
                    // In the tutorial, tapping a closed chest stamps its start time as now, in
                    // milliseconds since GameHelper.Epoch. Initialize then runs again, so the
                    // chest shows as opening at once.
                    _chest.startOpeningTime = DateTime.Now.Subtract(GameHelper.Epoch).TotalMilliseconds;
                    Initialize(_chest, true, false);
                    WindowsManager.Instance.ShowWindow<ChestSettingsPanel>(_chest, null);
                    WindowsManager.Instance.HideWindow<TutorialHintPanel>();
                }
                else
                {
                    WindowsManager.Instance.ShowWindow<ChestSettingsPanel>(_chest, _chestsPanel.CheckOtherChests(_chest, false));
                }
                break;
            case State.Opening:
                WindowsManager.Instance.ShowWindow<ChestSettingsPanel>(_chest, false);
                break;
            case State.Opened:
                WindowsManager.Instance.ShowWindow<ChestSettingsPanel>(_chest, false);
                break;
            case State.Lock:
                // UnlockChest is passed as the callback for the slot purchase.
                ChestController.Instance.BuyChestSlot(UnlockChest);
                break;
            default:
                Debug.Log("Unknow state");
                break;
        }
    }

    /// <summary>
    /// Initializes the slot again as bought but empty, which ends in SetFree.
    /// </summary>
    private void UnlockChest()
    {
        Initialize(null, true, _chestsPanel.CheckOtherChests(_chest, false));
    }

    private void StartTimer()
    {
        SetButtonPrice(true);
        // TakeWhile ends the sequence once server time reaches _targetTime. The completion handler
        // then runs UpdateChestState again, and the empty handler drops any errors.
        Observable.Interval(TimeSpan.FromSeconds(1)).TakeWhile(count => _targetTime.CompareTo(ServerTime.Instance.Now()) > 0).Subscribe(x =>
        {
            // Skips the update once the text object has been destroyed, relying on Unity's
            // overloaded null check.
            if (_targetText != null)
            {
                TimeSpan t = _targetTime.Subtract(ServerTime.Instance.Now());
                _targetText.text = StringUtils.GetTimeText(t);
                int crystals = (int)(t.TotalMilliseconds / BalanceInfo.chestsBalanceData.ChestsConfig.milisecondsForGem);
                crystals++;
                _priceText.text = crystals.ToString();
            }
        }, e => { }, () => UpdateChestState()).AddTo(_compositeDisposable);
    }

    public void SetFree()
    {
        _currentState = State.Free;
        _chestGameObject.SetActive(false);
        _buttonGameObject.SetActive(false);
        // Disposing stops any running countdown for the chest that was in this slot.
        if (_compositeDisposable != null)
        {
            _compositeDisposable.Dispose();
        }
        // Empty slots use the second circle sprite and occupied slots use the first, so _circles
        // needs at least two entries.
        _circle.sprite = _circles[1];
    }

    /// <summary>
    /// Moves the start time earlier by amount, in the same milliseconds unit OnClick writes, which
    /// brings the finish time forward; the slot must hold a chest.
    /// </summary>
    public void DecreaseOpeningTime(int amount)
    {
        _chest.startOpeningTime -= amount;
        UpdateChestState();
    }
}
