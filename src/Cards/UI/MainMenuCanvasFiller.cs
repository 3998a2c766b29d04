/*
 * Fills the main menu from the player profile and shows two badges, one for chests ready to claim
 * and one for cards that can be upgraded. Start wires the fight button to load the Lobby scene and
 * fills the header only when profile data is already loaded. Fill can be called again later, and
 * it replaces its gold and crystal subscriptions rather than adding more. The badge checks are
 * separate public calls that read balance data, profile timestamps and server time.
 */
using System;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using Cards.Networking;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
	public class MainMenuCanvasFiller : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _level;
		[SerializeField] private Image _levelBar;
		[SerializeField] private TextMeshProUGUI _gold;
		[SerializeField] private TextMeshProUGUI _crystals;
		[SerializeField] private Button _fightButton;
        [SerializeField] private SpecialOffersControllerMainMenu _specialOffersController;

		[SerializeField] private GameObject _upgradableCardsNotification;
		[SerializeField] private GameObject _availableChestsNotification;
		[SerializeField] private TMP_Text _availableChestsCountText;

		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		private void Start()
		{
			if(TutorialLogic.Instance != null)
			{
				TutorialLogic.CheckCondition(NodeType.Click);
			}

			_fightButton.onClick.AddListener(() =>
			{
				ScreenFader.Instance.LoadScene("Lobby");
			});

			if(PlayerProfile.Instance.profileData != null)
			{
				Fill();
			}
		}

		private void OnDestroy()
		{
			_subscriptions.Dispose();
		}

		public void Fill()
		{
            ProfileData profileData = PlayerProfile.Instance.profileData;
            
			_name.gameObject.SetActive(false);
			_name.text = profileData.name;
			_name.gameObject.SetActive(true);


			_level.text = string.Format(Lean.Localization.LeanLocalization.GetTranslationText("LVL {0}") ?? "LVL {0}", PlayerProfile.Instance.CurrentHero.level + 1);
			_levelBar.fillAmount = (float)PlayerProfile.Instance.CurrentHero.level / Hero.MAX_HERO_LEVEL;

			// Clearing first keeps repeated Fill calls from stacking text subscriptions; the field
			// itself is disposed only in OnDestroy.
			_subscriptions.Clear();
			PlayerProfile.Instance.Gold.SubscribeToText(_gold).AddTo(_subscriptions);
			PlayerProfile.Instance.Crystals.SubscribeToText(_crystals).AddTo(_subscriptions);

			_specialOffersController.Init();
		}

		public void CheckAvailableChests()
		{
			// The method goes on after this, so the later SetActive calls set the final state.
			if (TutorialLogic.IsTutorial)
			{
				_availableChestsNotification.SetActive(false);
			}

			int totalCount = 0;

			bool showPvpChests = false;

			try
			{
				var chestsConfig = BalanceInfo.chestsBalanceData.ChestsConfig;

				// WinnerChest 
				var winsCount = PlayerProfile.Instance.profileData.winsCount;

				// The winner chest counts as one when the win threshold is met and its reset time
				// is already before server time.
				if (winsCount >= chestsConfig.winsToUnlock)
				{
					var winnerChestResetTimestamp = GameHelper.ParseDateTime(PlayerProfile.Instance.profileData.winnerChestResetTimestamp);
					if (winnerChestResetTimestamp.CompareTo(ServerTime.Instance.Now()) < 0)
					{
						showPvpChests = true;

						totalCount += 1;
					}
				}

				for (var i = 0; i < PlayerProfile.Instance.profileData.activeChests.Length; i++)
				{
					var localChest = PlayerProfile.Instance.profileData.activeChests[i];
					if (localChest.chestType == ChestType.Battle || localChest.chestType == ChestType.BattleSuper)
					{
						// A battle chest that is still opening, meaning its start time plus its
						// open time in milliseconds is still ahead of server time, ends the check
						// at once. The text becomes "1", and the badge shows only if the winner
						// chest is available.
						if (localChest.startOpeningTime != 0f)
						{
							if (GameHelper.ParseDateTime(localChest.startOpeningTime).AddMilliseconds(BalanceInfo.chestsBalanceData.GetChestSettings(localChest.settingsId).openTime).CompareTo(ServerTime.Instance.Now()) > 0)
							{
								_availableChestsNotification.SetActive(showPvpChests);
								_availableChestsCountText.text = "1";
								return;
							}
						}

						if (localChest.startOpeningTime != 0f && GameHelper.ParseDateTime(localChest.startOpeningTime).AddMilliseconds(BalanceInfo.chestsBalanceData.GetChestSettings(localChest.settingsId).openTime).CompareTo(ServerTime.Instance.Now()) > 0)
						{
							continue;
						}


						// Chests not yet started or already finished opening are counted. For
						// example, an available winner chest plus two such battle chests gives 3.
						totalCount++;
					}
				}

				_availableChestsNotification.SetActive(totalCount > 0);
				_availableChestsCountText.text = totalCount.ToString();
			}
			catch
			{
				// Any failure reading balance or profile data hides the badge.
				_availableChestsNotification.SetActive(false);
			}
		}

		public void CheckUpgradeCards()
		{
			int num = 0;
			Card[] unitCards = PlayerProfile.Instance.profileData.cardPool.UnitCards;
			for (int i = 0; i < unitCards.Length; i++)
			{
				Card card = unitCards[i];
				// This is the count needed to reach the next level, so a level-2 card's cardCount
				// is compared with the cost for level 3.
				int count = BalanceInfo.upgradeCostsBalanceData.GetCount(card.level + 1, card.rarity, card.cardType);
				if (card.cardCount >= count)
				{
					num++;
				}
			}

			Card[] spellCards = PlayerProfile.Instance.profileData.cardPool.SpellCards;
			for (int i = 0; i < spellCards.Length; i++)
			{
				Card card = spellCards[i];
				int count = BalanceInfo.upgradeCostsBalanceData.GetCount(card.level + 1, card.rarity, card.cardType);
				if (card.cardCount >= count)
				{
					num++;
				}
			}

			_upgradableCardsNotification.SetActive(num > 0);
		}
	}
}
