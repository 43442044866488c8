/*
 * Ad contract paired with IAdsPlatform, which receives it through SetController. It re-exposes the
 * platform's load, show, impression, expiry and close events, and adds before/after show hooks and
 * a reward event. On top of that it layers policy through placement strings, delays, expiry times
 * and caller-supplied condition delegates. Callers plug in those delegates, query readiness per
 * placement, and show ads with callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorroVel.Ads
{
    public enum AdType
    {
        Banner,
        Interstitial,
        Rewarded
    }
    
    public interface IAdsController
    { 
        event Action<bool> OnBannerEnableChange;
        
        event Action OnInited;

        /// <summary>
        /// Interstitial and rewarded impressions carry a string alongside the AdInfo, whereas the
        /// platform's matching events carry only the AdInfo.
        /// </summary>
        event Action<AdInfo> OnBannerImpressionTracked;
        event Action<AdInfo, string> OnInterstitialImpressionTracked;
        event Action<AdInfo, string> OnRewardedImpressionTracked;

        event Action<AdInfo> OnBannerLoaded;
        event Action<AdInfo> OnInterstitialLoaded;
        event Action<AdInfo> OnRewardedLoaded;

        event Action OnBeforeInterstitialShow;
        
        event Action OnBeforeRewardShow;
        
        event Action OnRewardedReward;
        
        event Action OnAfterInterstitialShow;
        
        event Action OnAfterRewardShow;

        event Action<AdInfo> OnBannerShown;
        event Action<AdInfo> OnInterstitialShown;
        event Action<AdInfo> OnRewardedShown;
        event Action<AdInfo> OnInterstitialExpired;
        event Action<AdInfo> OnRewardedExpired;
        event Action<AdInfo> OnInterstitialClosed;
        event Action<AdInfo> OnRewardedClosed;

        bool IsInited { get; }
        bool IsAdsRequested { get; }
        
        bool IsBannerEnabled { get; }
        
        bool IsInterEnabled { get; }
        
        bool IsRewardEnabled { get; }
        
        bool IsInterLoadAlways { get; }
        
        bool IsInterPlaying { get; }
        
        bool IsRewardPlaying { get; }
        
        bool IsHideApplicationByAds { get; }
        
        string CurrentInterstitialPlacement { get; }
        
        string CurrentRewardedPlacement { get; }
        
        void Initialize();

        void ActivateAds();

        void OnAdsChanged(bool enabled);

        void RecacheAds();

        /// <summary>
        /// The delegate receives a bool callback and also returns a bool, so a consent check can
        /// answer at once and can also report later through the callback.
        /// </summary>
        void SetCheckGoogleConsent(Func<Action<bool>, bool> checkCanShowWithGoogleConsent);

        void SetConsentState(bool isGranted);

        bool IsRewardedReady();
        
        /// <summary>
        /// Unlike IAdsPlatform.ShowRewardedVideo, which takes separate close and reward callbacks,
        /// this call delivers the outcome as a single RewardResult.
        /// </summary>
        void ShowRewarded(string placement, Action<RewardResult> closeCallback);
        
        void ShowRewardedOrInter(string placement, Action<RewardResult> closeRewardCallback);
        
        void SetInterCustomCacheCondition(Func<bool> interCacheCondition);

        void SetRewardResetInterDelay(bool isReset);
        
        /// <summary>
        /// The delay and expiry setters take plain ints whose unit the interface does not fix.
        /// SetCustomInterstitialDelays and GetPlacementDelay are both keyed by placement.
        /// </summary>
        void SetDefaultInterstitialDelay(int delay);
        
        void SetExpireInterstitialTime(int time);
        
        void SetExpireRewardTime(int time);
        
        void SetCustomStartInterCheckGetter(Func<bool> startInterGetter);
        
        void SetCustomInterDelayOnStart(int interDelayOnStart);
        
        void SetCustomInterstitialDelays(string placement, int delay);

        void SetCustomInterstitialPlaceActive(string placement, bool isActive);

        /// <summary>
        /// Метод нужен чтобы убрать взаимозависимость от сторонних классов
        /// </summary>
        /// <param name="conditions"> словарь интер/реварды которые можно использовать </param>
        void SetCustomRewardOrInterCondition(Func<Dictionary<AdType, bool>> conditions);

        /// <summary>
        /// Readiness can be queried three ways per placement, whereas
        /// IAdsPlatform.IsInterstitialReady takes no placement.
        /// </summary>
        bool IsInterstitialReady(string placement);

        bool IsInterReadyByConditions(string placement);

        bool IsInterReadyByPlatform(string placement);
        
        bool IsPlacementInterstitialActive(string placement);

        int GetPlacementDelay(string placement);

        /// <summary>
        /// closeCallback defaults to null and withPopup to false, so ShowInterstitial(placement) on
        /// its own is a valid call.
        /// </summary>
        bool ShowInterstitial(string placement, Action<bool> closeCallback = null, bool withPopup = false);

        bool IsReadyToCacheInterstitial();

        void SetInterLoadAlways(bool isEnabled);

        void SetBannerActive(bool active);

        void SetWindowsHidden(bool hidden);

        void SetBannerBackground(Color color);

        /// <summary>
        /// Takes the canvas height as input, while the platform-level GetBannerHeight takes no
        /// argument.
        /// </summary>
        float GetBannerHeight(float canvasHeight);

        void UpdateBanner();

        void SetBannerHiddenCauseFullScreenAds(bool value);

        void SetAfterRewardInterDelay(int delay);

        /// <summary>
        /// Takes an end point in time as a DateTime rather than a duration.
        /// </summary>
        void SetDisableAdsForTime(DateTime endDateTime);
    }
}
