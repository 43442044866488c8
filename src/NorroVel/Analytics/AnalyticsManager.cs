/*
 * Static hub that fans analytics events, user properties, user ids, purchases and ad impressions
 * out to platform adapters chosen by AnalyticPlatforms flags. PreInitialize must run first to
 * build the adapter table and the default parameters. Initialize then starts every adapter and,
 * once all of them report back, sets the ready flag and flushes the calls held in memory until
 * then. Events pass through LogEvent into SendEvent, which splits long string parameters, adds
 * default parameters and forwards to each requested, registered platform. Ad impression reports
 * also update PlayerPrefs counters on the main thread to fire threshold events, and several
 * one-shot events are guarded by PlayerPrefs keys so they are logged once per install.
 */
using NorroVel.Ads;
using NorroVel.Store;
using NorroVel.Tools;
using NorroVel.Tools.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Linq;
using NorroVel.Session;
using UnityEngine.Scripting;

namespace NorroVel.Analytics
{
    using Screen = UnityEngine.Screen;
    public static class AnalyticsManager
    {
        /// <summary>
        /// Raised from the completion callback in Initialize after the last platform reports ready
        /// and pending calls have been flushed. The static constructor hooks device reporting onto
        /// it.
        /// </summary>
        public static event Action OnInited;

        /// <summary>
        /// Returns whatever delegate is currently stored in _isAdImpressionForIosActive, so it is
        /// null until that field is assigned; callers must check before invoking.
        /// </summary>
        public static Func<bool> SendAdImpressionIosFirebase => _isAdImpressionForIosActive;
        
        private static Data.AppData _appData;
        /// <summary>
        /// Target mask used by the LogEvent and LogOnce overloads that take no explicit platform
        /// mask. PreInitialize overwrites this default.
        /// </summary>
        private static AnalyticPlatforms _mainAnalyticsPlatforms = AnalyticPlatforms.Firebase;
        /// <summary>
        /// Mask of adapters that PreInitialize creates. Huawei is left out of this default and is
        /// only added when the mask passed to PreInitialize includes it.
        /// </summary>
        private static AnalyticPlatforms _allAnalyticsPlatforms = AnalyticPlatforms.Firebase |
                                                                  AnalyticPlatforms.Adjust |
                                                                  AnalyticPlatforms.Facebook |
                                                                  AnalyticPlatforms.Unity;

        /// <summary>
        /// Snapshot of a LogEvent call made before initialization, replayed by SendNotSent. The
        /// dictionary is held by reference, so edits the caller makes before the flush are what
        /// gets sent. Two calls sharing one dictionary instance with the same name, mask and flag
        /// collapse into one pool entry.
        /// </summary>
        private struct EventParams
        {
            public string EventName { get; }
            public Dictionary<string, object> Parameters { get; }
            public AnalyticPlatforms AnalyticsEnum{ get; }
            public bool IsIgnoreDefaultParams{ get; }

            public EventParams(string eventName, Dictionary<string, object> parameters, AnalyticPlatforms analyticsEnum, bool ignoreDefaults) : this()
            {
                EventName = eventName;
                Parameters = parameters;
                AnalyticsEnum = analyticsEnum;
                IsIgnoreDefaultParams = ignoreDefaults;
            }
        }

        /// <summary>
        /// Deferred SetUserProperty call. The pool compares it by value, so repeating the same name
        /// and value before init stores it once.
        /// </summary>
        private struct UserPropertyParams
        {
            public string Name { get; }
            public string Property { get; }

            public UserPropertyParams(string name, string property) : this()
            {
                Name = name;
                Property = property;
            }
        }
        
        /// <summary>
        /// Longest string a parameter value may keep; FixParameters and TrimString split anything
        /// longer into chunks of this size.
        /// </summary>
        private const int PARAMETER_MAX_LENGTH = 95;

        /// <summary>
        /// Becomes true only when every registered platform has completed its Initialize callback.
        /// Until then, event, property and user id calls are held in memory.
        /// </summary>
        private static bool _isInited;
        /// <summary>
        /// Persisted in PlayerPrefs so it survives restarts. SendPurchase and SendRestore set it,
        /// and it is reported as 1 or 0 through the is_paying_user default parameter.
        /// </summary>
        private static bool IsPayingUser
        {
            get => PlayerPrefsExtensions.GetBool("is_paying_user", false);
            set => PlayerPrefsExtensions.SetBool("is_paying_user", value);
        }

        /// <summary>
        /// Kept in memory only, so anything pooled here is lost if the app exits before
        /// initialization finishes.
        /// </summary>
        private static readonly HashSet<EventParams> _eventsPool = new HashSet<EventParams>();
        private static readonly HashSet<UserPropertyParams> _notSetProperties = new HashSet<UserPropertyParams>();
        /// <summary>
        /// Only the latest SetUserId value made before init is kept; an empty string here means
        /// nothing is pending.
        /// </summary>
        private static string _notSetUserId = string.Empty;

        /// <summary>
        /// Getters are invoked at send time, not at log time, so pooled events get the session id
        /// that is current when they are flushed.
        /// </summary>
        private static readonly Dictionary<string, Func<object>> _defaultParamsGetters = new Dictionary<string, Func<object>>();
        /// <summary>
        /// Extra key/value getters merged into purchase and ad reports. Their keys must differ from
        /// the keys a report already uses, because Dictionary.Add throws on duplicates.
        /// </summary>
        private static readonly Dictionary<string, Func<object>> _purchaseAdditionalParams = new Dictionary<string, Func<object>>();
        private static readonly Dictionary<string, Func<object>> _adsAdditionalParams = new Dictionary<string, Func<object>>();
        private static readonly Dictionary<string, Func<object>> _adsRewardedAdditionalParams = new Dictionary<string, Func<object>>();

        public static Func<bool> _isAdsInterShownActive;
        public static Func<bool> _isAdsRewardShownActive;

        /// <summary>
        /// One adapter per platform flag, filled by PreInitialize or AddPlatform. Its key set
        /// decides which flags in a mask actually reach an SDK.
        /// </summary>
        private static readonly Dictionary<AnalyticPlatforms, IAnalyticsPlatform> _analyticsPlatforms = new Dictionary<AnalyticPlatforms, IAnalyticsPlatform>();

        /// <summary>
        /// Revenue total that triggers ads_revenue_threshold; a null getter or a value of zero or
        /// less turns that event off.
        /// </summary>
        private static Func<float> _revenueThreshold;
        /// <summary>
        /// Level count for cpe_n_all; SendCPEnAll throws while this is null.
        /// </summary>
        private static Func<int> _cpeNAll;
        private static Func<bool> _isAdImpressionForIosActive;
        /// <summary>
        /// Switches read by the banner, potential and restore methods. With _isSendRestoreEvent
        /// false, SendRestore only marks the user as paying.
        /// </summary>
        private static bool _isSendBannerImpressionToFirebase = true;
        private static bool _isSendAdsPotentialToFirebase = true;
        private static bool _isSendInterstitialPotential = true;
        private static bool _isSendRewardedPotential = true;
        private static bool _isSendRestoreEvent = false;
        /// <summary>
        /// Together these gate cpe_n_inters_and_rews: the checker enables counting, and the
        /// threshold sets how many interstitial plus rewarded impressions fire the event.
        /// </summary>
        private static Func<bool> _cpeInterRewardsEnabledChecker;
        private static Func<float> _cpeInterRewardsThreshold;
        /// <summary>
        /// Exact rewarded-view count at which n_reward_completed is logged once.
        /// </summary>
        private static Func<int> _countRewardsForLogMarketingEvent;

        /// <summary>
        /// These PlayerPrefs-backed counters survive restarts, and their getters fall back to zero
        /// when the key is missing.
        /// </summary>
        private static int RewardsWatchedCount
        {
            get => PlayerPrefs.GetInt("ads_rewards_watched", 0);
            set => PlayerPrefs.SetInt("ads_rewards_watched", value);
        }
        private static float ImpressionRevenueSum
        {
            get => PlayerPrefs.GetFloat("ads_impression_revenue_sum");
            set => PlayerPrefs.SetFloat("ads_impression_revenue_sum", value);
        }
        private static int ImpressionCounter
        {
            get => PlayerPrefs.GetInt("ads_impression_counter");
            set => PlayerPrefs.SetInt("ads_impression_counter", value);
        }
        private static float ImpressionCounterSum
        {
            get => PlayerPrefs.GetFloat("ads_impression_counter_sum");
            set => PlayerPrefs.SetFloat("ads_impression_counter_sum", value);
        }
        /// <summary>
        /// The setter flushes PlayerPrefs to disk immediately with Save, unlike the counters above.
        /// </summary>
        private static float ImpressionRevenueSumSteps
        {
            get => PlayerPrefs.GetFloat("ads_impression_revenue_sum_steps");
            set
            {
                PlayerPrefs.SetFloat("ads_impression_revenue_sum_steps", value);
                PlayerPrefs.Save();
            }
        }
        private static int ImpressionRevenueSteps
        {
            get => PlayerPrefs.GetInt("ads_impression_revenue_sum_steps_current_step");
            set
            {
                PlayerPrefs.SetInt("ads_impression_revenue_sum_steps_current_step", value);
                PlayerPrefs.Save();
            }
        }

        public static void SetAppData(Data.AppData appData)
        {
            _appData = appData;
        }

        /// <summary>
        /// Logged with default parameters to the main platforms, and pooled if called before
        /// initialization.
        /// </summary>
        public static void NotificationOpen(string key, string notificationTime)
        {
            var eventKey = "push_open";
            var parameters = new Dictionary<string, object>();
            parameters.Add("key", key);
            parameters.Add("notification_time", notificationTime);
            
            LogEvent(eventKey, parameters, false);
        }
        
        /// <summary>
        /// Must run before Initialize and before any AddPlatform call, since it clears the adapter
        /// table and the default getters. Each flag set in allAnalytics creates its adapter, and
        /// mainAnalytics becomes the default target mask.
        /// </summary>
        public static void PreInitialize(AnalyticPlatforms allAnalytics, AnalyticPlatforms mainAnalytics)
        {
            _allAnalyticsPlatforms = allAnalytics;
            _mainAnalyticsPlatforms = mainAnalytics;

            _analyticsPlatforms.Clear();
            
            _defaultParamsGetters.Clear();
            
            void AddPlatformObj(AnalyticPlatforms platform, IAnalyticsPlatform platformObj)
                => _analyticsPlatforms.Add(platform, platformObj);
            
            if (_allAnalyticsPlatforms.HasFlag(AnalyticPlatforms.Firebase))
            {
                AddPlatformObj(AnalyticPlatforms.Firebase, new FirebaseAnalyticsPlatform());
            }

            if (_allAnalyticsPlatforms.HasFlag(AnalyticPlatforms.Adjust))
            {
                AddPlatformObj(AnalyticPlatforms.Adjust, new AdjustAnalyticsPlatform());
            }

            if (_allAnalyticsPlatforms.HasFlag(AnalyticPlatforms.Facebook))
            {
                AddPlatformObj(AnalyticPlatforms.Facebook, new FacebookAnalyticsPlatform());
            }

            if (_allAnalyticsPlatforms.HasFlag(AnalyticPlatforms.Unity))
            {
                AddPlatformObj(AnalyticPlatforms.Unity, new UnityAnalyticsPlatform());
            }

            if (_allAnalyticsPlatforms.HasFlag(AnalyticPlatforms.Huawei))
            {
                AddPlatformObj(AnalyticPlatforms.Huawei, new HuaweiAnalyticsPlatform());
            }

            // With these two registered, every SendEvent without ignoreDefaults gets session_id
            // and is_paying_user unless the caller already set them.
            _defaultParamsGetters.Add("session_id", () => SessionManager.SessionID);
            _defaultParamsGetters.Add("is_paying_user", () => IsPayingUser ? 1 : 0);
        }

        /// <summary>
        /// Starts every adapter and counts completions down from the adapter total. The last
        /// callback sets _isInited, flushes the pools and raises OnInited. With no adapters
        /// registered no callback runs, so the manager stays uninitialized and keeps pooling.
        /// </summary>
        public static void Initialize()
        {
            int countPlatforms = _analyticsPlatforms.Count;
            foreach (var platform in _analyticsPlatforms.Values)
            {
                platform.Initialize(() =>
                {
                    // This captured local is shared by all callbacks; for example, with three
                    // adapters the third completion brings it from 1 to 0.
                    countPlatforms--;
                    if (countPlatforms == 0)
                    {
                        _isInited = true;
                        // The flush must follow setting _isInited, because SendNotSent returns
                        // early while the flag is false.
                        SendNotSent();
                        OnInited?.Invoke();    
                    }
                });
            }
        }

        /// <summary>
        /// Resolves an id in this order: the id already stored in PlayerPrefsData, then the Adjust
        /// adapter's id, then a new GUID. Whichever is chosen is stored, so later calls return the
        /// same value.
        /// </summary>
        public static string GetUserId()
        {
            if (!string.IsNullOrEmpty(PlayerPrefsData.AnalyticsUserId))
            {
                return PlayerPrefsData.AnalyticsUserId;
            }
            
            if (_analyticsPlatforms.ContainsKey(AnalyticPlatforms.Adjust))
            {
                // Requires the Adjust slot to hold an AdjustAnalyticsPlatform; any other type
                // registered there yields null from the cast, and the call throws.
                var adjustAppToken = (_analyticsPlatforms[AnalyticPlatforms.Adjust] as AdjustAnalyticsPlatform).GetUserId();
                if (!string.IsNullOrEmpty(adjustAppToken))
                {
                    PlayerPrefsData.AnalyticsUserId = adjustAppToken;
                    return adjustAppToken;
                }
            }
            
            PlayerPrefsData.AnalyticsUserId = Guid.NewGuid().ToString();
            return PlayerPrefsData.AnalyticsUserId;
        }
        
        /// <summary>
        /// Calls back synchronously with the stored attribution parsed. It passes null when nothing
        /// is stored or when parsing returns null; the callback itself may be null.
        /// </summary>
        public static void GetAttributionData(Action<AttributionData> callback)
        {
            if (!string.IsNullOrEmpty(PlayerPrefsData.AttributionData))
            {
                var attributionData = AttributionData.Parse(PlayerPrefsData.AttributionData);
                if (attributionData != null)
                {
                    callback?.Invoke(attributionData);
                    return;
                }
            }
            
            callback?.Invoke(null);
        }

        /// <summary>
        /// Before initialization the pair is queued and later applied by SendNotSent. Afterwards it
        /// goes to every registered adapter, with no mask filtering.
        /// </summary>
        public static void SetUserProperty(string name, string property)
        {
            if (!_isInited)
            {
                _notSetProperties.Add(new UserPropertyParams(name, property));
                return;
            }
            
            foreach (var platform in _analyticsPlatforms.Values)
            {
                platform.SetUserProperty(name, property);
            }
        }

        /// <summary>
        /// Calls made before init overwrite each other, so only the last id is applied after
        /// initialization. An empty id set at that time is dropped.
        /// </summary>
        public static void SetUserId(string userId)
        {
            if (!_isInited)
            {
                _notSetUserId = userId;
                return;
            }
            
            foreach (var platform in _analyticsPlatforms.Values)
            {
                platform.SetUserId(userId);
            }
        }

        /// <summary>
        /// These overloads funnel into the five-argument LogOnce; the single-argument form uses the
        /// event name as the PlayerPrefs key.
        /// </summary>
        public static void LogOnce(string eventKey)
        {
            LogOnce(eventKey, eventKey);
        }

        public static void LogOnce(string prefsKey, AnalyticPlatforms analytics)
        {
            LogOnce(prefsKey, prefsKey, new Dictionary<string, object>(2), analytics);
        }

        public static void LogOnce(string prefsKey, string eventKey)
        {
            LogOnce(prefsKey, eventKey, new Dictionary<string, object>(2));
        }

        public static void LogOnce(string prefsKey, string eventKey, Dictionary<string, object> parameters)
        {
            LogOnce(prefsKey, eventKey, parameters, _mainAnalyticsPlatforms);
        }
        
        /// <summary>
        /// The key is written before the event is sent or pooled, so a repeat call returns
        /// immediately even if the first call only reached the in-memory pool. The key is not saved
        /// to disk here; it persists the next time PlayerPrefs saves.
        /// </summary>
        public static void LogOnce(string prefsKey, string eventKey, Dictionary<string, object> parameters,
            AnalyticPlatforms analytics, bool ignoreDefaults = false)
        {
            if (PlayerPrefs.HasKey(prefsKey))
            {
                return;
            }

            PlayerPrefs.SetInt(prefsKey, 1);
            LogEvent(eventKey, parameters, analytics, ignoreDefaults);
        }

        /// <summary>
        /// These overloads supply a new empty dictionary or the main platform mask as needed,
        /// ending in the four-argument LogEvent.
        /// </summary>
        public static void LogEvent(string eventKey)
        {
            LogEvent(eventKey, new Dictionary<string, object>(2), _mainAnalyticsPlatforms);
        }
        public static void LogEvent(string eventKey, Dictionary<string, object> parameters, bool ignoreDefaults = false)
        {
            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, ignoreDefaults);
        }
        public static void LogEvent(string eventKey, AnalyticPlatforms analyticsEnum, bool ignoreDefaults = false)
        {
            LogEvent(eventKey, new Dictionary<string, object>(2), analyticsEnum, ignoreDefaults);
        }
        /// <summary>
        /// Before init, the call is pooled. After init, the pool is flushed first so that earlier
        /// events go out ahead of this one, and then this event is sent.
        /// </summary>
        public static void LogEvent(string eventKey, Dictionary<string, object> parameters, AnalyticPlatforms analyticsEnum,
            bool ignoreDefaults = false)
        {
            if (!_isInited)
            {
                _eventsPool.Add(new EventParams(eventKey, parameters, analyticsEnum, ignoreDefaults));
                return;
            }

            SendNotSent();
            SendEvent(eventKey, parameters, analyticsEnum, ignoreDefaults);
        }

        /// <summary>
        /// Mutates the caller's dictionary by splitting long strings and adding default parameters.
        /// The same instance then goes to each platform whose flag is both in the mask and
        /// registered; a flag without an adapter is skipped silently.
        /// </summary>
        private static void SendEvent(string eventKey, Dictionary<string, object> parameters, AnalyticPlatforms analyticsEnum, bool ignoreDefaults = false)
        {
            FixParameters(parameters);

            // Only absent keys are filled, so a caller-supplied session_id or is_paying_user wins
            // over the default.
            if (!ignoreDefaults)
            {
                foreach (var defaultParamGetter in _defaultParamsGetters)
                {
                    if (!parameters.ContainsKey(defaultParamGetter.Key))
                    {
                        parameters[defaultParamGetter.Key] = defaultParamGetter.Value.Invoke();
                    }
                }
            }
            
            if (analyticsEnum.HasFlag(AnalyticPlatforms.Firebase) && _analyticsPlatforms.ContainsKey(AnalyticPlatforms.Firebase))
            {
                _analyticsPlatforms[AnalyticPlatforms.Firebase].LogEvent(eventKey, parameters);
            }
            if (analyticsEnum.HasFlag(AnalyticPlatforms.Adjust) && _analyticsPlatforms.ContainsKey(AnalyticPlatforms.Adjust))
            {
                _analyticsPlatforms[AnalyticPlatforms.Adjust].LogEvent(eventKey, parameters);
            }
            if (analyticsEnum.HasFlag(AnalyticPlatforms.Facebook) && _analyticsPlatforms.ContainsKey(AnalyticPlatforms.Facebook))
            {
                _analyticsPlatforms[AnalyticPlatforms.Facebook].LogEvent(eventKey, parameters);
            }
            if (analyticsEnum.HasFlag(AnalyticPlatforms.Unity) && _analyticsPlatforms.ContainsKey(AnalyticPlatforms.Unity))
            {
                _analyticsPlatforms[AnalyticPlatforms.Unity].LogEvent(eventKey, parameters);
            }
            if (analyticsEnum.HasFlag(AnalyticPlatforms.Huawei) && _analyticsPlatforms.ContainsKey(AnalyticPlatforms.Huawei))
            {
                _analyticsPlatforms[AnalyticPlatforms.Huawei].LogEvent(eventKey, parameters);
            }
        }

        public static void WriteToLog(string eventKey, Dictionary<string, object> parameters, string tag = "")
        {
            
        }

        /// <summary>
        /// Fires cpe_n_all once per install, and only when the configured count equals
        /// completedLevelsCount exactly. For example, with a configured 10, calls with 9 or 11
        /// return, while a call with 10 logs and stores the key. The event goes to the main
        /// platforms plus Adjust.
        /// </summary>
        public static void SendCPEnAll(int completedLevelsCount)
        {
            if (_cpeNAll == null)
            {
                throw new NotImplementedException("Set _cpeNAll in InitializeClient");
            }

            const string key = "cpe_n_all";
            if (PlayerPrefs.HasKey(key))
            {
                return;
            }

            if (_cpeNAll() != completedLevelsCount)
            {
                return;
            }
        
            var eventKey = key;
            var parameters = new Dictionary<string, object>();
            parameters.Add("triggering_level", completedLevelsCount);
        
            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms | AnalyticPlatforms.Adjust);
            
            // The key is marked after logging and saved at once. A call made before init still
            // sets the key, even though the event only entered the pool.
            PlayerPrefsExtensions.SetBool(key, true);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Marks the user as paying before reporting, so later events that include defaults carry
        /// is_paying_user 1. Purchases bypass the pool: only adapters already initialized receive
        /// them. The extra parameters are null when no getters are registered.
        /// </summary>
        public static void SendPurchase(StoreProduct storeProduct)
        {
            IsPayingUser = true;

            Dictionary<string, object> purchaseAdditionalParams = null;
            if (_purchaseAdditionalParams.Count > 0)
            {
                purchaseAdditionalParams = new Dictionary<string, object>(_purchaseAdditionalParams.Count);
                foreach (var keyValue in _purchaseAdditionalParams)
                {
                    purchaseAdditionalParams.Add(keyValue.Key, keyValue.Value.Invoke());
                }
            }
            
            foreach (var platform in _analyticsPlatforms.Values)
            {
                if (platform.IsInitialized)
                {
                    platform.SendPurchaseEvent(storeProduct, purchaseAdditionalParams);
                }
            }
        }

        /// <summary>
        /// Always records paying status. The purchase_recovery event itself goes out only when
        /// _isSendRestoreEvent is true, to the main platforms plus Adjust.
        /// </summary>
        public static void SendRestore()
        {
            IsPayingUser = true;
            
            if (!_isSendRestoreEvent)
            {
                return;
            }
            
            LogEvent("purchase_recovery", _mainAnalyticsPlatforms | AnalyticPlatforms.Adjust);
        }

        /// <summary>
        /// Negative revenue is clamped to zero before any adapter sees it. General ad getters are
        /// merged with rewarded-only getters into one dictionary, so a key present in both makes
        /// Dictionary.Add throw. Every adapter receives the impression, and then the counters are
        /// updated on the main thread.
        /// </summary>
        public static void SendRewardedImpressionTracked(AdInfo adInfo, string placement)
        {
            if (adInfo.Revenue < 0)
            {
                adInfo.Revenue = 0;
            }
            
            Dictionary<string, object> adsAdditionalParams = null;
            if (_adsAdditionalParams.Count > 0)
            {
                adsAdditionalParams = new Dictionary<string, object>(_adsAdditionalParams.Count);
                foreach (var keyValue in _adsAdditionalParams)
                {
                    adsAdditionalParams.Add(keyValue.Key, keyValue.Value.Invoke());
                }
            }
            if (_adsRewardedAdditionalParams.Count > 0)
            {
                if (adsAdditionalParams == null)
                {
                    adsAdditionalParams = new Dictionary<string, object>(_adsRewardedAdditionalParams.Count);
                }
                
                foreach (var keyValue in _adsRewardedAdditionalParams)
                {
                    adsAdditionalParams.Add(keyValue.Key, keyValue.Value.Invoke());
                }
            }
            
            foreach (var platform in _analyticsPlatforms.Values)
            {
                platform.SendAdRewardedImpression(adInfo, placement, adsAdditionalParams);
            }
            
            // PlayerPrefs can only be used on Unity's main thread, so the counter work in
            // OnImpression is queued through the dispatcher instead of running on the calling
            // thread.
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                OnImpression(AdType.Rewarded, adInfo);
            });
        }

        /// <summary>
        /// Same flow as the rewarded report, using only the general ad getters and the Interstitial
        /// type for the counters.
        /// </summary>
        public static void SendInterstitialImpressionTracked(AdInfo adInfo, string placement)
        {
            if (adInfo.Revenue < 0)
            {
                adInfo.Revenue = 0;
            }
            
            Dictionary<string, object> adsAdditionalParams = null;
            if (_adsAdditionalParams.Count > 0)
            {
                adsAdditionalParams = new Dictionary<string, object>(_adsAdditionalParams.Count);
                foreach (var keyValue in _adsAdditionalParams)
                {
                    adsAdditionalParams.Add(keyValue.Key, keyValue.Value.Invoke());
                }
            }

            foreach (var platform in _analyticsPlatforms.Values)
            {
                platform.SendAdInterstitialImpression(adInfo, placement, adsAdditionalParams);
            }
            
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                OnImpression(AdType.Interstitial, adInfo);
            });
        }
        
        /// <summary>
        /// Banner impressions go to every adapter except Firebase when
        /// _isSendBannerImpressionToFirebase is false; the counter update still runs.
        /// </summary>
        public static void SendBannerImpressionTracked(AdInfo adInfo)
        {
            if (adInfo.Revenue < 0)
            {
                adInfo.Revenue = 0;
            }
            
            Dictionary<string, object> adsAdditionalParams = null;
            if (_adsAdditionalParams.Count > 0)
            {
                adsAdditionalParams = new Dictionary<string, object>(_adsAdditionalParams.Count);
                foreach (var keyValue in _adsAdditionalParams)
                {
                    adsAdditionalParams.Add(keyValue.Key, keyValue.Value.Invoke());
                }
            }

            foreach (var platform in _analyticsPlatforms.Values)
            {
                if (!_isSendBannerImpressionToFirebase && platform is FirebaseAnalyticsPlatform)
                {
                    continue;
                }
                
                platform.SendAdBannerImpression(adInfo, adsAdditionalParams);
            }
			
			UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                OnImpression(AdType.Banner, adInfo);
            });
        }

        /// <summary>
        /// Runs on the main thread after each impression. Non-negative revenue is added to the
        /// running sum. Interstitial and rewarded impressions feed the CPE counter, and rewarded
        /// ones also feed the rewarded-view count. All threshold events here skip default
        /// parameters.
        /// </summary>
        private static void OnImpression(AdType adType, AdInfo adInfo)
        {
            if (adInfo.Revenue < 0)
            {
                return;
            }

            float revenue = (float)adInfo.Revenue;
            ImpressionRevenueSum += revenue;
            
            //CPE_CPA
            if (_cpeInterRewardsEnabledChecker != null && _cpeInterRewardsEnabledChecker())
            {
                if (adType == AdType.Interstitial ||
                    adType == AdType.Rewarded)
                {
                    // Example: with a threshold of 5, the fifth counted impression logs value 5
                    // and resets the counter to 0, so the event can fire again after five more.
                    ImpressionCounter += 1;
                    if (_cpeInterRewardsThreshold != null)
                    {
                        var threshold = _cpeInterRewardsThreshold();
                        if (ImpressionCounter >= threshold)
                        {
                            var eventKey = "cpe_n_inters_and_rews";
                            var parameters = new Dictionary<string, object>
                            {
                                ["threshold"] = threshold,
                                ["value"] = ImpressionCounter
                            };
                            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, true);

                            ImpressionCounter = 0;
                        }
                    }
                }
            }
            //CPE_CPA
            
            if (_revenueThreshold != null)
            {
                var threshold = _revenueThreshold();
                // Example: a threshold of 0.05 with revenues of 0.02, 0.02 and 0.015 reaches a sum
                // of 0.055 on the third impression. That impression logs value 0.055 and resets
                // the sum to 0, so the excess over the threshold is not carried forward.
                if (threshold > 0 && ImpressionRevenueSum >= threshold)
                {
                    var eventKey = "ads_revenue_threshold";
                    var parameters = new Dictionary<string, object>
                    {
                        ["threshold"] = threshold,
                        ["value"] = ImpressionRevenueSum,
                        ["currency"] = "USD"
                    };
                    LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, true);
                    
                    ImpressionRevenueSum = 0;
                }
            }

            if (adType == AdType.Rewarded)
            {
                RewardsWatchedCount++;
                // The count is compared for equality, so the event can only fire on the exact
                // matching count. LogOnce, keyed by the event name, limits it to one send, to
                // Adjust only.
                if (_countRewardsForLogMarketingEvent != null && _countRewardsForLogMarketingEvent() == RewardsWatchedCount)
                {
                    var eventKey = "n_reward_completed";
                    var parameters = new Dictionary<string, object>();
                    parameters.Add("n_reward_completed", RewardsWatchedCount);
                    parameters.Add("session_id", SessionManager.SessionID);
                    LogOnce(eventKey, eventKey, parameters, AnalyticPlatforms.Adjust, true);
                }
            }
        }
        
        /// <summary>
        /// Parameters are built before the enable check. When Firebase is excluded, its bit is
        /// cleared from the main mask: Firebase|Adjust becomes Adjust, and Firebase alone becomes
        /// no platform, so nothing is logged. Defaults are skipped and session_id is added by hand.
        /// </summary>
        public static void SendInterstitialPotential(string placement, AdState adState)
        {
            var eventKey = "ads_interstitial_potential";
            var parameters = new Dictionary<string, object>();
            parameters.Add("session_id", SessionManager.SessionID);
            parameters.Add("placement", placement);
            parameters.Add("type", adState.ToString());

            if (_adsAdditionalParams.Count > 0)
            {
                foreach (var keyValue in _adsAdditionalParams)
                {
                    // Dictionary.Add throws if a getter key repeats session_id, placement or type.
                    parameters.Add(keyValue.Key, keyValue.Value.Invoke());
                }
            }

            if (!_isSendInterstitialPotential)
            {
                return;
            }
            
            LogEvent(eventKey, parameters, _isSendAdsPotentialToFirebase ? _mainAnalyticsPlatforms :
                _mainAnalyticsPlatforms & ~AnalyticPlatforms.Firebase, true);
        }
        
        /// <summary>
        /// Same as the interstitial version, but it also merges the rewarded-only getters.
        /// </summary>
        public static void SendRewardedPotential(string placement, AdState adState)
        {
            var eventKey = "ads_rewarded_potential";
            var parameters = new Dictionary<string, object>();
            parameters.Add("session_id", SessionManager.SessionID);
            parameters.Add("placement", placement);
            parameters.Add("type", adState.ToString());

            if (_adsAdditionalParams.Count > 0)
            {
                foreach (var keyValue in _adsAdditionalParams)
                {
                    parameters.Add(keyValue.Key, keyValue.Value.Invoke());
                }
            }

            if (_adsRewardedAdditionalParams.Count > 0)
            {
                foreach (var keyValue in _adsRewardedAdditionalParams)
                {
                    parameters.Add(keyValue.Key, keyValue.Value.Invoke());
                }
            }

            if (!_isSendRewardedPotential)
            {
                return;
            }

            LogEvent(eventKey, parameters, _isSendAdsPotentialToFirebase ? _mainAnalyticsPlatforms :
                _mainAnalyticsPlatforms & ~AnalyticPlatforms.Firebase, true);
        }
        
        /// <summary>
        /// Sent to the main platforms without default parameters.
        /// </summary>
        public static void SendABTest(string test, string group)
        {
            var eventKey = "ab_test";
            var parameters = new Dictionary<string, object>();
            parameters.Add("test_name", test);
            parameters.Add("group_name", group);
            
            LogEvent(eventKey, parameters, true);
        }

        /// <summary>
        /// Splits every string value longer than PARAMETER_MAX_LENGTH into numbered keys. Example:
        /// key url holding 200 characters is removed and replaced by url_0 (95), url_1 (95) and
        /// url_2 (10). Keys are copied to a list first so the dictionary can change during the
        /// loop, and the new chunks are never revisited. Non-string values pass through unchanged,
        /// while an existing key such as url_0 makes Add throw.
        /// </summary>
        private static void FixParameters(Dictionary<string, object> parameters)
        {
            List<string> keys = parameters.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                if (parameters[keys[i]] is string stringParameter && stringParameter.Length > PARAMETER_MAX_LENGTH)
                {
                    var key = keys[i];
                    parameters.Remove(key);
                    var count = 0;
                    while (stringParameter.Length > 0)
                    {
                        string sPart = stringParameter.Substring(0, Mathf.Min(PARAMETER_MAX_LENGTH, stringParameter.Length));
                        parameters.Add($"{key}_{count++}", sPart);
                        stringParameter = stringParameter.Remove(0, sPart.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Same chunking as FixParameters, but returned as a list. An empty string yields an empty
        /// list, and a null string throws. Example: 200 characters with the default limit give
        /// pieces of 95, 95 and 10.
        /// </summary>
        public static List<string> TrimString(string s, int maxStringLength = PARAMETER_MAX_LENGTH)
        {
            List<string> ss = new List<string>();
            while (s.Length > 0)
            {
                string sPart;
                if (s.Length > maxStringLength)
                {
                    sPart = s.Substring(0, maxStringLength);
                }
                else
                {
                    sPart = s.Substring(0);
                }
                ss.Add(sPart);
                s = s.Remove(0, sPart.Length);
            }

            return ss;
        }
        
        /// <summary>
        /// Builds a readable, JSON-like string: keys and values are unquoted and written via
        /// ToString, and no space precedes the closing brace. Example: a:1 and b:null give "{ a: 1,
        /// b: null}", while null or empty input gives "{ }".
        /// </summary>
        public static string DictionaryToJsonString<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null || dictionary.Count == 0)
            {
                return "{ }";
            }
            
            StringBuilder builder = new StringBuilder("{ ");

            var lastPair = dictionary.Last().Key;
            
            foreach (var pair in dictionary)
            {
                builder.Append(pair.Key + ": ");

                if (pair.Value == null)
                {
                    builder.Append("null");
                }
                else
                {
                    builder.Append(pair.Value);
                }

                // The separator is omitted only for the key equal to the last enumerated key;
                // since dictionary keys are unique, only the final pair lacks a comma.
                if (!pair.Key.Equals(lastPair))
                {
                    builder.Append(", ");
                }
            }
            builder.Append("}");

            string result = builder.ToString();
            builder.Clear();
            return result;
        }
        
        /// <summary>
        /// Replays pooled events, then properties, then the pending user id, clearing each pool
        /// after its loop. Properties and the id go through the public setters, which now reach the
        /// adapters directly because _isInited is true. Every post-init LogEvent calls this, and it
        /// returns quickly once the pools are empty.
        /// </summary>
        private static void SendNotSent()
        {
            if (!_isInited)
            {
                return;
            }
            
            if (_eventsPool.Count > 0)
            {
                foreach (var eventParams in _eventsPool)
                {
                    SendEvent(eventParams.EventName, eventParams.Parameters, eventParams.AnalyticsEnum,
                        eventParams.IsIgnoreDefaultParams);
                }
                _eventsPool.Clear();
            }
            
            if (_notSetProperties.Count > 0)
            {
                foreach (var userProperty in _notSetProperties)
                {
                    SetUserProperty(userProperty.Name, userProperty.Property);
                }
                _notSetProperties.Clear();
            }

            if (!String.IsNullOrEmpty(_notSetUserId))
            {
                SetUserId(_notSetUserId);
                _notSetUserId = string.Empty;
            }
        }

        /// <summary>
        /// The terms, consent and tracking-permission events below skip default parameters and add
        /// session_id themselves, so is_paying_user is not attached.
        /// </summary>
        public static void TermsAndPrivacyShow()
        {
            var eventKey = "terms_and_privacy_show";
            var parameters = new Dictionary<string, object>();
            parameters.Add("session_id", SessionManager.SessionID);
            
            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, true);
        }

        public static void TermsAndPrivacyAction(string action)
        {
            var eventKey = "terms_and_privacy_action";
            var parameters = new Dictionary<string, object>();
            parameters.Add("session_id", SessionManager.SessionID);
            parameters.Add("action", action);
            
            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, true);
        }
        
        public static void ConsentStatus(string status)
        {
            var eventKey = "consent_status";
            var parameters = new Dictionary<string, object>();
            parameters.Add("session_id", SessionManager.SessionID);
            parameters.Add("status", status);
            
            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, true);
        }

        public static void ConsentShow()
        {
            var eventKey = "consent_show";
            var parameters = new Dictionary<string, object>();
            parameters.Add("session_id", SessionManager.SessionID);
            
            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, true);
        }

        public static void ConsentAction(bool adsAll, int countAllow)
        {
            var eventKey = "consent_action";
            var parameters = new Dictionary<string, object>();
            parameters.Add("session_id", SessionManager.SessionID);
            parameters.Add("ads_permissions", adsAll);
            parameters.Add("all_permissions", countAllow);
            
            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, true);
        }

        /// <summary>
        /// Always logs att_action; a granted result also logs att_allow right after it.
        /// </summary>
        public static void IDFAAction(bool isGranted)
        {
            var eventKey = "att_action";
            var parameters = new Dictionary<string, object>();
            parameters.Add("session_id", SessionManager.SessionID);
            parameters.Add("action", isGranted? "accepted" : "rejected");
            
            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, true);

            if (isGranted)
            {
                IDFAAllow();
            }
        }
        
        private static void IDFAAllow()
        {
            var eventKey = "att_allow";
            var parameters = new Dictionary<string, object>();
            parameters.Add("session_id", SessionManager.SessionID);
            
            LogEvent(eventKey, parameters, _mainAnalyticsPlatforms, true);
        }
        
        /// <summary>
        /// Unlike the consent events, this one keeps the default parameters.
        /// </summary>
        public static void SendNotificationPermissionAction(string action)
        {
            var eventKey = "push_action";
            var parameters = new Dictionary<string, object>();
            parameters.Add("action", action);
            
            LogEvent(eventKey, parameters, false);
        }

        /// <summary>
        /// Logged with default parameters to the main platforms.
        /// </summary>
        public static void SendResetProgress()
        {
            LogEvent("user_data_erase");
        }

        /// <summary>
        /// Forwarded to every registered adapter, whether or not it has finished initializing.
        /// </summary>
        public static void FogetMe()
        {
            foreach (var platform in _analyticsPlatforms.Values)
            {
                platform.FogetMe();
            }
        }

        /// <summary>
        /// Serves both as the event name and as the PlayerPrefs key that marks device info as
        /// already sent.
        /// </summary>
        private const string EVENT_KEY = "device_info";

        /// <summary>
        /// Runs before the class is first used. Once device_info has been recorded, it subscribes
        /// to nothing; otherwise it watches for low-memory warnings and queues SendDeviceAnalytics
        /// for the moment initialization completes.
        /// </summary>
        static AnalyticsManager()
        {
            if (PlayerPrefs.HasKey(EVENT_KEY))
            {
                return;
            }

            Application.lowMemory += OnLowMemory;
            OnInited += SendDeviceAnalytics;
        }

        private static bool _isLowRamDevice = false;
        /// <summary>
        /// Records a low-memory warning raised before device info is sent, and unsubscribes after
        /// the first one.
        /// </summary>
        private static void OnLowMemory()
        {
            _isLowRamDevice = true;
            Application.lowMemory -= OnLowMemory;
        }
        
        /// <summary>
        /// Unsubscribes itself first so it runs once per process, then logs device specs to
        /// Firebase only through LogOnce. If no Firebase adapter is registered, the key is still
        /// written and nothing is sent.
        /// </summary>
        private static void SendDeviceAnalytics()
        {
            OnInited -= SendDeviceAnalytics;
            Application.lowMemory -= OnLowMemory;
            
            var parameters = new Dictionary<string, object>
            {
                ["session_id"] = SessionManager.SessionID,
                ["architecture"] = Architecture(),
                ["processor"] = SystemInfo.processorType,
                ["model"] = SystemInfo.deviceModel,
                ["systemVersion"] = SystemInfo.operatingSystem,
                ["width"] = Screen.width,
                ["height"] = Screen.height,
                ["dpi"] = Screen.dpi,
                ["ram"] = SystemInfo.systemMemorySize,
                ["freeDiskStorage"] = GetFreeDiskStorage(),
                ["isLowRamDevice"] = _isLowRamDevice,
                ["lowPowerMode"] = IsLowPowerMode(),
                ["graphicsSize"] = SystemInfo.graphicsMemorySize,
                ["graphicsType"] = SystemInfo.graphicsDeviceType.ToString()
            };
            
            LogOnce(EVENT_KEY, EVENT_KEY, parameters,  AnalyticPlatforms.Firebase, true);
        }

        /// <summary>
        /// Picks ARM when the processor description contains "ARM" in any case, and the x86 family
        /// otherwise. The bit width comes from the running process, not the hardware.
        /// </summary>
        private static string Architecture()
        {
            if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(SystemInfo.processorType,
                    "ARM", CompareOptions.IgnoreCase) >= 0)
            {
                return Environment.Is64BitProcess ? "ARM64" : "ARM";
            }
            else
            {
                return Environment.Is64BitProcess ? "x86_64" : "x86";
            }
        }

        private static long GetFreeDiskStorage()
        {
            return -1;
        }

        private static bool IsLowPowerMode()
        {
            return false;
        }
        
        /// <summary>
        /// Both overloads use Dictionary.Add, so registering a flag twice throws. Call them after
        /// PreInitialize, which clears the table, and before Initialize so that the adapter is
        /// counted.
        /// </summary>
        internal static void AddPlatform<T>(AnalyticPlatforms platform) where T : IAnalyticsPlatform => _analyticsPlatforms.Add(platform, Activator.CreateInstance<T>());
        internal static void AddPlatform(AnalyticPlatforms platform, IAnalyticsPlatform platformObj) => _analyticsPlatforms.Add(platform, platformObj);
    }
}
