/*
 * Contract for one analytics backend. It initializes with a completion callback, logs named events
 * with optional parameter dictionaries, reports purchases and ad impressions, and sets user
 * properties and a user id, along with FogetMe.
 */
using System;
using System.Collections.Generic;
using NorroVel.Ads;
using NorroVel.Store;

namespace NorroVel.Analytics
{
    public interface IAnalyticsPlatform
    {
        public bool IsInitialized { get; }
        
        void Initialize(Action onInitCallback);
        
        void LogEvent(
            string eventKey,
            Dictionary<string, object> parameters = null
            );

        void SendPurchaseEvent(StoreProduct storeProduct, Dictionary<string, object> additionalParams = null);

        /// <summary>
        /// Rewarded and interstitial impressions take a placement, but the banner variant does not.
        /// </summary>
        void SendAdRewardedImpression(
            IAdInfo adInfo, 
            string placement, 
            Dictionary<string, object> additionalParams = null);

        void SendAdInterstitialImpression(
            IAdInfo adInfo, 
            string placement, 
            Dictionary<string, object> additionalParams = null);

        void SendAdBannerImpression(
            IAdInfo adInfo, 
            Dictionary<string, object> additionalParams = null);
        
        void SetUserProperty(string name, string property);

        void SetUserId(string id);

        void FogetMe();
    }
}
