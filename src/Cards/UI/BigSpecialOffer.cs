/*
 * Fills one large special-offer card from a chest record: the title, an optional countdown, a
 * price in gems, gold or store currency, and a preview image. SetData must run first, because it
 * sets the chest record, the currency choice and a fresh disposable container that the countdown
 * subscription joins. The countdown ticks once a second against server time and hides the card
 * when the target passes. Hiding the card disposes that container through OnDisable. Clicking the
 * card hands the stored chest record to the scene's special-offers initializer.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Cards.Model;
using Cards.Metagame;

namespace Cards.UI
{
    public class BigSpecialOffer : MonoBehaviour
    {
        [SerializeField] private GameObject _timerGameObject;
        [SerializeField] private TMP_Text _name;
        [SerializeField] private TMP_Text _timer;
        [SerializeField] private TMP_Text _price;
        [SerializeField] private Image _currencyImage;
        [SerializeField] private Image _mainImage;
        
        /// <summary>
        /// The owning panel matches this against chest iapId values, and SetData uses it as the
        /// localization key for the title.
        /// </summary>
        public string SpecialOfferId;
        private ChestData _data;
        private DateTime _targetTime;
        private CompositeDisposable _compositeDisposable;
        private CurrencyType _currencyType;

        public void SetData(ChestData data)
        {
            // A new container is made on each call, since a disposed CompositeDisposable would
            // immediately dispose anything added to it later.
            _compositeDisposable = new CompositeDisposable();
            
            _data = data;

            // Uses the raw id as the title when no translation exists.
            _name.text = Lean.Localization.LeanLocalization.GetTranslationText(SpecialOfferId) == null ? SpecialOfferId : Lean.Localization.LeanLocalization.GetTranslationText(SpecialOfferId);

            // Only the first settings entry is read, so the record needs at least one entry.
            var chestSettings = BalanceInfo.chestsBalanceData.GetChestSettings(_data.settings.First());
            
            _timerGameObject.SetActive(chestSettings.openTime > 0);

            if (chestSettings.openTime > 0)
            {
                // Sets the countdown target; the timer runs only when openTime is positive.
                _targetTime = GameHelper.ParseDateTime(chestSettings.openTime);
                StartTimer();
            }
            
            // Gems take priority over gold, and gold over real money; when none applies, the price
            // label keeps whatever text it already had.
            if (_data.crystalPrice > 0)
            {
                _currencyImage.gameObject.SetActive(true);
                _currencyImage.sprite = SpritesConfig.Instance.GetCurrencyIcon(CurrencyType.Gems);
                _price.text = _data.crystalPrice.ToString();
                _currencyType = CurrencyType.Gems;
            }
            else if (_data.goldPrice > 0)
            {
                _currencyImage.gameObject.SetActive(true);
                _currencyImage.sprite = SpritesConfig.Instance.GetCurrencyIcon(CurrencyType.Gold);
                _price.text = _data.goldPrice.ToString();
                _currencyType = CurrencyType.Gold;
 
            }
            else if (_data.iapId != string.Empty && Purchaser.Instance != null && Purchaser.Instance.HasPurchase(_data.iapId))
            {
                // A store price is shown only when iapId is non-empty and the purchaser has the
                // product, and its text is filled in asynchronously.
                _currencyImage.gameObject.SetActive(false);
                GetPurchaseLocalizedCostWhenPurchaserInitialized();
                _currencyType = CurrencyType.RealMoney;
            }

            _mainImage.sprite = SpritesConfig.Instance.GetSpecialOfferPreview(_data.chestID);
        }

        private void GetPurchaseLocalizedCostWhenPurchaserInitialized()
        {
            // Polls every frame until the purchaser reports it is initialized. LastOrDefault then
            // emits once, when TakeWhile completes, so the label is written a single time. If the
            // purchaser is already initialized, the first frame ends the poll. AddTo(this) ties
            // the poll to this component's lifetime.
            Observable.EveryUpdate()
                .TakeWhile(_ => Purchaser.Instance.IsInitialized() == false)
                .LastOrDefault()
                .Subscribe(_ =>
                {
                    _price.text = Purchaser.Instance.GetPurchaseLocalizedCost(_data.iapId);
                    ((RectTransform)_price.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 160f);
                }).AddTo(this);
        }
        
        private void StartTimer()
        {
            // The predicate is checked on each one-second tick, so the label is first written one
            // second after start. Once server time reaches the target, the sequence completes and
            // the completion handler hides the card.
            Observable.Interval(TimeSpan.FromSeconds(1))
                .TakeWhile (count =>  _targetTime.CompareTo(ServerTime.Instance.Now()) > 0)
                .Subscribe (
                    x => 
                    {
                        if (_timer != null)
                        {
                            _timer.text = StringUtils.GetTimeText(_targetTime.Subtract(ServerTime.Instance.Now()));
                        }
                    }
                    ,
                    (Exception e) => { }
                    ,
                        () => { DisableOffer(); }
                    )
                .AddTo(_compositeDisposable);
        }

        private void DisableOffer()
        {
            // Deactivating the card triggers OnDisable, which disposes the countdown.
            gameObject.SetActive(false);
        }
        
        private void OnDisable()
        {
            _compositeDisposable?.Dispose();
        }
        
        private string ReadableTime(int timeLeft)
        {
            if (timeLeft < 0)
            {
                return "00:00:00";
            }
    
            int seconds = timeLeft % 60;
            timeLeft /= 60;
            int min = timeLeft % 60;
            timeLeft /= 60;
            string time = timeLeft > 9 ? timeLeft + ":" : "0" + timeLeft + ":";
            time += min > 9 ? min + ":" : "0" + min + ":";
            time += seconds > 9 ? seconds.ToString() : "0" + seconds;
    
            return time;
        }

        public void OnClick()
        {
            // Closes any tutorial hint before the offers open.
            WindowsManager.Instance.HideWindow<TutorialHintPanel>();
            
            // If the scene has no SpecialOffersInitializer, the click does nothing.
            var specialList = FindObjectOfType<SpecialOffersInitializer>();

            if (specialList != null)
            {
                specialList.OpenSpecialOffers(_data);               

            }
            else
            {
                return;
            }
        }
    }
}
