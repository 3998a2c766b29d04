/*
 * Shows how many simple chests are ready to open and counts down to the next one.
 * UpdateChestsTimer takes the Simple-type active chests and counts those whose start time plus
 * cfg.simpleChestTime has passed in server time. It lights that many chest images, dims the rest
 * and enables the button when at least one is ready. With fewer than two ready, StartTimer ticks
 * each second until the earliest pending chest is due, and its completion calls UpdateChestsTimer
 * again to recount. OnEnable and OnDisable restart and stop that countdown through the shared
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Model;
using Lean.Localization;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.Metagame.Chests
{
    public class SimpleChestController : MonoBehaviour
    {
        [SerializeField] private TMPro.TMP_Text _targetText;
        private string _textReady;
        [SerializeField] private Image _targetTextBg;
        [SerializeField] private Sprite _hasTimerSprite;
        [SerializeField] private Sprite _noTimerSprite;
        [SerializeField] private Button _button;
        private CompositeDisposable _compositeDisposable;

        /// <summary>
        /// Earliest ready time among pending chests; it stays DateTime.MaxValue when none are
        /// pending.
        /// </summary>
        private DateTime _targetTime = DateTime.MaxValue;

        private int _chestsCount = 0;

        [SerializeField] private Image[] _chests;

        /// <summary>
        /// Dims images from _chestsCount onward, so images already lit by an earlier
        /// UpdateChestsTimer call stay lit.
        /// </summary>
        private void Start()
        {
            for (int i = _chestsCount; i < _chests.Length; i++)
            {
                _chests[i].color = new Color(0, 0, 0, 0.6f);
            }
        }

        public void UpdateChestsTimer()
        {
            if (_compositeDisposable == null)
                _compositeDisposable = new CompositeDisposable();
            // Clearing ends the previous countdown, so only one timer runs even though the timer's
            // own completion calls this method.
            _compositeDisposable.Clear();
            
            ChestsConfig cfg = Model.BalanceInfo.chestsBalanceData.ChestsConfig;
            
            List<Chest> simpleChests = PlayerProfile.Instance.profileData.activeChests.ToList();
            simpleChests.RemoveAll(chest => chest.chestType != ChestType.Simple);
            _chestsCount = 0;
            _targetTime = DateTime.MaxValue;
            for (int i = 0; i < simpleChests.Count; i++)
            {
                // startOpeningTime plus simpleChestTime in milliseconds. For example, with 3600000
                // a chest started at 10:00 is ready at 11:00 server time; at 10:30 it is pending
                // and may become _targetTime.
                DateTime dateTime = GameHelper.ParseDateTime(simpleChests[i].startOpeningTime)
                    .AddMilliseconds(cfg.simpleChestTime);
                if (dateTime.CompareTo(ServerTime.Instance.Now()) <= 0)
                {
                    _chestsCount++;
                }
                else
                {
                    if (dateTime.CompareTo(_targetTime) < 0)
                    {
                        _targetTime = dateTime;
                    }
                }
            }

            // Ready chests beyond the number of images are clamped so the loops below stay in
            // range.
            if (_chestsCount > _chests.Length)
            {
                _chestsCount = _chests.Length;
            }
            _button.interactable = _chestsCount > 0;
            
            for (int i = 0; i < _chestsCount; i++)
            {
                _chests[i].color = Color.white;
            }
            
            for (int i = _chestsCount; i < _chests.Length; i++)
            {
                _chests[i].color = new Color(0, 0, 0, 0.6f);
            }
            
            // Two or more ready chests show the plain OpenChest label with the no-timer
            // background, and no countdown starts.
            if (_chestsCount >= 2)
            {
                _targetText.text = LeanLocalization.GetTranslationText("OpenChest") ?? "OpenChest";
                _targetTextBg.sprite = _noTimerSprite;
                return;
            }
            
            StartTimer();
        }

        private void StartTimer()
        {
            // Errors are swallowed. With exactly one ready chest the label reads OpenChest plus
            // the wait for the next; with none it reads NewChest. The text first changes after one
            // second.
            Observable.Interval(TimeSpan.FromSeconds(1)).TakeWhile(count => _targetTime.CompareTo(ServerTime.Instance.Now()) > 0).Subscribe(x =>
                {
                    if (_targetText != null)
                    {
                        if (_chestsCount == 1)
                        {
                            _targetText.text = $"{LeanLocalization.GetTranslationText("OpenChest") ?? "OpenChest"}\n<#ffff00ff>{StringUtils.GetTimeText(_targetTime.Subtract(ServerTime.Instance.Now()))}";
                            _targetTextBg.sprite = _hasTimerSprite;
                        }
                        else
                        {
                            _targetText.text = $"{LeanLocalization.GetTranslationText("NewChest") ?? "NewChest"}\n<#ffff00ff>{StringUtils.GetTimeText(_targetTime.Subtract(ServerTime.Instance.Now()))}";
                            _targetTextBg.sprite = _hasTimerSprite;
                        }
                    }
                }, e =>
                {},
                UpdateChestsTimer).AddTo(_compositeDisposable);
            
        }
        
        public void OpenChest()
        {
            Networking.ChestController.Instance.OpenSimpleChest();
        }
        
        
        public delegate void TimerEndedCallback();

        /// <summary>
        /// Clearing here stops the countdown while hidden; OnEnable starts it again once
        /// UpdateChestsTimer has run, and the container is disposed with the object.
        /// </summary>
        private void OnEnable()
        {
            if (_compositeDisposable != null)
            {
                UpdateChestsTimer();
            }
        }

        private void OnDisable()
        {
            if (_compositeDisposable != null)
            {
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
