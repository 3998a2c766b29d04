/*
 * Runs a three-slot hero carousel. The current hero's image moves to the centre, turns white and
 * is drawn on top, while its neighbours slide to ±320 and turn gray. Scrolling wraps the current
 * hero index held in the player profile, updates the race flag, animates, and sends the choice to
 * the server; a 200 response animates again. Each move also refreshes the collection deck and the
 * race tab, and pending server requests are cleared when the panel is disabled.
 */
using Cards.Metagame;
using Cards.Model;
using Cards.Networking;
using DG.Tweening;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Cards.UI
{
	public class HerosPanel : MonoBehaviour
	{
		[SerializeField] private Image _flagImage;
		[SerializeField] private Image[] _herosImages;
		[SerializeField] private CollectionCardsPanel _collectionCardsPanel;
		[SerializeField] private TabsController _tabsController;
		private const float TWEEN_TIME = 0.75f;
		private UniRx.CompositeDisposable _compositeDisposable;

		private void Awake()
		{
			_compositeDisposable = new UniRx.CompositeDisposable();

			// A zero or negative index is stored as 0 and sent to the server.
			if(PlayerProfile.Instance.profileData.currentHeroNum <= 0)
			{
				PlayerProfile.Instance.profileData.currentHeroNum = 0;
				UpaderHeroOnServer();
			}

			// The int index converts to the float tween time, so index 0 places the images at once
			// and index 2 animates over two seconds.
			ChangePosition(PlayerProfile.Instance.profileData.currentHeroNum);
			
			_flagImage.sprite = SpritesConfig.Instance.GetRaceFlag((int)PlayerProfile.Instance.CurrentHero.race);
		}

		private int GetPreviusIndex()
		{
			// With three images, index 0 has previous 2 and next 1. This wrapping uses
			// _herosImages.Length while scrolling uses heroes.Length, so both arrays need one
			// entry per hero.
			return (PlayerProfile.Instance.profileData.currentHeroNum == 0) ? _herosImages.Length - 1 : PlayerProfile.Instance.profileData.currentHeroNum - 1;
		}

		private int GetNextIndex()
		{
			return (PlayerProfile.Instance.profileData.currentHeroNum == _herosImages.Length - 1) ? 0 : PlayerProfile.Instance.profileData.currentHeroNum + 1;
		}

		public void LeftScroll(BaseEventData baseEventData)
		{
			if(PlayerProfile.Instance.profileData.currentHeroNum == 0)
			{
				PlayerProfile.Instance.profileData.currentHeroNum = PlayerProfile.Instance.profileData.heroes.Length -1;
			}
			else
			{
				PlayerProfile.Instance.profileData.currentHeroNum--;
			}
			
			_flagImage.sprite = SpritesConfig.Instance.GetRaceFlag((int)PlayerProfile.Instance.CurrentHero.race);

			ChangePosition(TWEEN_TIME);

			UpaderHeroOnServer();
		}

		public void RightScroll(BaseEventData baseEventData)
		{
			if(PlayerProfile.Instance.profileData.currentHeroNum == PlayerProfile.Instance.profileData.heroes.Length - 1)
			{
				PlayerProfile.Instance.profileData.currentHeroNum = 0;
			}
			else
			{
				PlayerProfile.Instance.profileData.currentHeroNum++;
			}

			_flagImage.sprite = SpritesConfig.Instance.GetRaceFlag((int)PlayerProfile.Instance.CurrentHero.race);

			ChangePosition(TWEEN_TIME);

			UpaderHeroOnServer();
		}

		private void UpaderHeroOnServer()
		{
			_compositeDisposable.Add(NetworkManager.Instance.ChangeHero(PlayerProfile.Instance.profileData.currentHeroNum).Subscribe(x =>
			{
				if(x.code == 200)
				{
					ChangePosition(TWEEN_TIME);
				}
			}));
		}

		private void ChangePosition(float time)
		{
			_herosImages[PlayerProfile.Instance.profileData.currentHeroNum].transform.DOLocalMoveX(0f, time);

			_herosImages[PlayerProfile.Instance.profileData.currentHeroNum].transform.SetAsLastSibling();
			_herosImages[PlayerProfile.Instance.profileData.currentHeroNum].DOColor(Color.white, time);
			_herosImages[GetNextIndex()].transform.DOLocalMoveX(320f, time);
			_herosImages[GetNextIndex()].DOColor(Color.gray, time);
			_herosImages[GetPreviusIndex()].transform.DOLocalMoveX(-320f, time);
			_herosImages[GetPreviusIndex()].DOColor(Color.gray, time);


			_collectionCardsPanel.SetDeck();

			_tabsController.UpdateTab((int)PlayerProfile.Instance.CurrentHero.race);
		}

		private void OnDisable()
		{
			if(_compositeDisposable != null)
			{
				// Clear disposes the requests but keeps the container usable, since it is created
				// only once in Awake.
				_compositeDisposable.Clear();
			}
		}
	}
}
