using System;
using System.Collections.Generic;
using NorroVel.Ads;
using NorroVel.Session;
using NorroVel.Store;
using Newtonsoft.Json;
using UnityEngine;

namespace NorroVel.Analytics
{
    /// <summary>
    /// Adjust back end. Only SendPurchaseEvent builds a payload here, and it hands that payload to
    /// LogEvent.
    /// </summary>
    public class AdjustAnalyticsPlatform : IAnalyticsPlatform
    {
        private bool _revenuePrecisionEnabled;

        private static Dictionary<string, string> _tokens = new();

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Stores the caller's dictionary reference, not a copy, so later changes the caller makes
        /// to it are seen by GetTokenByName.
        /// </summary>
        public static void SetTokens(Dictionary<string, string> tokens)
        {
            _tokens = tokens;
        }

        public void Initialize(Action onInitCallback)
        {
            var token = string.Empty;
            token = "0";
            // The AdjustKeys asset must be in a Resources folder under exactly this name. If it is
            // missing this throws, and onInitCallback is not invoked.
            var adjustKeys = Resources.Load<AdjustKeys>("AdjustKeys");
            if (adjustKeys == null)
            {
                throw new Exception("No Adjust keys found. Need to create AdjustKeys in root resources");
            }

            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("No Adjust appToken set this platform");
            }
            
            // IsInitialized becomes true only after both checks pass, so a failed Initialize
            // leaves it false.
            IsInitialized = true;

            onInitCallback?.Invoke();
        }

        public void LogEvent(string eventKey, Dictionary<string, object> parameters = null)
        {
        }

        /// <summary>
        /// An unknown event name yields an empty string rather than throwing.
        /// </summary>
        private string GetTokenByName(string eventName)
        {
            if (!_tokens.ContainsKey(eventName)) return string.Empty;

            return _tokens[eventName];
        }

        public void SendPurchaseEvent(StoreProduct storeProduct, Dictionary<string, object> additionalParams = null)
        {
            // The last sink is filled with this product's price and currency before the branch, so
            // both the subscription and purchase paths see the updated values.
            var sink = StoreManager.GetLastSink();
            sink.Amount = storeProduct.ProductMetadata.localizedPrice;
            sink.Currency = storeProduct.ProductMetadata.isoCurrencyCode;

            // Subscriptions go out as "subscription_event" and everything else as "purchase", and
            // the two use different key sets ("product_id" against "content_id", for example).
            if (storeProduct.ProductDefinition.type == StoreProductType.Subscription)
            {
                var subscriptionParams = new Dictionary<string, object>
                {
                    {"session_id", SessionManager.SessionID},
                    {"currency", storeProduct.ProductMetadata.isoCurrencyCode},
                    {"revenue", (double) storeProduct.ProductMetadata.localizedPrice},
                    {"product_id", storeProduct.ProductDefinition.storeSpecificId},
                    {"transaction_id", storeProduct.TransactionId},
                    {"purchase_date", storeProduct.PurchaseDate?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? ""},
                    {"placement", StoreManager.GetLastPlacement()}
                };

                // Dictionary.Add throws if additionalParams repeats a built-in key such as
                // "placement" or "revenue".
                if (additionalParams?.Count > 0)
                {
                    foreach (var par in additionalParams)
                    {
                        subscriptionParams.Add(par.Key, par.Value);
                    }
                }

                LogEvent("subscription_event", subscriptionParams);
            }
            else
            {
                var parameters = new Dictionary<string, object>
                {
                    {"session_id", SessionManager.SessionID},
                    {"placement", StoreManager.GetLastPlacement()},
                    {"revenue", (double) storeProduct.ProductMetadata.localizedPrice},
                    {"currency", storeProduct.ProductMetadata.isoCurrencyCode},
                    {"content_id", storeProduct.ProductDefinition.storeSpecificId},
                    {"order_id", storeProduct.TransactionId},
                    {"content_type", storeProduct.ProductDefinition.type.ToString()},
                    {"receipt_id", storeProduct.PurchaseToken},
                    {"sink", sink.ToString()},
                    {"source", JsonConvert.SerializeObject(StoreManager.GetLastSources())}
                };

                // As above, any key already set in parameters makes Add throw.
                if (additionalParams?.Count > 0)
                {
                    foreach (var par in additionalParams)
                    {
                        parameters.Add(par.Key, par.Value);
                    }
                }

                LogEvent("purchase", parameters);
            }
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

        public string GetUserId()
        {
            return string.Empty;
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
