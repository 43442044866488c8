/*
 * Wraps an IIapPlatform and turns its raw callbacks into the app's purchase flow. The constructor
 * gathers the no-ads product IDs and the first subscription ID from the builders, then subscribes
 * to every platform event. BuyProduct and RestorePurchases set CurrentPurchaseProcess and the
 * buying flag before handing off to the platform, and the platform answers through
 * OnPurchaseSuccessHandler or OnPurchaseFailedHandler. OnProductFetchedHandler refreshes the price
 * caches in memory and in PlayerPrefs, then brings the stored no-ads and subscription flags into
 * line with the platform. The stored flags let IsNoAds and IsSubscribed answer before
 * initialization, and subclasses add per-product behaviour through OnSuccessPurchaseCustomProduct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NorroVel.Analytics;
using NorroVel.Tools;
using NorroVel.Tools.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace NorroVel.Store
{
    public abstract class ABaseIapController
    {
        public event Action OnInitializeSuccess;
        public event Action<StoreInitializationFailureReason> OnInitializationFailed;
        public event Action<PurchaseResultType, StoreProduct, PurchaseFailureReason> OnPurchaseProductFailed;
        public event Action<PurchaseResultType, StoreProduct> OnPurchaseProductSuccess;
        public event Action<bool> OnRestoreEnded;
        public event Action OnProductFetched;
        public event Action<bool> OnSubscriptionChanged;
        /// <summary>
        /// A public delegate field rather than an event, so any holder can invoke it or replace the
        /// whole subscriber list with plain assignment.
        /// </summary>
        public Action<bool> OnNoAdsChanged;
        
        #region Properties
        /// <summary>
        /// Every state query and store command goes through this; it is assigned once, in the
        /// constructor.
        /// </summary>
        protected IIapPlatform _iapPlatform;
        
        protected readonly List<StoreProductBuilder> _storeProductBuilders;

        /// <summary>
        /// Holds the IDs of builders tagged ProductFunctionType.NoAds; once initialized, owning any
        /// active one means no ads, and an empty set means IsNoAds is false.
        /// </summary>
        protected readonly HashSet<string> _noAdsProducts = new HashSet<string>();
        
        /// <summary>
        /// Holds the ID of the first Subscription builder only; it stays null when there is none,
        /// which makes HasSubscription return false.
        /// </summary>
        protected readonly string _subscriptionId;

        /// <summary>
        /// Set when a purchase or restore is handed to the platform, and cleared by the success
        /// handler, the failure handler or a failed restore.
        /// </summary>
        protected bool _currentBuyingProcess;
        
        /// <summary>
        /// Cached result of HasSubscription: while _checkSubscription is true, _hasSubscription is
        /// returned without asking the platform for the expiration date again.
        /// </summary>
        protected DateTime _currentSubExpirationTime;
        protected bool _checkSubscription;
        protected bool _hasSubscription;

        /// <summary>
        /// Format strings for PlayerPrefs keys; a product "gems" is stored under "last_price_gems"
        /// and "last_price_num_gems".
        /// </summary>
        protected const string LAST_PRICE_PREFS_KEY = "last_price_{0}";
        protected const string LAST_PRICE_NUM_PREFS_KEY = "last_price_num_{0}";

        /// <summary>
        /// In-memory price caches filled by OnProductFetchedHandler; the price getters look here
        /// before PlayerPrefs.
        /// </summary>
        protected readonly Dictionary<string, string> _costs = new Dictionary<string, string>();
        protected readonly Dictionary<string, float> _costNums = new Dictionary<string, float>();
        
        public bool IsInitialized => _iapPlatform.IsInitialized;
        /// <summary>
        /// Before initialization this returns the persisted flag; after it, true only if some
        /// no-ads product is active on the platform.
        /// </summary>
        public virtual bool IsNoAds
        {
            get
            {
                if (!IsInitialized)
                {
                    return LocalNoAds;
                }

                return _noAdsProducts.Any(p => _iapPlatform.IsActive(p));
            }
        }
        /// <summary>
        /// After initialization this goes through HasSubscription, so reading it can refresh the
        /// cache and raise OnSubscriptionChanged.
        /// </summary>
        public virtual bool IsSubscribed
        {
            get
            {
                if (!IsInitialized)
                {
                    return LocalSubscription;
                }

                return HasSubscription();
            }
        }
        public bool IsBuyingProcess => _currentBuyingProcess;
        /// <summary>
        /// Persisted under fixed PlayerPrefs keys; the handlers call PlayerPrefs.Save after writing
        /// so the value reaches disk.
        /// </summary>
        protected bool LocalNoAds
        {
            get => PlayerPrefsExtensions.GetBool("purchase_no_ads");
            set => PlayerPrefsExtensions.SetBool("purchase_no_ads", value);    
        }
        protected bool LocalSubscription
        {
            get => PlayerPrefsExtensions.GetBool("purchase_subscription");
            set => PlayerPrefsExtensions.SetBool("purchase_subscription", value);    
        }
        
        /// <summary>
        /// purchase_process during a user purchase, recovery_process otherwise; it tags the success
        /// and failure events and gates analytics, and it keeps its last value after the purchase
        /// ends.
        /// </summary>
        protected PurchaseResultType CurrentPurchaseProcess { get; set; }
        #endregion

        /// <summary>
        /// Context of the latest BuyProduct call, overwritten on every call, so only one purchase
        /// context exists at a time; RestorePurchases clears only the callback.
        /// </summary>
        protected Action<bool> _localBoughtCallback;
        protected string _lastPlacement;
        protected BuyProductSource[] _lastSources;
        protected BuyProductSink _lastSink;

        /// <summary>
        /// The builder list reference is kept as passed and later handed to the platform on every
        /// Initialize.
        /// </summary>
        public ABaseIapController(IIapPlatform platform, List<StoreProductBuilder> newStoreProductBuilders)
        {
            _iapPlatform = platform;
            CurrentPurchaseProcess = PurchaseResultType.recovery_process;
            
            _storeProductBuilders = newStoreProductBuilders;
            
            var noAdsProducts = _storeProductBuilders.FindAll(productType =>
                productType.ProductFuncType == ProductFunctionType.NoAds);
            if (noAdsProducts.Count > 0)
            {
                for (int i = 0; i < noAdsProducts.Count; i++)
                    _noAdsProducts.Add(noAdsProducts[i].Id);
            }
            
            StoreProductBuilder tempProductBuilder;
            tempProductBuilder = _storeProductBuilders.FirstOrDefault(p => p.ProductType == StoreProductType.Subscription);
            if (tempProductBuilder != null)
                _subscriptionId = tempProductBuilder.Id;

            // The handlers run in the platform's calling context; the lambdas only relay, apart
            // from the retry and restore cases below.
            _iapPlatform.OnInitializeSuccess += () =>
            {
                OnInitializeSuccess?.Invoke();
            };
            _iapPlatform.OnInitializationFailed += failedReason =>
            {
                OnInitializationFailed?.Invoke(failedReason);
                // Each initialization failure schedules another Initialize through MainTimer 60
                // seconds later, under a fixed key, so failures keep retrying.
                MainTimer.Subscribe(RE_INITIALIZE_MODULE, Initialize,
                    DateTime.Now.AddSeconds(60));
            };
            
            _iapPlatform.OnPurchaseProductSuccess += OnPurchaseSuccessHandler;
            _iapPlatform.OnPurchaseProductFailed += OnPurchaseFailedHandler;
            // Only a failed restore clears the buying flag here; on success the flag is left as
            // is.
            _iapPlatform.OnRestoreEnded += success =>
            {
                if (!success)
                {
                    _currentBuyingProcess = false;
                }
                OnRestoreEnded?.Invoke(success);
            };
            _iapPlatform.OnProductFetched += OnProductFetchedHandler;
        }

        public void Initialize()
        {
            InternalInit();
        }

        /// <summary>
        /// Drops a negative cached subscription result so the next IsSubscribed asks the platform
        /// again; a positive cached result survives reinitialization.
        /// </summary>
        protected virtual void InternalInit()
        {
            if (_checkSubscription && !_hasSubscription)
            {
                _checkSubscription = false;
            }

            _iapPlatform.Initialize(_storeProductBuilders);
        }

        /// <summary>
        /// The placement, sources, sink and callback are stored before the initialization check, so
        /// even the immediate failure path reports this call's context.
        /// </summary>
        public virtual void BuyProduct(string productId, string placement, BuyProductSink sink, BuyProductSource[] sources, Action<bool> onBought = null)
        {
            _localBoughtCallback = onBought;
            // A null or empty placement is recorded as "none".
            _lastPlacement = string.IsNullOrEmpty(placement) ? "none" : placement;
            _lastSources = sources;
            _lastSink = sink;
            
            // Without initialization the purchase fails at once with PurchasingUnavailable and
            // onBought(false), and the platform is never called.
            if (!IsInitialized)
            {
                OnPurchaseFailedHandler(GetProductInfo(productId), PurchaseFailureReason.PurchasingUnavailable);
                return;
            }

            _currentBuyingProcess = true;
            CurrentPurchaseProcess = PurchaseResultType.purchase_process;

            _iapPlatform.BuyProduct(productId);
        }

        /// <summary>
        /// The subscription cache is cleared even when the method returns early because the
        /// platform isn't initialized.
        /// </summary>
        public virtual void RestorePurchases()
        {
            _checkSubscription = false;
            
            if (!IsInitialized)
                return;

            // Cleared so products that arrive during the restore don't invoke the callback of an
            // earlier BuyProduct.
            _localBoughtCallback = null;

            _currentBuyingProcess = true;
            CurrentPurchaseProcess = PurchaseResultType.recovery_process;
            _iapPlatform.RestorePurchases();
        }

        public virtual void AddAdditionalProducts(List<StoreProductBuilder> newStoreProductBuilders)
        {
            _iapPlatform.AddAdditionalProducts(newStoreProductBuilders);
        }

        /// <summary>
        /// Exceptions from the platform are swallowed; with no platform result, a product built
        /// from the matching builder's defaults is returned instead.
        /// </summary>
        public virtual StoreProduct GetProductInfo(string productId)
        {
            StoreProduct storeProduct = default;
            try
            {
                storeProduct = _iapPlatform.GetProductInfo(productId);
            }
            catch (Exception e)
            {
                //ignore empty products
            }

            if (storeProduct != null)
                return storeProduct;

            return new StoreProduct(_storeProductBuilders.Find(p => p.Id == productId));
        }

        /// <summary>
        /// Looks up the price in order: memory cache, saved PlayerPrefs string, live platform
        /// metadata, then "$" plus the builder's DefaultPrice (4.99 gives "$4.99"). An unknown ID
        /// or a null or empty ID gives an empty string.
        /// </summary>
        public virtual string GetPriceString(string productId)
        {
            if (string.IsNullOrEmpty(productId))
                return string.Empty;
            
            if (_costs.ContainsKey(productId))
                return _costs[productId];
            
            string priceKey = string.Format(LAST_PRICE_PREFS_KEY, productId);
            if (PlayerPrefs.HasKey(priceKey))
            {
                return PlayerPrefs.GetString(priceKey);
            }
            
            if (IsInitialized) 
                return GetProductInfo(productId).ProductMetadata.priceString;

            StoreProductBuilder builder = _storeProductBuilders.FirstOrDefault(p => p.Id == productId);
            if (builder == null)
                return string.Empty;
            
            return "$" + builder.DefaultPrice;
        }
        
        /// <summary>
        /// Follows the same order as GetPriceString for the numeric price; an empty ID or an
        /// unknown builder gives null.
        /// </summary>
        public virtual float? GetPriceNum(string productId)
        {
            if (string.IsNullOrEmpty(productId))
                return null;
            
            if (_costNums.ContainsKey(productId))
                return _costNums[productId];
            
            string priceKeyNum = string.Format(LAST_PRICE_NUM_PREFS_KEY, productId);
            if (PlayerPrefs.HasKey(priceKeyNum))
            {
                return PlayerPrefs.GetFloat(priceKeyNum);
            }
            if (IsInitialized)
                return (float) GetProductInfo(productId).ProductMetadata.localizedPrice;

            return GetDefaultPriceNum(productId);
        }

        public virtual float? GetDefaultPriceNum(string productId)
        {
            StoreProductBuilder builder = _storeProductBuilders.FirstOrDefault(p => p.Id == productId);
            if (builder == null)
                return null;
            
            return builder.DefaultPrice;
        }

        /// <summary>
        /// The buying flag is cleared before any listener runs, so listeners already see
        /// IsBuyingProcess as false.
        /// </summary>
        protected virtual void OnPurchaseSuccessHandler(StoreProduct product)
        {
            void OnSuccess()
            {
                if (_noAdsProducts.Contains(product.ProductDefinition.id))
                {
                    bool currentNoAds = LocalNoAds;
                    LocalNoAds = true;
                    if (!currentNoAds || CurrentPurchaseProcess == PurchaseResultType.recovery_process)
                    {
                        OnNoAdsChanged?.Invoke(true);
                    }
                    PlayerPrefs.Save();
                }
                if (_subscriptionId == product.ProductDefinition.id)
                {
                    bool currentSub = LocalSubscription;
                    LocalSubscription = true;
                    if (!currentSub || CurrentPurchaseProcess == PurchaseResultType.recovery_process)
                    {
                        OnSubscriptionChanged?.Invoke(true);
                    }
                    PlayerPrefs.Save();
                }
                
                OnSuccessPurchaseCustomProduct(product);

                // Only real purchases reach analytics; products restored in recovery mode are
                // announced but not reported.
                if (CurrentPurchaseProcess == PurchaseResultType.purchase_process)
                    AnalyticsManager.SendPurchase(product);
                OnPurchaseProductSuccess?.Invoke(CurrentPurchaseProcess, product);
                
                _localBoughtCallback?.Invoke(true);
            }
            
            _currentBuyingProcess = false;
            OnSuccess();
        }

        /// <summary>
        /// Also invalidates the subscription cache, and reports the failure under whichever process
        /// mode is current.
        /// </summary>
        protected virtual void OnPurchaseFailedHandler(StoreProduct product, PurchaseFailureReason failureReason)
        {
            _checkSubscription = false;
            _currentBuyingProcess = false;
            OnPurchaseProductFailed?.Invoke(CurrentPurchaseProcess, product, failureReason);
            _localBoughtCallback?.Invoke(false);
        }

        /// <summary>
        /// Does nothing until the platform reports initialization. Prices are cached and saved per
        /// product, then the live no-ads and subscription states are written over the stored flags,
        /// firing change events only where they differ.
        /// </summary>
        protected virtual void OnProductFetchedHandler()
        {
            if (!IsInitialized)
                return;
            
            List<StoreProduct> allProducts = _iapPlatform.GetAllProducts();
            for (int i = 0; i < allProducts.Count; i++)
            {
                string productId = allProducts[i].ProductDefinition.id;
                string priceString = allProducts[i].ProductMetadata.priceString;
                
                // Matches a bare number such as "4.99" or "12", which then gets a "$" prefix;
                // "€4,99" doesn't match and is kept as is.
                string pattern = @"^\d+(\.\d+)?$"; 
                Regex regex = new Regex(pattern);

                // If anything throws for a product, for example a null price string in IsMatch,
                // that product is skipped and nothing is saved for it.
                try
                {
                    if (regex.IsMatch(priceString))
                    {
                        priceString = "$" + priceString;
                    }

                    _costs[productId] = priceString;
                    _costNums[productId] = (float) allProducts[i].ProductMetadata.localizedPrice;
                }
                catch (Exception e)
                {
                    continue;
                }

                // Saving the last known price lets GetPriceString and GetPriceNum answer on a
                // later launch before the store connects.
                PlayerPrefs.SetString(string.Format(LAST_PRICE_PREFS_KEY, productId), priceString);
                PlayerPrefs.SetFloat(string.Format(LAST_PRICE_NUM_PREFS_KEY, productId), _costNums[productId]);
            }

            // IsNoAds is read after initialization here, so it reflects the platform and not the
            // stored flag.
            bool newNoAds = IsNoAds;
            bool noAdsUpdate = !Equals(LocalNoAds, newNoAds);
            
            LocalNoAds = newNoAds;
            if (noAdsUpdate)
            {
                OnNoAdsChanged?.Invoke(newNoAds);
            }

            // The stored flag is compared with the live value, and OnSubscriptionChanged fires
            // with the new state when they differ.
            bool isSubscribed = IsSubscribed;
            bool subscriptionUpdate = !Equals(LocalSubscription, isSubscribed);
            
            LocalSubscription = isSubscribed;
            if (subscriptionUpdate)
            {
                OnSubscriptionChanged?.Invoke(isSubscribed);
            }
            
            PlayerPrefs.Save();
            
            OnProductFetched?.Invoke();
        }

        /// <summary>
        /// Reads the expiration date only when the cache is invalid; an expiry equal to the current
        /// UTC time still counts as subscribed, so DateTime.MaxValue gives true and
        /// DateTime.MinValue gives false.
        /// </summary>
        protected virtual bool HasSubscription()
        {
            if (string.IsNullOrEmpty(_subscriptionId))
                return false;
            
            if (!_checkSubscription)
            {
                _currentSubExpirationTime = _iapPlatform.GetExpirationDate(_subscriptionId);
                
                bool oldHasSubscription = _hasSubscription; 
                // The comparison uses UTC, so GetExpirationDate is compared as UTC time.
                _hasSubscription = _currentSubExpirationTime >= DateTime.UtcNow;
                _checkSubscription = true;

                if (oldHasSubscription != _hasSubscription)
                {
                    OnSubscriptionChanged?.Invoke(_hasSubscription);
                }
            }
            
            return _hasSubscription;
        }

        /// <summary>
        /// Expose the context recorded by the most recent BuyProduct call.
        /// </summary>
        public string GetLastPlacement() => _lastPlacement;
        public BuyProductSink GetLastSink() => _lastSink;
        public BuyProductSource[] GetLastSources() => _lastSources;

        #region Custom callbacks

        /// <summary>
        /// Called in the success handler after the no-ads and subscription flags are updated, and
        /// before analytics, the success event and the local callback.
        /// </summary>
        protected abstract void OnSuccessPurchaseCustomProduct(StoreProduct product);

        #endregion
        
        #region Text Constants

        /// <summary>
        /// Timer key for the initialization retry, so retries share one MainTimer subscription
        /// name.
        /// </summary>
        protected const string RE_INITIALIZE_MODULE = "reinitialize_maintimer_key";

        #endregion
    }
}
