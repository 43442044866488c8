/*
 * Abstract contract for an in-app purchase manager: initialization and no-ads state, purchase,
 * restore and subscription events, and commands to buy, restore, refresh and query products. Only
 * CurrentPurchaseProcess has a body here; it is a public mutable field that starts in
 * recovery_process.
 */
using System;
using System.Collections.Generic;

namespace NorroVel.Store
{
    public abstract class BaseIapManager
    {
        public abstract bool IsInitialized { get; }
        public abstract bool NoAds { get; }

        public abstract event Action<bool> OnIapInitialize;
        public abstract event Action OnFetchInAppManager;
        public abstract event Action<StoreInitializationFailureReason> OnInitializationFailed;
        public abstract event Action<PurchaseResultType, StoreProduct, PurchaseFailureReason> OnPurchaseProductFailed;
        public abstract event Action<PurchaseResultType, StoreProduct> OnPurchaseProductSuccess;
        public abstract event Action<string> OnPurchaseSuccess;
        public abstract event Action OnPurchaseCanceled;
        public abstract event Action OnEndSubscription;
        public abstract event Action OnRestoreSuccess;
        public abstract event Action OnRestoreFailed;
        
        public PurchaseResultType CurrentPurchaseProcess = PurchaseResultType.recovery_process;

        public abstract void Initialize(List<StoreProductBuilder> newStoreProductBuilders);
        protected abstract void InternalInit();

        public abstract void BuyProduct(string productId, Action cancelAction);
        
        public abstract void RefreshManager();
        public abstract void RestorePurchases();

        public abstract void UpdateSubscriptionState();

        public abstract StoreProduct GetProductInfo(string productId);
        public abstract List<StoreProduct> GetAllProducts();
        /// <summary>
        /// With the default null argument, the choice of product is left to the implementation.
        /// </summary>
        public abstract DateTime GetExpirationDate(string productId = null);
    }
}
