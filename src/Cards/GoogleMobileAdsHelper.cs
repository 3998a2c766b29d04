/*
 * Keeps one persistent object that starts the mobile ads SDK, loads a rewarded video and shows it
 * on request. Start chooses the app ID by the PRO_VERSION flag, hooks every SDK event to a handler
 * and loads the first ad. A failed load is retried after 20 seconds, and a closed ad triggers the
 * next load, so normally one ad is loading or ready. ShowAdVideo stores a callback only when an ad
 * is ready, and the rewarded event invokes it.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;
using UniRx;

namespace Cards
{
	public class GoogleMobileAdsHelper : MonoBehaviour
	{

		public GoogleMobileAdsHelper()
		{ }
		private RewardBasedVideoAd _rewardBasedVideo;
		/// <summary>
		/// Set by the first instance to run Start; any later copy destroys its own GameObject
		/// instead.
		/// </summary>
		static GoogleMobileAdsHelper _instance = null;

		/// <summary>
		/// Stored by ShowAdVideo and run on the rewarded event, with its bool result ignored; it is
		/// not cleared afterwards, so it stays set until the next successful ShowAdVideo.
		/// </summary>
		Func<bool> _rewardCallback;
		public static GoogleMobileAdsHelper Instance
		{
			get
			{
				return _instance;
			}
		}

		public void Start()
		{
			if (_instance == null)
			{
				_instance = this;

				string appId = string.Empty;
				if (!GeneralGonfig.PRO_VERSION)
				{
					appId = "YOUR_ADMOB_APP_ID_FREE";
				}
				else
				{
					appId = "YOUR_ADMOB_APP_ID_PRO";
				}
				MobileAds.Initialize(appId);
				
				_rewardBasedVideo = RewardBasedVideoAd.Instance;
				_rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
				_rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
				_rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
				_rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
				_rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
				_rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
				_rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
				RequestRewardBasedVideo();
				// Keeps the helper across scene loads so the singleton and the SDK event handlers
				// stay valid.
				DontDestroyOnLoad(this);
			}
			else
				Destroy(gameObject);
		}
		void RequestRewardBasedVideo()
		{
			
			
			string add_id = string.Empty;
			
			
			if (!GeneralGonfig.PRO_VERSION)
			{
				add_id = "YOUR_REWARDED_AD_UNIT_ID_FREE";
			}
			else
			{
				add_id = "YOUR_REWARDED_AD_UNIT_ID_PRO";
			}
			
			Debug.Log("RequestRewardBasedVideo");
			AdRequest request = new AdRequest.Builder().Build();
			_rewardBasedVideo.LoadAd(request, add_id);
		}
		public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
		{
			DebugLogger.Log("HandleRewardBasedVideoLoaded event received", DebugLogType.Ad);
		}

		public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
		{
			DebugLogger.Log( "HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message, DebugLogType.Ad);
			// The timer fires once after 20 seconds and requests again; AddTo ties the
			// subscription to this component, so the retry is dropped if the component is
			// destroyed first.
			Observable.Timer(new TimeSpan(0, 0, 20))
				.LastOrDefault()
				.Subscribe(_ =>
				{
					RequestRewardBasedVideo();

				}).AddTo(this);
		}

		public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
		{
			DebugLogger.Log("HandleRewardBasedVideoOpened event received", DebugLogType.Ad);
		}

		public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
		{
			DebugLogger.Log("HandleRewardBasedVideoStarted event received", DebugLogType.Ad);
		}

		public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
		{
			// Loads the next ad as soon as one closes, so a later ShowAdVideo call can find it
			// ready.
			RequestRewardBasedVideo();
			DebugLogger.Log("HandleRewardBasedVideoClosed event received", DebugLogType.Ad);
		}

		public void HandleRewardBasedVideoRewarded(object sender, Reward args)
		{
			string type = args.Type;
			double amount = args.Amount;
			DebugLogger.Log( "HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type, DebugLogType.Ad);
			if(_rewardCallback != null)
				_rewardCallback();
			
			
		}

		public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
		{
			DebugLogger.Log("HandleRewardBasedVideoLeftApplication event received", DebugLogType.Ad);
		}

		public void ShowAdVideo(Func<bool> rewardCallback)
		{
			// When no ad has loaded, the call does nothing: the callback is neither stored nor
			// run, and the caller gets no signal.
			if(_rewardBasedVideo.IsLoaded())
			{
				_rewardCallback = rewardCallback;
				_rewardBasedVideo.Show();
			}
		}
	}

}
