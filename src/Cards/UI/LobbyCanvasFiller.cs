/*
 * Fills the lobby screen once in Start from the player profile: name, level text and bar, live
 * gold and crystal counts, league, league stars and sprite, and a hero model loaded from
 * Resources. It also runs a once-per-second countdown to the season chest time, which it reads
 * from the chest controller and compares with server time. Tutorial checks run in Awake and Start.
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
	public class LobbyCanvasFiller : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _level;
		[SerializeField] private Image _levelBar;
		[SerializeField] private TextMeshProUGUI _gold;
		[SerializeField] private TextMeshProUGUI _crystals;
		[SerializeField] private TextMeshProUGUI _league;
		[SerializeField] private TextMeshProUGUI _reward;

        [SerializeField] private GameObject[] _blackStars;
		[SerializeField] private GameObject[] _stars;

		[SerializeField] private Button _quit;

		[SerializeField] private Transform _heroBase;

		[SerializeField] private Image _leagueImage;

		private CompositeDisposable _compositeDisposable;

		private void Awake()
		{
			TutorialLogic.CheckCondition(NodeType.Chest);
		}

		private void Start()
		{
			TutorialLogic.CheckCondition(NodeType.Click);
			TutorialLogic.CheckCondition(NodeType.Dialog);

			_quit.onClick.AddListener(() =>
			{
				ScreenFader.Instance.LoadScene("Main");
			});

			_compositeDisposable = new CompositeDisposable();

			ProfileData profileData = PlayerProfile.Instance.profileData;

			_name.gameObject.SetActive(false);
			_name.text = profileData.name;
			_name.gameObject.SetActive(true);

			// Levels are stored from 0, so level 0 shows as "LVL 1". The bar uses the stored
			// level, so level 5 with a maximum of 10 fills half.
			_level.text = string.Format(Lean.Localization.LeanLocalization.GetTranslationText("LVL {0}") ?? "LVL {0}", PlayerProfile.Instance.CurrentHero.level + 1);
			_levelBar.fillAmount = (float)PlayerProfile.Instance.CurrentHero.level / Hero.MAX_HERO_LEVEL;

			// These subscriptions end with this GameObject, not with _compositeDisposable.
			PlayerProfile.Instance.Gold.SubscribeToText(_gold).AddTo(this);
			PlayerProfile.Instance.Crystals.SubscribeToText(_crystals).AddTo(this);

			_league.text = PlayerProfile.Instance.League.ToString();

			Race race = PlayerProfile.Instance.CurrentHero.race;

			// Chaos loads ChaosDemonGirl and every other race loads OrderKnight, giving a path
			// such as Heroes/OrderKnight/OrderKnightPrefab.
			var heroName = string.Format("Heroes/{0}/{0}Prefab", race == Race.Order ? "OrderKnight" : (race == Race.Chaos ? "ChaosDemonGirl" : (race == Race.Nature ? "OrderKnight" : "OrderKnight")));

			Instantiate(Resources.Load(heroName) , _heroBase);

			int offset = 0;
			int length = _stars.Length;

			// This turns on one star per black star, so _stars needs at least as many entries.
			for (int i = 0; i < _blackStars.Length; i++)
			{
				_stars[i].SetActive(true);
			}

			// Above league 19, the star and black star at each end are hidden and counting starts
			// at index 1. For example, with 5 stars and 2 earned, stars 1 and 2 show, star 3 is
			// off, and stars 0 and 4 stay hidden.
			if(PlayerProfile.Instance.League > 19)
			{
				_blackStars[0].SetActive(false);
                _blackStars[_blackStars.Length - 1].SetActive(false);

                offset = 1;
                length = _stars.Length - 2;

                _stars[0].SetActive(false);
                _stars[_stars.Length - 1].SetActive(false);
			}


			for (int j = 0; j < length; j++)
			{
				if(j < PlayerProfile.Instance.Stars)
				{
					_stars[j + offset].SetActive(true);
				}
				else
				{
					_stars[j + offset].SetActive(false);
				}
			}

			Sprite sprite = SpritesConfig.Instance.GetLeague(PlayerProfile.Instance.League);

			if(sprite != null)
			{
				_leagueImage.sprite = sprite;
			}

			StartTimer();
		}

		private void StartTimer()
		{
			DateTime targetTime = GameHelper.ParseDateTime(ChestController.Instance.SeasonChestTime);
			
			_reward.text = string.Format("Reward in {0}" , StringUtils.GetTimeText(targetTime.Subtract(ServerTime.Instance.Now())));

			// Ticks each second until the target is no longer after server time. Completion then
			// calls UpdateChestsTimer, and errors are ignored.
			Observable.Interval(TimeSpan.FromSeconds(1f))
			.TakeWhile(count => targetTime.CompareTo(ServerTime.Instance.Now()) > 0)
					  .Subscribe(x =>
					  {
					  	_reward.text = string.Format("Reward in {0}" , StringUtils.GetTimeText(targetTime.Subtract(ServerTime.Instance.Now())));
					  }, e =>
					  {
					  }, () =>
					  {
					  	UpdateChestsTimer();
					  }).AddTo(_compositeDisposable);
		}

		private void UpdateChestsTimer()
		{
		}

		private void OnDisable()
		{
			if(_compositeDisposable != null)
			{
				// Dispose stops the countdown for good; Start runs only once, so re-enabling does
				// not restart it.
				_compositeDisposable.Dispose();
			}
		}
	}
}
