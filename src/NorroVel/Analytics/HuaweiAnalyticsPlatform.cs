using System;
using System.Collections.Generic;
using NorroVel.Ads;
using NorroVel.Store;
using UnityEngine;

namespace NorroVel.Analytics
{
    /// <summary>
    /// Huawei back end. IsInitialized is set before the callback runs.
    /// </summary>
    public class HuaweiAnalyticsPlatform : IAnalyticsPlatform
    {
        public bool IsInitialized { get; private set; }

        public void Initialize(Action onInitCallback)
        {

            IsInitialized = true;
            onInitCallback?.Invoke();
        }

        public void LogEvent(string eventKey, Dictionary<string, object> parameters = null)
        {
        }

        public void SendPurchaseEvent(StoreProduct storeProduct, Dictionary<string, object> additionalParams = null)
        {
        }

        public void SendAdRewardedImpression(IAdInfo adInfo, string placement,  Dictionary<string, object> additionalParams = null)
        {
        }

        public void SendAdInterstitialImpression(IAdInfo adInfo, string placement,  Dictionary<string, object> additionalParams = null)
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
