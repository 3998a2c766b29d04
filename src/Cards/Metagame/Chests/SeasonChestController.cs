/*
 * Shows the season chest button and its countdown. Initialize derives the start of the current
 * period from the season chest time and the config. UpdateChestsTimer compares the player's last
 * opening with that start, then either enables the button or counts down to the next chest. The
 * interval subscriptions are cleared on disable, restarted on enable once initialized, and
 * disposed on destroy.
 */
using Cards.Model;
using Cards.Networking;
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using UnityTime = UnityEngine.Time;
using Lean.Localization;

namespace Cards.Metagame.Chests
{
    public class SeasonChestController : MonoBehaviour
    {
        public delegate void TimerEndedCallback();

        [SerializeField]
        private Text _targetText;
        [SerializeField]
        private Image _chestImage;
        [SerializeField]
        private Button _button;

        /// <summary>
        /// MaxValue marks that Initialize has not run yet, which OnEnable checks.
        /// </summary>
        DateTime _targetTime = DateTime.MaxValue;
        private string _textReady;
        private DateTime _lastSeasonChestTime;
        private double _seasonChestTime;
        private CompositeDisposable _compositeDisposable;

        private void Start()
        {
            // The chest stays black until it becomes available.
            _chestImage.color = Color.black;
            _compositeDisposable = new CompositeDisposable();
        }

        public void Initialize(double seasonChestTime)
        {
            ChestsConfig chestConfig = BalanceInfo.chestsBalanceData.ChestsConfig;
            // The period start is one reload interval before the start of the period holding
            // seasonChestTime, plus the offset. For example, time 300, reload 100 and offset 10
            // give k = 2 and a start of 210.
            double time = seasonChestTime / chestConfig.reloadSeasonChest;
            int k = (int)time;
            k--;
            _seasonChestTime = seasonChestTime;
            _targetTime = GameHelper.ParseDateTime(seasonChestTime);
            _lastSeasonChestTime = GameHelper.ParseDateTime(k * chestConfig.reloadSeasonChest + chestConfig.offsetSeasonChest);
            UpdateChestsTimer();
        }

        public void UpdateChestsTimer()
        {
            // A last opening after the period start means this period's chest is already taken, so
            // the button stays locked until the timer ends.
            if (GameHelper.ParseDateTime(PlayerProfile.Instance.profileData.lastOpenedSeasonChest).CompareTo(_lastSeasonChestTime) > 0)
            {
                _button.interactable = false;
                StartTimer();
            }
            else
            {
                _chestImage.color = Color.white;
                _targetText.text = LeanLocalization.GetTranslationText("OpenChest") ?? "OpenChest";
                _button.interactable = true;
            }
        }

        private void StartTimer()
        {
            // When the timer completes, the period advances and the availability check runs again.
            Observable.Interval(TimeSpan.FromSeconds(1)).TakeWhile(count => _targetTime.CompareTo(ServerTime.Instance.Now()) > 0).Subscribe(x =>
            {
                if (_targetText != null)
                {
                    _targetText.text = StringUtils.GetTimeText(_targetTime.Subtract(ServerTime.Instance.Now()));
                }
            }, e => { }, () => Initialize(_seasonChestTime + BalanceInfo.chestsBalanceData.ChestsConfig.reloadSeasonChest)).AddTo(_compositeDisposable);
        }

        public void OpenChest()
        {
            ChestController.Instance.OpenChest(NetworkManager.Instance.OpenSeasonChest(), ChestType.Season, null);
            UpdateChestsTimer();
        }

        private void OnEnable()
        {
            if (_compositeDisposable != null && _targetTime != DateTime.MaxValue)
            {
                UpdateChestsTimer();
            }
        }

        private void OnDisable()
        {
            if (_compositeDisposable != null)
            {
                // Clear disposes the current subscriptions but leaves the container usable for
                // OnEnable, unlike Dispose in OnDestroy.
                _compositeDisposable.Clear();
            }
        }

        private void OnDestroy()
        {
            if (_compositeDisposable != null)
            {
                _compositeDisposable.Dispose();
            }
        }
    }
}
