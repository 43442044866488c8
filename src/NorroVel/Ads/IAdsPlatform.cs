/*
 * Contract for a single ad provider, identified by Name. It initializes, caches and shows
 * interstitial, rewarded and banner ads, reports each stage through AdInfo events, and exposes the
 * current revenue and ad info. It is given its IAdsController through SetController and a
 * dependency state through SetDependencyState.
 */
using UnityEngine;

namespace NorroVel.Ads
{
    public interface IAdsPlatform
    {
        event System.Action OnInited;

        event System.Action<AdInfo> OnBannerImpressionTracked;
        event System.Action<AdInfo> OnInterstitialImpressionTracked;
        event System.Action<AdInfo> OnRewardedImpressionTracked;

        event System.Action<AdInfo> OnBannerLoaded;
        event System.Action<AdInfo> OnInterstitialLoaded;
        event System.Action<AdInfo> OnRewardedLoaded;

        event System.Action<AdInfo> OnBannerShown;
        event System.Action<AdInfo> OnInterstitialShown;
        event System.Action<AdInfo> OnRewardedShown;
        event System.Action<AdInfo> OnInterstitialExpired;
        event System.Action<AdInfo> OnRewardedExpired;
        event System.Action<AdInfo> OnInterstitialClosed;
        event System.Action<AdInfo> OnRewardedClosed;

        /// <summary>
        /// Load failures carry no AdInfo, unlike the other stage events.
        /// </summary>
        event System.Action OnInterstitialLoadFailed;
        event System.Action OnRewardedLoadFailed;

        bool Inited { get; }
        string Name { get; }

        void Initialize();

        void RecacheAds();

        void SetConsentState(bool isGranted);

        bool IsRewardedReady();

        /// <summary>
        /// Returns a bool, and the reward callback is optional, so a caller can pass only a close
        /// callback.
        /// </summary>
        bool ShowRewardedVideo(string placement, System.Action closeCallback, System.Action rewardCallback = null);

        void RequestRewardedVideo();

        /// <summary>
        /// Expiry can be set as a time or forced at once with SetRewardedVideoExpired; the
        /// interstitial pair below works the same way.
        /// </summary>
        void SetRewardedVideoExpirationTime(int time);

        void SetRewardedVideoExpired();

        bool IsInterstitialReady();

        bool ShowInterstitial(string placement, System.Action closeCallback = null);

        void RequestInterstitial();

        void SetInterstitialExpirationTime(int time);

        void SetInterstitialExpired();

        void ShowBanner();

        void HideBanner();

        void SetBannerBackground(Color color);

        float GetBannerHeight();

        void SetController(IAdsController adsController);

        void SetDependencyState(AdPlatformDependencyState value);

        double GetCurrentInterstitialRevenue();
        double GetCurrentRewardedAdRevenue();
        
        AdInfo GetInterAdInfo();
        
        AdInfo GetRewardedAdInfo();
    }
}
