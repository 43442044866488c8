using System;
using System.Collections.Generic;
using NorroVel.Ads;
using NorroVel.Analytics.Tools;
using NorroVel.Store;
using NorroVel.Session;

namespace NorroVel.Analytics
{
    /// <summary>
    /// Firebase back end. Ad impressions are built here, and long string values are split before
    /// LogEvent.
    /// </summary>
    public class FirebaseAnalyticsPlatform : IAnalyticsPlatform
    {
        /// <summary>
        /// Longest string value sent in one parameter. Longer strings are split into numbered
        /// parts.
        /// </summary>
        private const int MaxParamLength = 100;

        public bool IsInitialized => true;

        public void Initialize(Action onInitCallback)
        {
            onInitCallback?.Invoke();
        }

        public void LogEvent(string eventKey, Dictionary<string, object> parameters = null)
        {
        }

        public void SendPurchaseEvent(StoreProduct storeProduct, Dictionary<string, object> additionalParams = null)
        {
        }

        public void SendAdRewardedImpression(IAdInfo adInfo, string placement, Dictionary<string, object> additionalParams = null)
        {
            var parameters = new Dictionary<string, object>
            {
                {"session_id", SessionManager.SessionID},
                {"networkName", adInfo.NetworkName},
                {"networkPlacement", adInfo.NetworkPlacement},
                {"creativeId", adInfo.CreativeIdentifier},
                {"revenue", adInfo.Revenue},
                {"placement", placement},
                {"test_name", adInfo.AbTestName},
                {"mediator", adInfo.Platform}
            };

            // Ad-supplied custom parameters never overwrite the built-in keys. Colliding keys are
            // silently dropped.
            if (adInfo.CustomAnalyticsParameters?.Count > 0)
            {
                foreach (var par in adInfo.CustomAnalyticsParameters)
                {
                    if(!parameters.ContainsKey(par.Key)) parameters.Add(par.Key, par.Value);
                }
            }
            
            // Unlike the custom parameters, additionalParams are added with Add, so a key that is
            // already present throws.
            if (additionalParams?.Count > 0)
            {
                foreach (var par in additionalParams)
                {
                    parameters.Add(par.Key, par.Value);
                }
            }

            // Runs after every merge so that added values are split too. For example, a
            // 250-character "placement" becomes placement_0 (100), placement_1 (100) and
            // placement_2 (50).
            AnalyticsTools.ValidateParametersLength(parameters, MaxParamLength);

            LogEvent("ads_rewarded_impression", parameters);
        }

        public void SendAdInterstitialImpression(IAdInfo adInfo, string placement , Dictionary<string, object> additionalParams = null)
        {
            var parameters = new Dictionary<string, object>
            {
                {"session_id", SessionManager.SessionID},
                {"networkName", adInfo.NetworkName},
                {"networkPlacement", adInfo.NetworkPlacement},
                {"creativeId", adInfo.CreativeIdentifier},
                {"revenue", adInfo.Revenue},
                {"placement", placement},
                {"test_name", adInfo.AbTestName},
                {"mediator", adInfo.Platform}
            };

            if (adInfo.CustomAnalyticsParameters?.Count > 0)
            {
                foreach (var par in adInfo.CustomAnalyticsParameters)
                {
                    if(!parameters.ContainsKey(par.Key)) parameters.Add(par.Key, par.Value);
                }
            }
            
            if (additionalParams?.Count > 0)
            {
                foreach (var par in additionalParams)
                {
                    parameters.Add(par.Key, par.Value);
                }
            }

            AnalyticsTools.ValidateParametersLength(parameters, MaxParamLength);

            LogEvent("ads_interstitial_impression", parameters);
        }

        public void SendAdBannerImpression(IAdInfo adInfo, Dictionary<string, object> additionalParams = null)
        {
            // Banners carry no placement, so "placement" is sent as an empty string.
            var parameters = new Dictionary<string, object>
            {
                {"session_id", SessionManager.SessionID},
                {"networkName", adInfo.NetworkName},
                {"networkPlacement", adInfo.NetworkPlacement},
                {"creativeId", adInfo.CreativeIdentifier},
                {"revenue", adInfo.Revenue},
                {"placement", ""},
                {"test_name", adInfo.AbTestName},
                {"mediator", adInfo.Platform}
            };

            if (adInfo.CustomAnalyticsParameters?.Count > 0)
            {
                foreach (var par in adInfo.CustomAnalyticsParameters)
                {
                    if(!parameters.ContainsKey(par.Key)) parameters.Add(par.Key, par.Value);
                }
            }
            
            if (additionalParams?.Count > 0)
            {
                foreach (var par in additionalParams)
                {
                    parameters.Add(par.Key, par.Value);
                }
            }

            AnalyticsTools.ValidateParametersLength(parameters, MaxParamLength);

            LogEvent("ads_banner_impression", parameters);
        }
        
        public void SetUserProperty(string name, string property)
        {
        }

        public void SetUserId(string id)
        {
        }

        public void FogetMe()
        {
        }
    }
}
