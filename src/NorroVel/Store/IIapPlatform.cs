/*
 * In-app purchase contract. It initializes with product builders, then buys and restores, adds
 * products, and queries product info, active state and expiry date by id. Outcomes arrive through
 * events: init success or a failure reason, purchase success or failure, restore ending with a
 * bool, and products fetched.
 */
using System;
using System.Collections.Generic;

namespace NorroVel.Store
{
    public interface IIapPlatform
    {
        bool IsInitialized { get; }
        event Action OnInitializeSuccess;
        event Action<StoreInitializationFailureReason> OnInitializationFailed;
        
        event Action<StoreProduct, PurchaseFailureReason> OnPurchaseProductFailed;
        
        event Action<StoreProduct> OnPurchaseProductSuccess;
        event Action<bool> OnRestoreEnded;
        event Action OnProductFetched;

        //Initialize
        void Initialize(List<StoreProductBuilder> newStoreProductBuilders);
        
        //Actions
        void BuyProduct(string productId);
        
        void RestorePurchases();

        void AddAdditionalProducts(List<StoreProductBuilder> newStoreProductBuilders);
        
        //Product states
        StoreProduct GetProductInfo(string productId);

        List<StoreProduct> GetAllProducts();
        
        bool IsActive(string productId);
        DateTime GetExpirationDate(string productId);
    }
}
