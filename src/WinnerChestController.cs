/*
 * Shows the winner chest's state in the menu. UpdateChestTimer parses winnerChestResetTimestamp;
 * while that time is ahead of server time, the chest is greyed and StartTimer counts down each
 * second, calling UpdateChestTimer again once the time passes. Otherwise the chest is white, and
 * the label shows winsCount against cfg.winsToUnlock until that is reached, after which the open
 * button replaces the label background. The countdown subscription ends with this object.
 */
using System;
using Cards;
using Cards.Metagame;
using Cards.Model;
using Lean.Localization;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


public class WinnerChestController : MonoBehaviour
{
    [SerializeField] private TMPro.TMP_Text _targetText;
    [SerializeField] private GameObject _button;
    [SerializeField] private Image _buttonBg;

    [SerializeField] private Image _mainImage;
    private DateTime _targetTime = DateTime.MaxValue;

    private void Start()
    {
        _mainImage.sprite = SpritesConfig.Instance.GetChest(Cards.Metagame.Chests.ChestType.Winner, CardRarity.Common, false);
    }

    /// <summary>
    /// The button is hidden and the background shown first, so each call starts from the locked
    /// look.
    /// </summary>
    public void UpdateChestTimer()
    {
        _button.SetActive(false);
        _buttonBg.enabled = true;
        
        ChestsConfig cfg = BalanceInfo.chestsBalanceData.ChestsConfig;
        int winsCount = PlayerProfile.Instance.profileData.winsCount;
        
        _targetTime = GameHelper.ParseDateTime(PlayerProfile.Instance.profileData.winnerChestResetTimestamp);

        if (_targetTime.CompareTo(ServerTime.Instance.Now()) > 0)
        {
            _mainImage.color = Color.gray;
            StartTimer();
            return;
        }
        _mainImage.color = Color.white;
        // For example, with winsToUnlock 3, two wins show 2/3 and three wins show the button.
        if (winsCount < cfg.winsToUnlock)
        {
            _targetText.text = $"<#ffff00ff>10</color> {LeanLocalization.GetTranslationText("Fights") ?? "Fights"}\n<#ffff00ff>{winsCount}/{cfg.winsToUnlock}</color>";
        }
        else
        {
            _buttonBg.enabled = false;
            _button.SetActive(true);
        }
    }

    private void StartTimer()
    {
        Observable.Interval(TimeSpan.FromSeconds(1)).TakeWhile(count => _targetTime.CompareTo(ServerTime.Instance.Now()) > 0).Subscribe(x =>
        {
            if (_targetText != null)
            {
                TimeSpan timeLeft = _targetTime.Subtract(ServerTime.Instance.Now());
                _targetText.text = StringUtils.GetTimeText(timeLeft);
                if (!_targetText.gameObject.activeInHierarchy)
                {
                    _targetText.gameObject.SetActive(true);
                }
            }
        }, e =>
        {
        }, UpdateChestTimer).AddTo(this);
    }

    /// <summary>
    /// Opens the chest settings window with the winner chest data for the player's current league.
    /// </summary>
    public void OpenChest()
    {
        WindowsManager.Instance.ShowWindow<ChestSettingsPanel>(BalanceInfo.chestsBalanceData.GetChestData(Cards.Metagame.Chests.ChestType.Winner, PlayerProfile.Instance.profileData.currentLeague), null); 
    }
}
