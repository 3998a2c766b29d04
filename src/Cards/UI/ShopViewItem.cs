/*
 * Renders one shop list entry from a ChestData: the price and its currency, an optional old-offer
 * amount, a countdown that hides the entry when it runs out, and artwork chosen by chest type.
 * SetData resets the widgets and replaces the subscription group each time the item is reused, so
 * a countdown from earlier data stops. A real-money price is written only after the purchaser
 * reports it is initialized. OnClick opens the chest details window, or the special-offer screen
 * for special offers.
 */
using System;
using System.Linq;
using UnityEngine;
using UIWidgets;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;
using Cards.UI;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using Newtonsoft.Json.Linq;
using Lean.Localization;
using TMPro;

namespace Cards.UI
{
	public class ShopViewItem : ListViewItem
	{
		[SerializeField]
		private Image _offerIcon;
		[SerializeField]
		private TMP_Text _currentOffer;
		[SerializeField]
		private TMP_Text _oldOffer;
		[SerializeField]
		private TMP_Text _timer;
		[SerializeField]
		private TMP_Text _price;
		[SerializeField]
		private GameObject _hotImage;
		[SerializeField]
		private GameObject _timerGameObject;
		[SerializeField]
		private Image _currencyImage;
		[SerializeField]
		private Image _mainImage;
		[SerializeField]
		private TMP_Text _currencyAmount;
		[SerializeField]
		private Image _noCostImage;
		
		private ChestData _data;
		private DateTime _targetTime;
		/// <summary>
		/// Holds the countdown subscription. SetData rebuilds it, and it is disposed when the item
		/// is disabled.
		/// </summary>
		private CompositeDisposable _compositeDisposable;

		private CurrencyType _currencyType;

		/// <summary>
		/// Set only for special offers that stay visible. It decides which screen OnClick opens.
		/// </summary>
		private bool _isSpecialOffer;
		
		public void SetData(ChestData data)
		{
			_isSpecialOffer = false;
			if (_compositeDisposable != null)
				_compositeDisposable.Dispose();
			_compositeDisposable = new CompositeDisposable();
			_data = data;
			// Only the first settings entry drives the countdown. LINQ First throws if the
			// settings list is empty.
			ChestSettings settings = BalanceInfo.chestsBalanceData.GetChestSettings(_data.settings.First());
			if(_offerIcon != null)
				_offerIcon.gameObject.SetActive(false);
			if(_currentOffer != null)
				_currentOffer.text = string.Empty;
			if (_oldOffer != null)
				_oldOffer.gameObject.SetActive(false);
			if (_noCostImage != null)
				_noCostImage.gameObject.SetActive(false);
			if (_data.oldOffer > 0)
			{
				_oldOffer.gameObject.SetActive(_data.oldOffer > 0);
				_oldOffer.text = _data.oldOffer.ToString();
			}
			// A positive open time starts a countdown to the moment that ParseDateTime returns for
			// it.
			if (settings.openTime > 0)
			{
				_timerGameObject.SetActive(settings.openTime > 0);
				_targetTime = GameHelper.ParseDateTime(settings.openTime);
				StartTimer();
			}
			
			// The scale is reset here because special offers enlarge the image further down, and a
			// reused item would otherwise keep that larger scale.
			_mainImage.transform.localScale = Vector3.one;
			// A crystal price takes precedence over a gold price. A real-money price is used only
			// when neither is set and the purchaser knows the product id. If no branch matches,
			// _currencyType keeps its previous value.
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
			else if(_data.iapId != string.Empty && Purchaser.Instance != null && Purchaser.Instance.HasPurchase(_data.iapId))
			{
				_currencyImage.gameObject.SetActive(false);
				GetPurchaseLocalizedCostWhenPurchaserInitialized();
				_currencyType = CurrencyType.RealMoney;
			}
			_currencyAmount.gameObject.SetActive(false);

			// For a single-entry currency pack, the amount is goldMax if it is positive, otherwise
			// crystalMax. Before the first crystal purchase, crystals are shown doubled with the
			// base amount as the old offer: 500 shows as old 500 and current 1000.
			if (_data.chestType == ChestType.SimplyCrystals || _data.chestType == ChestType.SimplyGold)
			{
				_mainImage.sprite = SpritesConfig.Instance.GetSpecialShopItem(_data.chestID);
				if (_data.settings.Count == 1)
				{
					ChestSettings chestSettings = BalanceInfo.chestsBalanceData.GetChestSettings(_data.settings[0]);
					int amount = chestSettings.goldMax > 0 ? chestSettings.goldMax : chestSettings.crystalMax;
					if (_data.chestType == ChestType.SimplyCrystals)
					{
						if (!PlayerProfile.Instance.profileData.firstCrystalsPurchaseBought)
						{
							_oldOffer.text = amount.ToString();
							_oldOffer.gameObject.SetActive(true);
							_currentOffer.text = (2 * amount).ToString();
						}
						else
						{
							_currentOffer.text = amount.ToString();
						}
						_offerIcon.sprite = SpritesConfig.Instance.GetCurrencyIcon(CurrencyType.Gems);
					}
					else
					{
						_currentOffer.text = amount.ToString();
						_offerIcon.sprite = SpritesConfig.Instance.GetCurrencyIcon(CurrencyType.Gold);
					}
					_currentOffer.gameObject.SetActive(true);
					_offerIcon.gameObject.SetActive(true);
				}
			}
			else if (_data.chestType == ChestType.Donate)
			{
				_mainImage.sprite = SpritesConfig.Instance.GetChest(ChestType.Donate, CardRarity.Common, false);
			}
			else if (_data.chestType == ChestType.SpecialOffer)
			{
				// The beginner offer hides its entry once it has been bought. Other special offers
				// get a 1.6x image and are flagged so that OnClick routes to the special-offer
				// screen.
				if (_data.iapId == "special_offer_beginners" && PlayerProfile.Instance.profileData.beginnerOfferBought)
				{
					gameObject.SetActive(false);
				}
				else
				{
					_mainImage.sprite = SpritesConfig.Instance.GetSpecialOfferSprite(_data.chestID, true);
					_mainImage.transform.localScale *= 1.6f;
					_isSpecialOffer = true;
				}
			}

			// Resizes the price rect to the text's preferred width, keeping its current height.
			Vector2 newSize = new Vector2(_price.GetPreferredValues().x, _price.GetComponent<RectTransform>().sizeDelta.y);
			_price.GetComponent<RectTransform>().sizeDelta = newSize;

			if (_hotImage != null)
			{
				_hotImage.SetActive(_data.isHot);
			}
		}
		

		private void GetPurchaseLocalizedCostWhenPurchaserInitialized()
		{
			// EveryUpdate emits each frame, and TakeWhile completes on the first frame the
			// purchaser is initialized. LastOrDefault then emits once, even if nothing passed, so
			// the price is set exactly once. This subscription is tied to the object's lifetime,
			// not to _compositeDisposable.
			Observable.EveryUpdate()
					.TakeWhile(_ => !Purchaser.Instance.IsInitialized())
					.LastOrDefault()
					.Subscribe(_ =>
					{
						_price.text = Purchaser.Instance.GetPurchaseLocalizedCost(_data.iapId);
						_price.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 160f);
					})
					.AddTo(this);
		}
		
		
		private void StartTimer()
		{
			// Ticks every second while the target time is still after server time, showing the
			// time that remains, so the first text appears after one second. When the condition
			// fails, the sequence completes and DisableOffer hides the entry. Errors are ignored.
			Observable.Interval(TimeSpan.FromSeconds(1))
						.TakeWhile(count => _targetTime.CompareTo(ServerTime.Instance.Now())>0)
						.Subscribe(x =>
							{
								if (_timer != null)
									_timer.text = StringUtils.GetTimeText(_targetTime.Subtract(ServerTime.Instance.Now()));
							},
							e =>
							{
							},
							DisableOffer)
						.AddTo(_compositeDisposable);
		}

		
		
		private void DisableOffer()
		{
			gameObject.SetActive(false);
		}
		

		/// <summary>
		/// Disabling the entry, including by the timer's own completion, stops the countdown.
		/// </summary>
		private void OnDisable()
		{
			if(_compositeDisposable != null)
				_compositeDisposable.Dispose();
		}
		
		/// <summary>
		/// Formats a number of seconds as HH:MM:SS with zero padding, and negative input gives all
		/// zeros. For example, 3725 gives sec 5, then 62 gives min 2, then hours 1, which reads
		/// "01:02:05". Hours above 99 print with more digits.
		/// </summary>
		private string ReadableTime(int timeLeft)
		{
			if(timeLeft < 0)
				return "00:00:00";

			int sec = timeLeft % 60;
			timeLeft /= 60;
			int min = timeLeft % 60;
			timeLeft /= 60;
			string result = timeLeft > 9 ? timeLeft + ":" : "0" + timeLeft + ":";
			result += min > 9 ? min + ":" : "0" + min + ":";
			result += sec > 9 ? sec.ToString() : "0" + sec;

			return result;
		}

		public void OnClick()
		{
			if (!_isSpecialOffer)
			{
				WindowsManager.Instance.ShowWindow<ChestSettingsPanel>(_data);
			}
			else
			{
				SpecialOffersInitializer specialOffersInitializer = FindObjectOfType<SpecialOffersInitializer>();
				if (specialOffersInitializer != null)
				{
					specialOffersInitializer.OpenSpecialOffers(_data);
				}
			}
			// Any open tutorial hint is closed on every click, whichever screen opened.
			WindowsManager.Instance.HideWindow<TutorialHintPanel>();
		}
	}
}
