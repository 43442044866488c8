using System;
using System.Collections.Generic;
using NorroVel.Ads;
using NorroVel.Store;
using UnityEngine.Analytics;

namespace NorroVel.Analytics
{
    /// <summary>
    /// Unity Analytics back end. It is the only one shown whose LogEvent sends anything.
    /// </summary>
    public class UnityAnalyticsPlatform : IAnalyticsPlatform
    {
        public bool IsInitialized { get; private set; }

        public void Initialize(Action onInitCallback)
        {
            IsInitialized = true;
            onInitCallback?.Invoke();
        }

        public void LogEvent(string eventKey, Dictionary<string, object> parameters = null)
        {
            // Written to the local log first, so the entry appears even if CustomEvent fails.
            AnalyticsManager.WriteToLog(eventKey, parameters, " [UnityEvent]");
            UnityEngine.Analytics.Analytics.CustomEvent(eventKey, parameters);
        }

        public void SendPurchaseEvent(StoreProduct storeProduct, Dictionary<string, object> additionalParams = null)
        {
        }

        public void SendAdRewardedImpression(IAdInfo adInfo, string placement, Dictionary<string, object> additionalParams = null)
        {
        }

        public void SendAdInterstitialImpression(IAdInfo adInfo, string placement, Dictionary<string, object> additionalParams = null)
        {
        }

        public void SendAdBannerImpression(IAdInfo adInfo, Dictionary<string, object> additionalParams = null)
        {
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
