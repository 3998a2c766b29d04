/*
 * Runs the special-offer screen. Start wires the buy and quit buttons and resets every item slot.
 * It then reads the chest settings and product id from a SpecialOffersInitializer if the scene has
 * one, otherwise from a ShopOrCollectionInitializer, and fills the items, price and name. Buying
 * sends the product id to the purchaser and rebinds the open-chest OK button to Quit. Quit returns
 * to the scene the initializer reports, or to "Main". A static instance exposes the most recently
 * awakened controller for purchase follow-up.
 */
using System;
using System.Collections.Generic;
using Cards.Metagame.Chests;
using Cards.Model;
using Cards.Networking;
using UniRx;
using UnityEngine;
using Cards.Metagame;
using TMPro;
using UnityEngine.UI;

namespace Cards.UI
{
	public class SpecialOffersController : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and not cleared here, so it refers to the latest controller to awake.
		/// </summary>
		private static SpecialOffersController _instance = null;
		public static SpecialOffersController Instance { get { return _instance; } }

		[SerializeField]
		private SpecialOfferItem[] _specialOfferItems;
		[SerializeField]
		private Button _buyButton;
		[SerializeField]
		private Button _quitButton;
		[SerializeField]
		private Button _openChestOkButton;
		[SerializeField]
		private TMP_Text _price;
		[SerializeField]
		private Sprite[] _labelsByRace;
		
		[SerializeField]
		private Image _offerImage;
		[SerializeField]
		private TMP_Text _offerName;
		[SerializeField]
		private GameObject _timerObject;
		[SerializeField]
		private TMP_Text _timer;
        
		private string _iappId;
		private SpecialOffersInitializer _specialOffersInitializer;
		private ShopOrCollectionInitializer _shopOrCollectionInitializer;

		
		
		private void Awake()
		{
			_instance = this;
		}

		
		private void Start()
		{
			_buyButton.onClick.AddListener(BuyOffer);
			_quitButton.onClick.AddListener(Quit);
			_timerObject.SetActive(false);
			// The slots must be cleared before InitItems, because InitItems only fills slots whose
			// initialized flag is false.
			ClearAllItems();
            
            _specialOffersInitializer = FindObjectOfType<SpecialOffersInitializer>();
			if (_specialOffersInitializer != null)
			{
				ChestSettings chestSettings = _specialOffersInitializer.GetChestSettings();
				InitItems(chestSettings);
				_iappId = _specialOffersInitializer.GetIAppId();
				GetPurchaseLocalizedCostWhenPurchaserInitialized(chestSettings);
			}
			else
			{
				_shopOrCollectionInitializer = FindObjectOfType<ShopOrCollectionInitializer>();
				if (_shopOrCollectionInitializer != null)
				{
					ChestSettings chestSettings = _shopOrCollectionInitializer.GetChestSettings();
					InitItems(chestSettings);
					_iappId = _shopOrCollectionInitializer.GetIAppId();
					GetPurchaseLocalizedCostWhenPurchaserInitialized(chestSettings);
				}

			}
		}

		/// <summary>
		/// Each content lot goes to the next uninitialized slot, and lots beyond the number of
		/// slots are dropped. The lot's index and the total count are passed on for layout.
		/// </summary>
		public void InitItems(ChestSettings chestSettings)
		{
			List<ContentLot> contentList = ContentLot.FromChestSettings(chestSettings);

			for (int i = 0; i < contentList.Count; i++)
			{
				for (int j = 0; j < _specialOfferItems.Length; j++)
				{
					if(!_specialOfferItems[j].initialized)
					{
						_specialOfferItems[j].InitContent(contentList[i], i, contentList.Count);
						break;
					}
				}
			}
		}

		public void ClearAllItems()
		{
			for (int i = 0; i < _specialOfferItems.Length; i++)
			{
				_specialOfferItems[i].DisactiveAll();
			}
		}

		private void GetPurchaseLocalizedCostWhenPurchaserInitialized(ChestSettings chestSettings)
		{
			// Waits for the purchaser the same way: completes on the first frame it is
			// initialized, then sets the price and name once. The name is the translation of the
			// product description plus "Name", or the raw description when no translation exists.
			UniRx.Observable.EveryUpdate()
					.TakeWhile(_ => !Purchaser.Instance.IsInitialized())
					.LastOrDefault()
					.Subscribe(_ =>
					{
						_price.text = Purchaser.Instance.GetPurchaseLocalizedCost(_iappId);

						_offerName.gameObject.SetActive(false);
						_offerName.text = Lean.Localization.LeanLocalization.GetTranslationText(Purchaser.Instance.GetPurchaseDescription(_iappId) + "Name") == null ? Purchaser.Instance.GetPurchaseDescription(_iappId) : Lean.Localization.LeanLocalization.GetTranslationText(Purchaser.Instance.GetPurchaseDescription(_iappId) + "Name");
						_offerName.gameObject.SetActive(true);
					})
					.AddTo(this);
		}


		public void ProcessOfferAfterPurchase(Purchase purchase)
		{
			// Only the beginner offer triggers a server call, and the local flag is set only when
			// the response code is 200.
			if (purchase.id == "special_offer_beginners")
			{
				NetworkManager.Instance.DisableBeginnerOffer().Subscribe(x =>
				{
					if (x.code == 200) PlayerProfile.Instance.profileData.beginnerOfferBought = true;
				}).AddTo(this);
			}
		}
        
		private void BuyOffer()
		{
			if (Purchaser.Instance != null)
			{
				Purchaser.Instance.BuyProductID(_iappId);
				// The buy button stays disabled after the first press.
				_buyButton.interactable = false;

				if (_openChestOkButton != null)
				{
					_openChestOkButton.onClick.RemoveAllListeners();
					_openChestOkButton.onClick.AddListener(Quit);
				}
			}
		}

		private void Quit()
		{
			string nextScene;
			if (_specialOffersInitializer != null)
			{
				nextScene = _specialOffersInitializer.GetPrevScene();
			}
			else if (_shopOrCollectionInitializer != null)
			{
				nextScene = _shopOrCollectionInitializer.GetPrevScene();
			}
			else
			{
				nextScene = "Main";
			}
			ScreenFader.Instance.LoadScene(nextScene);
		}
    }
}
