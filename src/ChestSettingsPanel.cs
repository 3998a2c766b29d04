/*
 * Shows what a chest holds and the ways to open it, from either an owned battle chest (Chest) or a
 * shop-style offer (ChestData) passed to OnUpdateInfo. That method sets the name, the button
 * groups through SetUIActive, the chest sprite and the reward slots. While an opening battle chest
 * counts down, StartTimer refreshes the countdown and crystal price every second and calls
 * OnUpdateInfo again when time runs out. The button handlers StartOpen, ForceInstantOpen and
 * DecreaseTimeByVideo act on whichever chest the last update stored. OnDisable disposes the timer
 * subscriptions and clears both chest references.
 */
using Cards.Metagame.Chests;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using ApexUnityIntegration;
using Cards;
using Cards.Metagame;
using Cards.Model;
using Cards.Networking;
using Cards.UI;
using Fabric.Answers;
using Lean.Localization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ChestSettingsPanel : UpdatableBaseWindow
{
    [SerializeField]
    private Image _chestImage;
    [SerializeField]
    private GameObject _timer;
    [SerializeField]
    private GameObject _openButton;
    [SerializeField]
    private GameObject _openButton2;
    [SerializeField]
    private GameObject _videoButton;
    [SerializeField]
    private Image _openBackground;
    [SerializeField]
    private Image _open2Background;
    [SerializeField]
    private TMP_Text _openButtonText;
    [SerializeField]
    private TMP_Text _openButtonText2;
    [SerializeField]
    private TMP_Text _videoButtonText;
    [SerializeField]
    private Image _timerImage;
    [SerializeField]
    private ChestSlotController[] _slots;
    [SerializeField]
    private TMP_Text _name;
    [SerializeField]
    private TMP_Text _time;
    [SerializeField]
    private GameObject _crystalImage;
    [SerializeField]
    private GameObject _crystal2Image;
    [SerializeField]
    private GameObject _openText;
    [SerializeField]
    private GameObject _open2Text;

    /// <summary>
    /// At least one of these is set by OnUpdateInfo; the button handlers read the chest type from
    /// _chestData first, then _chest.
    /// </summary>
    private ChestData _chestData;
    private Chest _chest;

    /// <summary>
    /// Opening start plus the full open duration; both the countdown and the crystal price are
    /// measured against it.
    /// </summary>
    private DateTime _targetTime;
    private CompositeDisposable _compositeDisposable;
    /// <summary>
    /// Full open duration in milliseconds; remaining milliseconds divided by it gives the timer
    /// fill fraction.
    /// </summary>
    private float _allTime;
    /// <summary>
    /// Set only when a bool is passed as the second argument, so otherwise the value from an
    /// earlier call is kept.
    /// </summary>
    private bool _otherChestIsOpening;

    /// <summary>
    /// Localization keys by chestID; they take priority over the iapId and chest-type name keys,
    /// both on screen and in the analytics name in StartOpen.
    /// </summary>
    private readonly Dictionary<int, string> _specialChestNames = new Dictionary<int, string>
    {
        { 94, "small_gold_portionName" },
        { 95, "medium_gold_portionName" },
        { 96, "big_gold_portionName" }
    };

    protected override void OnShow()
    {
        base.OnShow();
        // In early tutorial steps the window is not raised above its siblings.
        if (TutorialLogic.IsTutorial && PlayerProfile.Instance.profileData.currentTutorialStep < 40) return;
        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Expects objs[0] to be a Chest or ChestData and an optional bool in objs[1] that marks
    /// another chest as already opening.
    /// </summary>
    protected override void OnUpdateInfo(params object[] objs)
    {
        if (_compositeDisposable == null) _compositeDisposable = new CompositeDisposable();
        // Before tutorial step 40 the battle chest is marked free and a fixed preview is shown,
        // skipping every argument check below.
        if (TutorialLogic.IsTutorial && PlayerProfile.Instance.profileData.currentTutorialStep < 40)
        {
            var battleChest = GameObject.Find("BattleChest");
            if(battleChest != null)
            {
                var chestController = battleChest.GetComponent<BattleChestController>();
                chestController.SetFree();
            }
            CreateTutorialChest();
            return;
        }

        // adsTimeDecr is in milliseconds, so dividing by 60000 gives minutes; 1800000 shows
        // "-30m".
        _videoButtonText.text = "-" + BalanceInfo.chestsBalanceData.ChestsConfig.adsTimeDecr / 60000 + "m";

        var freeCrystals = false;
        var listSettings = new List<ChestSettings>();

        // With no arguments only the video label above has changed.
        if (objs.Length == 0) return;

        if (objs.Length > 1 && objs[1] is bool) _otherChestIsOpening = (bool) objs[1];

        if (objs[0] is Chest)
        {
            var chest = (Chest) objs[0];
            _chest = chest;
            listSettings.Add(BalanceInfo.chestsBalanceData.GetChestSettings(chest.settingsId));
            var settings = BalanceInfo.chestsBalanceData.GetChestSettings(chest.settingsId);
            var rarity = (CardRarity) (settings == null ? 0 : (int) settings.rarity);
            // The name key is built from the chest type; Battle and BattleSuper add the rarity
            // name, giving "BattleChest" + rarity + "Name", while Simple gives "SimpleChestName".
            var chestName = chest.chestType + "Chest";
            if (chest.chestType == ChestType.Battle || chest.chestType == ChestType.BattleSuper)
                chestName += rarity;
            chestName += "Name";
            _name.text = LeanLocalization.GetTranslationText(chestName) ?? string.Empty;
            // Chest not started and no other chest opening: both start options are offered.
            if (chest.startOpeningTime <= 0 && !_otherChestIsOpening)
            {
                SetStartOpeningUI(listSettings);
            }
            else
            {
                // Another chest is opening, so only the second button shows, priced for the full
                // open time; 3600000 ms at 60000 per gem costs 60.
                if (_otherChestIsOpening)
                {
                    SetUIActive(false, false, true, false);
                    _timerImage.fillAmount = 0;
                    _crystal2Image.gameObject.SetActive(true);
                    _openButtonText2.text = ((int)(listSettings[0].openTime / BalanceInfo.chestsBalanceData.ChestsConfig.milisecondsForGem)).ToString();
                }
                else
                {
                    _allTime = listSettings[0].openTime;
                    _targetTime = GameHelper.ParseDateTime(chest.startOpeningTime).AddMilliseconds(_allTime);
                    // Countdown still running.
                    if (_targetTime.CompareTo(ServerTime.Instance.Now()) > 0)
                    {
                        SetUIActive(true, true, false, true);
                        var timeSpan = _targetTime.Subtract(ServerTime.Instance.Now());
                        _time.text = StringUtils.GetTimeText(timeSpan);
                        _timerImage.fillAmount = (float)(timeSpan.TotalMilliseconds / _allTime);

                        // Price rounds down, then adds one; 90000 ms left at 60000 per gem shows
                        // 2, and 120000 ms shows 3.
                        var crystals = (int)(timeSpan.TotalMilliseconds / BalanceInfo.chestsBalanceData.ChestsConfig.milisecondsForGem);
                        crystals++;
                        _openButtonText.text = crystals.ToString();
                        // Sets the label width to its preferred text width and keeps its height,
                        // so the number fits.
                        var vec = new Vector2(_openButtonText.GetPreferredValues().x, _openButtonText.GetComponent<RectTransform>().sizeDelta.y);
                        _openButtonText.GetComponent<RectTransform>().sizeDelta = vec;

                        StartTimer();
                    }
                    else
                    {
                        // Time has run out: only the first button stays, with the open label.
                        SetUIActive(false, false, false, false);
                        _openButton.SetActive(true);
                        _openButtonText.text = LeanLocalization.GetTranslationText("OpenChest") ?? "OpenChest";
                        var vec = new Vector2(_openButtonText.GetPreferredValues().x, _openButtonText.GetComponent<RectTransform>().sizeDelta.y);
                        _openButtonText.GetComponent<RectTransform>().sizeDelta = vec;
                    }
                }
            }

            _chestImage.sprite = SpritesConfig.Instance.GetChest(chest.chestType, rarity);
        }
        if (objs[0] is ChestData)
        {
            var chest = (ChestData) objs[0];
            _chestData = chest;
            for (var i = 0; i < chest.settings.Count; i++)
            {
                // freeCrystals turns on only inside the loop, so a crystals offer with no settings
                // entries is never shown as free.
                if (chest.chestType == ChestType.SimplyCrystals &&
                    !PlayerProfile.Instance.profileData.firstCrystalsPurchaseBought) freeCrystals = true;
                listSettings.Add(BalanceInfo.chestsBalanceData.GetChestSettings(chest.settings[i]));
            }
            // Name priority: special chest id, then store product key, then chest type.
            if (_specialChestNames.ContainsKey(chest.chestID))
            {
                _name.text = LeanLocalization.GetTranslationText(_specialChestNames[chest.chestID]) ?? string.Empty;
            }
            else if (!string.IsNullOrEmpty(chest.iapId))
            {
                _name.text = LeanLocalization.GetTranslationText(chest.iapId + "Name") ?? string.Empty;
            }
            else
            {
                _name.text = LeanLocalization.GetTranslationText(chest.chestType + "ChestName") ?? string.Empty;
            }
            _timer.SetActive(false);

            // Negative crystal prices count as 0.
            var cost = chest.crystalPrice > 0 ? chest.crystalPrice : 0;
            var costText = string.Empty;
            // The store's localized price wins when the product is known and the price text isn't
            // empty.
            if(Purchaser.Instance != null && chest.iapId != string.Empty && Purchaser.Instance.HasPurchase(chest.iapId))
            {
                if ((costText = Purchaser.Instance.GetPurchaseLocalizedCost(chest.iapId)) != string.Empty)
                {
                    _openButtonText.text = costText;
                }
                else _openButtonText.text = cost > 0 ? cost.ToString() : LeanLocalization.GetTranslationText("OpenFree") ?? "Free";
            }
            else
                _openButtonText.text = cost > 0 ? cost.ToString() : LeanLocalization.GetTranslationText("OpenFree") ?? "Free";

            _crystalImage.SetActive(chest.crystalPrice > 0);
            _openBackground.enabled = false;
            _openText.SetActive(false);
            _videoButton.SetActive(false);

            _chestImage.sprite = SpritesConfig.Instance.GetChest(chest.chestType, CardRarity.Common);
        }

        // Each slot keeps its first child and loses the rest; DestroyImmediate lowers childCount
        // at once, which lets this while loop end.
        foreach (var slot in _slots)
        {
            while (slot.transform.childCount > 1)
            {
                DestroyImmediate(slot.transform.GetChild(1).gameObject);
            }
            slot.gameObject.SetActive(false);
        }

        // The slots are filled in a fixed order: cards, crystals, gold, special cards, other. A
        // setter that returns true uses up its slot, so the slots stay packed with no gaps. If
        // there are no cards, crystals go into slot 0.
        var id = 0;

        if (_slots[id].SetCards(listSettings))
        {
            id++;
        }

        if (_slots[id].SetCrystals(freeCrystals, listSettings))
        {
            id++;
        }

        if (_slots[id].SetGold(listSettings))
        {
            id++;
        }

        if (_slots[id].SetSpecialCards(listSettings))
        {
            id++;
        }

        if (_slots[id].SetOther(listSettings))
        {
            id++;
        }
        // After tutorial step 48, showing the panel counts as the click the tutorial waits for.
        if (TutorialLogic.IsTutorial && PlayerProfile.Instance.profileData.currentTutorialStep > 48)
        {
            TutorialLogic.CheckCondition(NodeType.Click);
        }
    }

    /// <summary>
    /// The first button shows the open duration, converted from milliseconds to seconds. The second
    /// shows the crystal price to open the chest at once.
    /// </summary>
    private void SetStartOpeningUI(List<ChestSettings> settings)
    {
        SetUIActive(false, true, true, false);
        _crystalImage.SetActive(false);

        _openButtonText.text = StringUtils.GetTimeText(settings[0].openTime / 1000);

        _crystal2Image.SetActive(true);
        _openButtonText2.text = ((int)(settings[0].openTime / BalanceInfo.chestsBalanceData.ChestsConfig.milisecondsForGem)).ToString();
    }

    /// <summary>
    /// Fixed preview: 10 gold and 4 of special card id 3. Special cards go in slot 0, gold in slot
    /// 1, and slots 2 to 4 are hidden.
    /// </summary>
    private void CreateTutorialChest()
    {
        var settings = new List<ChestSettings>();
        var specialCardsCount = new List<int> {4};
        var chest = new ChestSettings {goldMin = 10, goldMax = 10, specialCardsId = new List<int>(1) {3}, specialCardsMin = specialCardsCount, specialCardsMax = specialCardsCount};
        settings.Add(chest);

        SetUIActive(false, false, false, false);
        _openButton.SetActive(true);

        _slots[0].SetSpecialCards(settings);
        _slots[1].SetGold(settings);
        _slots[2].gameObject.SetActive(false);
        _slots[3].gameObject.SetActive(false);
        _slots[4].gameObject.SetActive(false);

        _chestImage.sprite = SpritesConfig.Instance.GetChest(ChestType.Battle, CardRarity.Common);
    }

    /// <summary>
    /// isActive drives the timer; openGroup1 and openGroup2 toggle the first and second button with
    /// their backgrounds and labels.
    /// </summary>
    private void SetUIActive(bool isActive, bool openGroup1, bool openGroup2, bool videoGroup)
    {
        _timer.SetActive(isActive);
        _openButton.SetActive(openGroup1);
        _openBackground.enabled = openGroup1;
        _openText.SetActive(openGroup1);
        _crystalImage.SetActive(openGroup1);

        _openButton2.SetActive(openGroup2);
        _open2Background.enabled = openGroup2;
        _open2Text.SetActive(openGroup2);
        _crystal2Image.SetActive(openGroup1);

        // The video button is hidden after 5 or more ads today until the reset timestamp has
        // passed.
        if (videoGroup && PlayerProfile.Instance.profileData.videoAdsWatchedToday >= 5)
            if (GameHelper.ParseDateTime(PlayerProfile.Instance.profileData.videoAdsResetTimestamp)
                    .CompareTo(ServerTime.Instance.Now()) > 0)
                videoGroup = false;

        _videoButton.SetActive(videoGroup);
    }

    /// <summary>
    /// Ticks once a second until the target time is reached. Completing the stream calls
    /// UpdateChestInfo, which rebuilds the panel in its time-elapsed branch. Errors are ignored.
    /// Subscriptions live in _compositeDisposable, which OnDisable disposes.
    /// </summary>
    private void StartTimer()
    {
        if (_compositeDisposable == null) _compositeDisposable = new CompositeDisposable();

        Observable.Interval(TimeSpan.FromSeconds(1)).TakeWhile(count => _targetTime.CompareTo(ServerTime.Instance.Now()) > 0)
                .Subscribe(
                    x =>
                    {
                        // Guards ticks that arrive after the label is gone.
                        if(_time != null)
                        {
                            var timeSpan = _targetTime.Subtract(ServerTime.Instance.Now());
                            _time.text = StringUtils.GetTimeText(timeSpan);
                            _timerImage.fillAmount = (float)(timeSpan.TotalMilliseconds / _allTime);

                            var crystals = (int)(timeSpan.TotalMilliseconds / BalanceInfo.chestsBalanceData.ChestsConfig.milisecondsForGem);
                            crystals++;
                            _openButtonText.text = crystals.ToString();
                            var vec = new Vector2(_openButtonText.GetPreferredValues().x, _openButtonText.GetComponent<RectTransform>().sizeDelta.y);
                            _openButtonText.GetComponent<RectTransform>().sizeDelta = vec;
                        }
                    }, 
                    e => { },
                    UpdateChestInfo)
                .AddTo(_compositeDisposable);
    }

    private void UpdateChestInfo()
    {
        OnUpdateInfo(_chest);
    }

    /// <summary>
    /// Same refresh as UpdateChestInfo, but returns true to fit the bool callback shape.
    /// </summary>
    private bool UpdateChestInfoCallback()
    {
        OnUpdateInfo(_chest);
        return true;
    }

    /// <summary>
    /// Chain after a rewarded ad: cut the opening time, then refresh the chest list and this panel.
    /// </summary>
    private bool AdRewardedCallback()
    {
        ChestController.Instance.DecreaseOpeningTime(_chest, AdRewardedCallbackHelper);
        return true;
    }

    private bool AdRewardedCallbackHelper()
    {
        ChestsPanel.Instance.UpdateChests();
        UpdateChestInfoCallback();
        return true;
    }

    /// <summary>
    /// Does nothing when no ad helper instance exists.
    /// </summary>
    public void DecreaseTimeByVideo()
    {
        if (GoogleMobileAdsHelper.Instance != null)
            GoogleMobileAdsHelper.Instance.ShowAdVideo(AdRewardedCallback);
    }

    public void ForceInstantOpen()
    {
        // Chest type comes from _chestData, then _chest; with neither set it is Simple, which
        // matches no case and only hides.
        var chestType = _chestData == null ? _chest == null ? ChestType.Simple : _chest.chestType : _chestData.chestType;

        switch (chestType)
        {
            case ChestType.Battle:
            case ChestType.BattleSuper:
                // Without an owned chest the window stays open.
                if (_chest == null) return;

                var settings = BalanceInfo.chestsBalanceData.GetChestSettings(_chest.settingsId);
                // Price is the full open time over the gem unit, with no +1.
                var crystals = (int)(settings.openTime / BalanceInfo.chestsBalanceData.ChestsConfig.milisecondsForGem);
                if (crystals > PlayerProfile.Instance.profileData.crystals)
                {
                    windowsManager.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Not enough crystals!") ?? "Not enough crystals!");
                    return;
                }

                ChestController.Instance.OpenBattleChestInstantly(NetworkManager.Instance.OpenBattleChestInstantly(_chest.chestId, true), _chest);
                break;
        }

        Hide();
    }

    public void StartOpen()
    {
        WindowsManager.Instance.HideWindow<TutorialHintPanel>();
        // When the tutorial chest step is met, Battle chests are dropped from the local active
        // list and the window closes without a server call.
        if (TutorialLogic.CheckCondition(NodeType.Chest))
        {
            if(PlayerProfile.Instance.profileData.activeChests.Any(chest => chest.chestType == ChestType.Battle))
            {
                PlayerProfile.Instance.profileData.activeChests = PlayerProfile.Instance.profileData.activeChests.Where(chest => chest.chestType != ChestType.Battle).ToArray();
            }
            Hide();
            return;
        }

        var chestType = _chestData == null ? _chest == null ? ChestType.Simple : _chest.chestType : _chestData.chestType;

        switch (chestType)
        {
            case ChestType.Donate:
            case ChestType.SimplyGold:
            case ChestType.SimplyCrystals:
                // These types need offer data; otherwise the window stays open.
                if (_chestData == null) return;

                // Gold is checked before crystals; each shortfall shows an alert and keeps the
                // window open.
                if (_chestData.goldPrice > 0 && _chestData.goldPrice > PlayerProfile.Instance.profileData.gold)
                {
                    windowsManager.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Not enough money!") ?? "Not enough money!");
                    return;
                }

                if (_chestData.crystalPrice > 0 && _chestData.crystalPrice > PlayerProfile.Instance.profileData.crystals)
                {
                    windowsManager.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Not enough crystals!") ?? "Not enough crystals!");
                    return;
                }

                // An empty iapId means the offer is opened through a server request and logged
                // under its name. Otherwise a store purchase for that product starts.
                if (_chestData.iapId == string.Empty)
                {
                    string chestName = "donate_chest";
                    if (_specialChestNames.ContainsKey(_chestData.chestID))
                    {
                        chestName = _specialChestNames[_chestData.chestID];
                    }
                    else if (!string.IsNullOrEmpty(_chestData.iapId))
                    {
                        chestName = _chestData.iapId + "Name";
                    }
                    Debug.Log("Donate chest opened. ChestName: " + chestName);
                    Answers.LogCustom("DonateChestOpened", new Dictionary<string, object>() {{"ChestName", chestName}});
                    ChestController.Instance.OpenChest(NetworkManager.Instance.OpenDonateChest(chestType, _chestData.chestID), chestType);
                }
                else if (Purchaser.Instance != null)
                {
                    Purchaser.Instance.BuyProductID(_chestData.iapId);
                }
                break;

            case ChestType.Battle:
            case ChestType.BattleSuper:
                if (_chest == null) return;

                // Not started yet: begin opening, possibly show the rating prompt, and leave the
                // window open.
                if (_chest.startOpeningTime <= 0)
                {
                    ChestController.Instance.StartOpeningBattleChest(_chest.chestId);
                    RateTheGamePanel.Instance.TryToShow(true);
                    return;
                }
                else
                {
                    // Recomputes the remaining-time price with the same +1 rule as the timer
                    // before checking the player's crystals.
                    if (_targetTime.CompareTo(ServerTime.Instance.Now()) > 0)
                    {
                        var timeSpan = _targetTime.Subtract(ServerTime.Instance.Now());
                        _time.text = StringUtils.GetTimeText(timeSpan);
                        _timerImage.fillAmount =(float)(timeSpan.TotalMilliseconds / _allTime);

                        var crystals = (int)(timeSpan.TotalMilliseconds / BalanceInfo.chestsBalanceData.ChestsConfig.milisecondsForGem);
                        crystals++;
                        if (crystals > PlayerProfile.Instance.profileData.crystals)
                        {
                            windowsManager.ShowWindow<Alert>(LeanLocalization.GetTranslationText("Not enough crystals!") ?? "Not enough crystals!");
                            return;
                        }

                        ChestController.Instance.OpenBattleChestInstantly(NetworkManager.Instance.OpenBattleChestInstantly(_chest.chestId, false), _chest);
                    }
                    else
                    {
                        // Countdown already over, so the chest opens without a crystal check.
                        ChestController.Instance.OpenBattleChestInstantly(NetworkManager.Instance.OpenBattleChestInstantly(_chest.chestId, false), _chest);
                    }
                }
                break;

            case ChestType.Winner:
                ChestController.Instance.OpenChest(NetworkManager.Instance.OpenWinnerChest(), ChestType.Winner);
                break;
        }

        // Reached only by handled cases; the early returns above keep the window open.
        Hide();
    }

    /// <summary>
    /// Disposes running timers and creates a new container so a later StartTimer can subscribe
    /// again, then forgets the shown chest.
    /// </summary>
    void OnDisable()
    {
        if (_compositeDisposable != null) _compositeDisposable.Dispose();
        _compositeDisposable = new CompositeDisposable();
        _chest = null;
        _chestData = null;
    }
}
