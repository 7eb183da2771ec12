// Stands in for the AdMob plug-in (GoogleMobileAds.Api): every ad is always loaded, and Show
// "plays" it at once: OnAdClosed is raised on the host's next scheduled tick (Host.Schedule(0)),
// after the caller has returned, as a closed ad would. Nothing is shown; banners do nothing.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Bottom = 1
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public class BannerView
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        public void LoadAd(AdRequest request)
        {
        }

        public void Show()
        {
        }

        public void Hide()
        {
        }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
        }

        public bool IsLoaded()
        {
            return true;
        }

        public void LoadAd(AdRequest request)
        {
        }

        public void Show()
        {
            Debug.Log("AdMob: interstitial shown");
            Host.Schedule(0f, () => { if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty); });
        }
    }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd instance;

        public event EventHandler<EventArgs> OnAdClosed;

        static RewardBasedVideoAd()
        {
            Host.OnReset += () => instance = null;
        }

        public static RewardBasedVideoAd Instance
        {
            get { return instance ?? (instance = new RewardBasedVideoAd()); }
        }

        public bool IsLoaded()
        {
            return true;
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
        }

        public void Show()
        {
            Debug.Log("AdMob: rewarded video shown");
            Host.Schedule(0f, () => { if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty); });
        }
    }
}
