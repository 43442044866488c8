/*
 * Simulates a store in memory and in PlayerPrefs. It builds StoreProduct objects from builders,
 * merges extra products by id, and records a purchase by setting a PlayerPrefs flag named
 * "mockup_iap_" plus the product id. HasReceipt reports ownership from that flag or from a static
 * list shared by all instances.
 */
using System.Collections.Generic;
using System.Linq;
using NorroVel.Tools.Extensions;

namespace NorroVel.Store
{
    public class StoreMockupController
    {
        /// <summary>
        /// This list is static, so its contents are shared by every instance.
        /// </summary>
        private static List<StoreProduct> _currentBouthProducts = new List<StoreProduct>();

        private List<StoreProduct> _storeProducts;

        public StoreMockupController(List<StoreProductBuilder> builderProducts)
        {
            _storeProducts = new List<StoreProduct>(builderProducts.Count);
            for (var i = 0; i < builderProducts.Count; i++)
                _storeProducts.Add(new StoreProduct(builderProducts[i]));

            // Looks up a non-public static InitializeClient on this type and calls it with no
            // arguments. The null-conditional skips the call when the lookup returns null.
            var initializeMethod = typeof(StoreMockupController).GetMethod("InitializeClient",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            initializeMethod?.Invoke(null, null);
        }

        public void AddAddititonalProducts(List<StoreProductBuilder> newStoreProductBuilders)
        {
            for (var i = 0; i < newStoreProductBuilders.Count; i++)
            {
                var newProduct = new StoreProduct(newStoreProductBuilders[i]);

                // A product whose id is already present replaces the old entry in place, and other
                // products are appended. Two builders with id "gems" in one batch leave only the
                // second.
                var findedProduct =
                    _storeProducts.Find(storeProduct => storeProduct.ProductDefinition.id == newProduct.ProductDefinition.id);

                if (findedProduct == null)
                {
                    _storeProducts.Add(newProduct);
                }
                else
                {
                    var index = _storeProducts.FindIndex(storeProduct => storeProduct.ProductDefinition.id == newProduct.ProductDefinition.id);
                    _storeProducts[index] = newProduct;
                }
            }
        }

        public StoreProduct[] GetProducts()
        {
            // Returns a new array on each call, but it holds the same StoreProduct objects kept
            // here.
            return _storeProducts.ToArray();
        }

        public bool HasReceipt(string productId)
        {
            return GetBoughtProduct(productId) ||
                   _currentBouthProducts.FirstOrDefault(bouthProduct => bouthProduct.ProductDefinition.id == productId) != null;
        }

        public void InitiatePurchase(string productId)
        {
            // Marks the product as bought immediately. The flag persists in PlayerPrefs across
            // sessions and is never cleared here.
            SetBoughtProduct(productId);
        }

        private void SetBoughtProduct(string productId)
        {
            PlayerPrefsExtensions.SetBool("mockup_iap_" + productId, true);
        }

        private bool GetBoughtProduct(string productId)
        {
            return PlayerPrefsExtensions.GetBool("mockup_iap_" + productId, false);
        }
    }
}
