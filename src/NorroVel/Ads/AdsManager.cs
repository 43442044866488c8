using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorroVel.Ads
{
    /// <summary>
    /// Static entry point for ads. Calls go to the current controller, and its events are re-raised
    /// here.
    /// </summary>
    public static class AdsManager
    {
        public static event Action OnInited;
        public static event Action<bool> OnBannerEnableChange;
        public static event Action<AdInfo> OnBannerImpressionTracked;
        public static event Action<AdInfo, string> OnInterstitialImpressionTracked;
        public static event Action<AdInfo, string> OnRewardedImpressionTracked;
        public static event Action<AdInfo> OnBannerLoaded;
        public static event Action<AdInfo> OnInterstitialLoaded;
        public static event Action<AdInfo> OnRewardedLoaded;
        public static event Action OnBeforeInterstitialShow;
        public static event Action OnBeforeRewardShow;
        public static event Action OnRewardedReward;
        public static event Action OnAfterInterstitialShow;
        public static event Action OnAfterRewardShow;
        public static event Action<AdInfo> OnBannerShown;
        public static event Action<AdInfo> OnInterstitialShown;
        public static event Action<AdInfo> OnRewardedShown;
        public static event Action<AdInfo> OnInterstitialExpired;
        public static event Action<AdInfo> OnRewardedExpired;
        public static event Action<AdInfo> OnInterstitialClosed;
        public static event Action<AdInfo> OnRewardedClosed;

        private static IAdsController _controller;
        
        /// <summary>
        /// The platform defaults to the mock and is never replaced in this class.
        /// </summary>
        private static IAdsPlatform _platform = new MockupAdsPlatform();
        
        /// <summary>
        /// Safe before SetController. Most other members dereference _controller and throw until a
        /// controller is set.
        /// </summary>
        public static bool IsInited => _controller != null && _controller.IsInited;
        public static bool IsAdsRequested => _controller.IsAdsRequested;
        public static bool IsBannerEnabled => IsInited && _controller.IsBannerEnabled;
        public static bool IsInterEnabled => _controller.IsInterEnabled;
        public static bool IsRewardEnabled => _controller.IsRewardEnabled;
        /// <summary>
        /// Always false here, regardless of the controller.
        /// </summary>
        public static bool IsInterPlaying => false;
        public static bool IsRewardPlaying => false;
        public static bool IsHideApplicationByAds => false;
        public static string CurrentInterstitialPlacement => _controller.CurrentInterstitialPlacement;
        public static string CurrentRewardedPlacement => _controller.CurrentRewardedPlacement;
        public static T GetController<T>() where T:class, IAdsController => _controller as T;
        public static IAdsPlatform Platform => _platform;
        
        /// <summary>
        /// A null argument throws at the first subscription.
        /// </summary>
        public static void SetController(IAdsController customController = null)
        {
            _controller = customController;
            
            // Each lambda reads the static event when it fires, so subscribers added here later
            // still receive events. A controller replaced by a later SetController call keeps its
            // forwarding handlers.
            _controller.OnInited += () => OnInited?.Invoke();
            _controller.OnBannerEnableChange += b => OnBannerEnableChange?.Invoke(b);
            _controller.OnBannerImpressionTracked += info => OnBannerImpressionTracked?.Invoke(info);
            _controller.OnInterstitialImpressionTracked += (info, placement) => OnInterstitialImpressionTracked?.Invoke(info, placement);
            _controller.OnRewardedImpressionTracked += (info, placement) => OnRewardedImpressionTracked?.Invoke(info, placement);
            _controller.OnBannerLoaded += info => OnBannerLoaded?.Invoke(info);
            _controller.OnInterstitialLoaded += info => OnInterstitialLoaded?.Invoke(info);
            _controller.OnRewardedLoaded += info => OnRewardedLoaded?.Invoke(info);
            _controller.OnBeforeInterstitialShow += () => OnBeforeInterstitialShow?.Invoke();
            _controller.OnBeforeRewardShow += () => OnBeforeRewardShow?.Invoke();
            _controller.OnRewardedReward += () => OnRewardedReward?.Invoke();
            _controller.OnAfterInterstitialShow += () => OnAfterInterstitialShow?.Invoke();
            _controller.OnAfterRewardShow += () => OnAfterRewardShow?.Invoke();
            _controller.OnBannerShown += info => OnBannerShown?.Invoke(info);
            _controller.OnInterstitialShown += info => OnInterstitialShown?.Invoke(info);
            _controller.OnRewardedShown += info => OnRewardedShown?.Invoke(info);
            _controller.OnInterstitialExpired += info => OnInterstitialExpired?.Invoke(info);
            _controller.OnRewardedExpired += info => OnRewardedExpired?.Invoke(info);
            _controller.OnInterstitialClosed += info => OnInterstitialClosed?.Invoke(info);
            _controller.OnRewardedClosed += info => OnRewardedClosed?.Invoke(info);
        }

        public static void Initialize()
        {
            _controller.Initialize();
        }

        public static void SetCheckGoogleConsent(Func<Action<bool>, bool> checkGoogleConsent)
        {
            _controller.SetCheckGoogleConsent(checkGoogleConsent);
        }

        /// <summary>
        /// This and the other null-conditional calls do nothing before a controller is set.
        /// </summary>
        public static void ActivateAds() {
            _controller?.ActivateAds();
        }
        public static void SetConsentState(bool isGranted)
        {
            _controller?.SetConsentState(isGranted);
        }

        public static bool IsRewardedReady()
        {
            return _controller.IsRewardedReady();
        }

        public static void ShowRewarded(string placement, Action<RewardResult> closeCallback)
        {
            _controller.ShowRewarded(placement, closeCallback);
        }

        public static void ShowRewardedOrInter(string placement, Action<RewardResult> closeRewardCallback)
        {
            _controller.ShowRewardedOrInter(placement, closeRewardCallback);
        }

        public static void SetCustomRewardOrInterCondition(Func<Dictionary<AdType, bool>> condition)
        {
            _controller.SetCustomRewardOrInterCondition(condition);
        }

        public static void SetRewardResetInterDelay(bool isReset)
        {
            _controller.SetRewardResetInterDelay(isReset);
        }

        public static void SetDefaultInterstitialDelay(int delay)
        {
            _controller.SetDefaultInterstitialDelay(delay);
        }

        public static void SetExpireInterstitialTime(int time)
        {
            _controller.SetExpireInterstitialTime(time);
        }

        public static void SetExpireRewardTime(int time)
        {
            _controller.SetExpireRewardTime(time);
        }

        public static void SetInterAlwaysLoad(bool isEnabled)
        {
            _controller.SetInterLoadAlways(isEnabled);
        }

        public static void SetCustomStartInterCheckGetter(Func<bool> startInterGetter)
        {
            _controller.SetCustomStartInterCheckGetter(startInterGetter);
        }

        public static void SetCustomInterDelayOnStart(int interDelayOnStart)
        {
            _controller.SetCustomInterDelayOnStart(interDelayOnStart);
        }

        public static void SetCustomInterstitialDelays(string placement, int delay)
        {
            _controller.SetCustomInterstitialDelays(placement, delay);
        }

        public static void SetCustomInterstitialPlaceActive(string placement, bool isActive)
        {
            _controller.SetCustomInterstitialPlaceActive(placement, isActive);
        }

        public static bool IsInterstitialReady(string placement)
        {
            return _controller.IsInterstitialReady(placement);
        }

        public static bool IsPlacementInterstitialActive(string placement)
        {
            return _controller.IsPlacementInterstitialActive(placement);
        }

        public static int GetPlacementDelay(string placement)
        {
            return _controller.GetPlacementDelay(placement);
        }

        public static bool ShowInterstitial(string placement, Action<bool> closeCallback = null, bool withPopup = false)
        {
            return _controller.ShowInterstitial(placement, closeCallback, withPopup);
        }

        public static void SetBannerActive(bool active)
        {
            _controller.SetBannerActive(active);
        }

        public static void SetWindowsHidden(bool hidden)
        {
            _controller?.SetWindowsHidden(hidden);
        }

        public static void SetBannerBackground(Color color)
        {
            _controller.SetBannerBackground(color);
        }

        public static void SetAfterRewardInterDelay(int delay)
        {
            _controller.SetAfterRewardInterDelay(delay);
        }

        public static float GetBannerHeight(float canvasHeight)
        {
            // Returns 0 when no controller is set.
            return _controller?.GetBannerHeight(canvasHeight) ?? 0;
        }
        
        public static void SetDisableAdsForTime(DateTime endDateTime)
        {
            _controller?.SetDisableAdsForTime(endDateTime);
        }
    }
}
