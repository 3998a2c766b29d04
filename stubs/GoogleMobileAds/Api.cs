// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): no ad ever loads; every load request ends, on the next frame,
// in OnAdFailedToLoad.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static string AppId { get; private set; }

        public static void Initialize(string appId)
        {
            // Only records the id here, whereas the real Initialize starts the Mobile Ads SDK.
            AppId = appId;
        }
    }

    public class AdRequest
    {
        AdRequest() { }

        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class RewardBasedVideoAd
    {
        static readonly RewardBasedVideoAd _instance = new RewardBasedVideoAd();

        public static RewardBasedVideoAd Instance { get { return _instance; } }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>The ad unit ids asked for, in order.</summary>
        public List<string> Requests { get; private set; }

        RewardBasedVideoAd() { Requests = new List<string>(); }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            Requests.Add(adUnitId);
            EngineLoop.Post(() =>
            {
                var handler = OnAdFailedToLoad;
                if (handler != null) handler(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            });
        }

        /// <summary>
        /// Always false in this stub, unlike Google Mobile Ads, where it turns true once an ad has
        /// loaded.
        /// </summary>
        public bool IsLoaded() { return false; }

        /// <summary>Nothing is loaded, so nothing shows.</summary>
        public void Show() { }
    }
}
