/*
 * Static front for in-app purchases that wraps one ABaseIapController. Initialize stores the
 * controller, forwards each of its events to a static event of this class, and only then starts
 * the controller, so results raised during startup already reach subscribers. Every other call
 * passes straight to the controller. Before Initialize, the state properties return false, while
 * IsBuyingProcess and the action methods throw NullReferenceException.
 */
using System;
using System.Collections.Generic;

namespace NorroVel.Store
{
    public static class StoreManager
    {
        private static ABaseIapController _controller;
        
        public static event Action OnInitializeSuccess;
        public static event Action<StoreInitializationFailureReason> OnInitializationFailed;
        public static event Action<PurchaseResultType, StoreProduct, PurchaseFailureReason> OnPurchaseProductFailed;
        public static event Action<PurchaseResultType, StoreProduct> OnPurchaseProductSuccess;
        public static event Action<bool> OnRestoreEnded;

        /// <summary>
        /// Raised when the controller's OnProductFetched fires.
        /// </summary>
        public static event Action OnAdditionalProductFetched;
        public static event Action<bool> OnNoAdsChanged;
        public static event Action<bool> OnSubscriptionChanged;


        
        public static bool IsInitialized => _controller?.IsInitialized ?? false;

        public static bool IsNoAds => _controller?.IsNoAds ?? false;

        public static bool IsSubscribed => _controller?.IsSubscribed ?? false;

        /// <summary>
        /// Unlike the properties above, this one has no null fallback.
        /// </summary>
        public static bool IsBuyingProcess => _controller.IsBuyingProcess;

        public static T GetController<T> () where T: ABaseIapController
        {
            // Returns null both when no controller is set and when the controller is of another
            // type.
            if (_controller is T purchasingController)
                return purchasingController;
            else
                return null;
        }

        public static IIapPlatform Platform => _platform;
        
        /// <summary>
        /// Created once with the class and not tied to the controller; nothing in this class
        /// replaces it.
        /// </summary>
        static IIapPlatform _platform = new MockupIapPlatform();

        public static void Initialize(ABaseIapController controller)
        {
            // Calling Initialize again swaps the controller but leaves the forwarding handlers
            // attached to the old one, which can still raise these events.
            _controller = controller;

            // Forwarding through lambdas lets callers subscribe to StoreManager before or after
            // Initialize without referencing the controller.
            _controller.OnInitializeSuccess += () =>
            {
                OnInitializeSuccess?.Invoke();
            };

            _controller.OnInitializationFailed += (reason) =>
            {
                OnInitializationFailed?.Invoke(reason);
            };

            _controller.OnPurchaseProductSuccess += (type, product) =>
            {
               OnPurchaseProductSuccess?.Invoke(type, product);
            };
            
            _controller.OnPurchaseProductFailed += (type, product, arg3) =>
            {
                OnPurchaseProductFailed?.Invoke(type, product, arg3);
            };

            _controller.OnRestoreEnded += result =>
            {
                OnRestoreEnded?.Invoke(result);
            };

            _controller.OnProductFetched += () =>
            {
                OnAdditionalProductFetched?.Invoke();
            };

            _controller.OnNoAdsChanged += b =>
            {
                OnNoAdsChanged?.Invoke(b);
            };

            _controller.OnSubscriptionChanged += b =>
            {
                OnSubscriptionChanged?.Invoke(b);
            };

            // This must come after the subscriptions above, or events fired while the controller
            // starts up would not be forwarded.
            _controller.Initialize();
        }

        /// <summary>
        /// The placement, sink, sources and callback are passed to the controller unchanged.
        /// </summary>
        public static void BuyProduct(string productId, string placement, BuyProductSink sink, BuyProductSource[] sources, Action<bool> onBought = null)
        {
            _controller.BuyProduct(productId, placement, sink, sources, onBought);
        }

        public static void RestorePurchases()
        {
            _controller.RestorePurchases();
        }

        public static StoreProduct GetProductInfo(string productId)
        {
            return _controller.GetProductInfo(productId);
        }

        public static string GetPriceString(string productId)
        {
            return _controller.GetPriceString(productId);
        }

        public static float? GetPriceNum(string productId)
        {
            return _controller.GetPriceNum(productId);
        }

        public static float? GetDefaultPriceNum(string productId)
        {
            return _controller.GetDefaultPriceNum(productId);
        }

        public static void AddAdditionalProducts(List<StoreProductBuilder> newStoreProductBuilders)
        {
            _controller.AddAdditionalProducts(newStoreProductBuilders);
        }

        
        public static string GetLastPlacement()
        {
            return _controller.GetLastPlacement();
        }
        
        public static BuyProductSink GetLastSink()
        {
            return _controller.GetLastSink();
        }
        
        public static BuyProductSource[] GetLastSources()
        {
            return _controller.GetLastSources();
        }
    }
}
