/*
 * Implements IIapPlatform in process on top of StoreMockupController. Initialize succeeds at once,
 * raising OnInitializeSuccess and then OnProductFetched; BuyProduct always reports success right
 * away; ownership and expiration come from the controller's receipts. Initialize has to run first,
 * since it creates the controller that the other methods use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorroVel.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorroVel.Store
{
    public class MockupIapPlatform : IIapPlatform
    {
        public bool IsInitialized { get; private set; }
        
        public event Action OnInitializeSuccess;
        public event Action<StoreInitializationFailureReason> OnInitializationFailed;
        public event Action<StoreProduct, PurchaseFailureReason> OnPurchaseProductFailed;
        public event Action<StoreProduct> OnPurchaseProductSuccess;
        public event Action<bool> OnRestoreEnded;
        public event Action OnProductFetched;

        private List<StoreProductBuilder> _builderProducts;

        private StoreMockupController _mockupController;

        public void Initialize(List<StoreProductBuilder> newStoreProductBuilders)
        {
            _builderProducts = newStoreProductBuilders;
            
            _mockupController = new StoreMockupController(_builderProducts);
            IsInitialized = true;
            
            OnInitializeSuccess?.Invoke();
            OnProductFetched?.Invoke();
        }

        /// <summary>
        /// The controller records the purchase before the success event fires, and the product
        /// passed on is rebuilt from the builder's defaults.
        /// </summary>
        public void BuyProduct(string productId)
        {
            _mockupController.InitiatePurchase(productId);
            OnPurchaseProductSuccess?.Invoke(new StoreProduct(_builderProducts.Find(p => p.Id == productId)));
        }

        /// <summary>
        /// Does nothing and raises no event, not even OnRestoreEnded.
        /// </summary>
        public void RestorePurchases()
        {
            return;
        }

        public void AddAdditionalProducts(List<StoreProductBuilder> newStoreProductBuilders)
        {
            _mockupController.AddAddititonalProducts(newStoreProductBuilders);
        }

        public StoreProduct GetProductInfo(string productId)
        {
            return _mockupController.GetProducts().FirstOrDefault(storeProduct => storeProduct.ProductDefinition.id == productId);
        }

        public List<StoreProduct> GetAllProducts()
        {
            return _mockupController.GetProducts().ToList();
        }

        public bool IsActive(string productId)
        {
            return _mockupController.HasReceipt(productId);
        }

        /// <summary>
        /// A consumable always gives DateTime.MinValue; any other product gives DateTime.MaxValue
        /// while a receipt exists, so a subscription reads as never expiring.
        /// </summary>
        public DateTime GetExpirationDate(string productId)
        {
            if (GetProductInfo(productId).ProductDefinition.type == StoreProductType.Consumable)
                return DateTime.MinValue;
            return _mockupController.HasReceipt(productId) ? DateTime.MaxValue : DateTime.MinValue;
        }
    }
}
