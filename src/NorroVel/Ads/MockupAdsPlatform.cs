/*
 * Implements IAdsPlatform without an ad network: each ad is a UI prefab loaded from Resources and
 * instantiated on demand. Initialize must run first, since the prefab fields are only assigned
 * there, and SetController must run before IsRewardedReady, IsInterstitialReady or ShowBanner,
 * which read the controller's flags. Each Show call hands the prefab its callbacks and then
 * synchronously raises the shown, impression and loaded events with a placeholder AdInfo whose
 * text fields are "test" and whose revenue is 0. Close events are raised later, from callbacks the
 * prefab invokes when its buttons are pressed.
 */
using System;
using PurrNet;
using UnityEngine;

namespace NorroVel.Ads
{
    public class MockupAdsPlatform : IAdsPlatform
    {
        /// <summary>
        /// Prefab templates, null until Initialize assigns them.
        /// </summary>
        private MockupAdsBanner _bannerPrefab;
        private MockupAdsInterstitial _interstitialPrefab;
        private MockupAdsReward _rewardedPrefab;
        
        /// <summary>
        /// Last spawned instances; each Show call overwrites the reference, so HideBanner only
        /// reaches the banner created most recently.
        /// </summary>
        private MockupAdsBanner _banner;
        private MockupAdsInterstitial _interstitial;
        private MockupAdsReward _rewarded;
        
        public event Action OnInited;
        public static string PlatformName => "Mockup";
        public string Name => PlatformName;
        
        public event Action<AdInfo> OnBannerImpressionTracked;
        public event Action<AdInfo> OnInterstitialImpressionTracked;
        public event Action<AdInfo> OnRewardedImpressionTracked;
        
        public event Action<AdInfo> OnBannerLoaded;
        public event Action<AdInfo> OnInterstitialLoaded;
        public event Action<AdInfo> OnRewardedLoaded;

        public event Action<AdInfo> OnBannerShown;
        public event Action<AdInfo> OnInterstitialShown;
        public event Action<AdInfo> OnRewardedShown;
        public event Action<AdInfo> OnInterstitialExpired;
        public event Action<AdInfo> OnRewardedExpired;
        public event Action<AdInfo> OnInterstitialClosed;
        public event Action<AdInfo> OnRewardedClosed;
        public event Action OnInterstitialLoadFailed;
        public event Action OnRewardedLoadFailed;
        
        public bool Inited { get; private set; }

        public void Initialize()
        {
            // Paths are relative to a Resources folder; Resources.Load returns null if the asset
            // is missing or lacks the requested component.
            _bannerPrefab = Resources.Load<MockupAdsBanner>("MockupAds/MockupAdsBanner");
            _interstitialPrefab = Resources.Load<MockupAdsInterstitial>("MockupAds/MockupAdsInterstitial");
            _rewardedPrefab = Resources.Load<MockupAdsReward>("MockupAds/MockupAdsReward");
            
            // Inited is set before OnInited fires so handlers already see true.
            Inited = true;
            OnInited?.Invoke();
        }

        private IAdsController _adsController;
        public void SetController(IAdsController adsController)
        {
            _adsController = adsController;
        }

        public void SetDependencyState(AdPlatformDependencyState value)
        {
        }

        public void SetDependencyState(bool value)
        {
        }

        public void ActivateAds()
        {
        }

        public void RecacheAds() { }

        public void ChangeAdsPermissions(bool banners, bool interstitials, bool rewards)
        {
        }

        public void SetConsentState(bool isGranted)
        {
        }

        /// <summary>
        /// Readiness comes from the controller's IsRewardEnabled flag, not from any loaded state
        /// here, so SetController is a precondition.
        /// </summary>
        public bool IsRewardedReady()
        {
            return _adsController.IsRewardEnabled;
        }

        /// <summary>
        /// Always returns true. The prefab's close button calls closeCallback directly. The lambda
        /// is its reward callback, so OnRewardedClosed and then rewardCallback run when the reward
        /// button is pressed.
        /// </summary>
        public bool ShowRewardedVideo(string placement, Action closeCallback, Action rewardCallback = null)
        {
            _rewarded = UnityProxy.Instantiate(_rewardedPrefab);
            _rewarded.Initialize(placement, 
                closeCallback, 
                () =>
                {
                    OnRewardedClosed?.Invoke(new AdInfo
                    {
                        ADUnitIdentifier = "test",
                        Placement = placement,
                        CreativeIdentifier = "test",
                        NetworkName = "test",
                        NetworkPlacement = "test",
                        Revenue = 0
                    });
                    rewardCallback?.Invoke();
                });
            // Shown, impression and loaded are raised in that order, before this method returns
            // and before the user interacts with the prefab.
            OnRewardedShown?.Invoke(new AdInfo
            {
                ADUnitIdentifier = "test",
                Placement = placement,
                CreativeIdentifier = "test",
                NetworkName = "test",
                NetworkPlacement = "test",
                Revenue = 0
            });
            OnRewardedImpressionTracked?.Invoke(new AdInfo
            {
                ADUnitIdentifier = "test",
                Placement = placement,
                CreativeIdentifier = "test",
                NetworkName = "test",
                NetworkPlacement = "test",
                Revenue = 0
            });
            OnRewardedLoaded?.Invoke(new AdInfo
            {
                ADUnitIdentifier = "test",
                Placement = placement,
                CreativeIdentifier = "test",
                NetworkName = "test",
                NetworkPlacement = "test",
                Revenue = 0
            });
            return true;
        }

        public void RequestRewardedVideo()
        {
        }

        public void SetRewardedVideoExpirationTime(int time)
        {
        }

        public void SetRewardedVideoExpired()
        {
        }

        /// <summary>
        /// Reports the controller's IsInited flag, so an interstitial counts as ready as soon as
        /// the controller is initialized.
        /// </summary>
        public bool IsInterstitialReady()
        {
            return _adsController.IsInited;
        }

        /// <summary>
        /// The lambda is the prefab's only callback: it raises OnInterstitialClosed first, then the
        /// optional closeCallback. Always returns true.
        /// </summary>
        public bool ShowInterstitial(string placement, Action closeCallback = null)
        {
            _interstitial = UnityProxy.Instantiate(_interstitialPrefab);
            _interstitial.Initialize(placement, 
                () =>
                {
                    OnInterstitialClosed?.Invoke(new AdInfo
                    {
                        ADUnitIdentifier = "test",
                        Placement = placement,
                        CreativeIdentifier = "test",
                        NetworkName = "test",
                        NetworkPlacement = "test",
                        Revenue = 0
                    });
                    closeCallback?.Invoke();
                });
            OnInterstitialShown?.Invoke(new AdInfo
            {
                ADUnitIdentifier = "test",
                Placement = placement,
                CreativeIdentifier = "test",
                NetworkName = "test",
                NetworkPlacement = "test",
                Revenue = 0
            });
            OnInterstitialImpressionTracked?.Invoke(new AdInfo
            {
                ADUnitIdentifier = "test",
                Placement = placement,
                CreativeIdentifier = "test",
                NetworkName = "test",
                NetworkPlacement = "test",
                Revenue = 0
            });
            OnInterstitialLoaded?.Invoke(new AdInfo
            {
                ADUnitIdentifier = "test",
                Placement = placement,
                CreativeIdentifier = "test",
                NetworkName = "test",
                NetworkPlacement = "test",
                Revenue = 0
            });
            return true;
        }

        public void RequestInterstitial() { }

        public void SetInterstitialExpirationTime(int time)
        {
        }

        public void SetInterstitialExpired()
        {
        }

        public void ShowBanner()
        {
            // With banners disabled, any existing banner is removed and no banner events are
            // raised.
            if (!_adsController.IsBannerEnabled)
            {
                HideBanner();
                return;
            }
            
            _banner = UnityProxy.Instantiate(_bannerPrefab);
            // Keeps the banner alive across scene loads, so only HideBanner removes it.
            UnityProxy.DontDestroyOnLoad(_banner.gameObject);
            
            // Banner events run in the order impression, loaded, shown, unlike the other ad types.
            // Placement is an empty string.
            OnBannerImpressionTracked?.Invoke(new AdInfo
            {
                ADUnitIdentifier = "test",
                Placement = "",
                CreativeIdentifier = "test",
                NetworkName = "test",
                NetworkPlacement = "test",
                Revenue = 0
            });
            
            OnBannerLoaded?.Invoke(new AdInfo
            {
                ADUnitIdentifier = "test",
                Placement = "",
                CreativeIdentifier = "test",
                NetworkName = "test",
                NetworkPlacement = "test",
                Revenue = 0
            });
            
            OnBannerShown?.Invoke(new AdInfo
            {
                ADUnitIdentifier = "test",
                Placement = "",
                CreativeIdentifier = "test",
                NetworkName = "test",
                NetworkPlacement = "test",
                Revenue = 0
            });
        }

        public void HideBanner()
        {
            // Unity's overloaded null check skips this when no banner was created or it has
            // already been destroyed.
            if (_banner != null) UnityProxy.Destroy(_banner.gameObject);
        }

        public void SetBannerBackground(Color color)
        {
        }

        public float GetBannerHeight()
        {
            // A fixed value, returned whether or not a banner is on screen.
            return 168;
        }

        public double GetCurrentInterstitialRevenue()
        {
            return 0;
        }

        public double GetCurrentRewardedAdRevenue()
        {
            return 0;
        }

        /// <summary>
        /// Both AdInfo getters return null, so callers must handle a null result.
        /// </summary>
        public AdInfo GetInterAdInfo()
        {
            return null;
        }

        public AdInfo GetRewardedAdInfo()
        {
            return null;
        }

        public void ResetInterstitial()
        {
        }

        public void ResetRewardedVideo()
        {
        }
    }
}
