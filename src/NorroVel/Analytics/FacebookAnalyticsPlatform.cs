using System;
using System.Collections.Generic;
using NorroVel.Ads;
using NorroVel.Store;

namespace NorroVel.Analytics
{
    /// <summary>
    /// Facebook back end. IsInitialized is always true.
    /// </summary>
    public class FacebookAnalyticsPlatform : IAnalyticsPlatform
    {
        private Action _onInitCallback;

        public bool IsInitialized => true;

        /// <summary>
        /// The callback runs before InitFB, so callers proceed without waiting for it.
        /// </summary>
        public void Initialize(Action onInitCallback)
        {
            onInitCallback?.Invoke();

            InitFB();
        }

        private void InitFB()
        {
        }

        public void LogEvent(string eventKey, Dictionary<string, object> parameters = null)
        {
        }

        public void SendPurchaseEvent(StoreProduct storeProduct,  Dictionary<string, object> additionalParams = null)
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
