/*
 * Mutable configuration for one product: its ID, its store type, its per-store IDs, a function tag
 * (for example NoAds), a fallback price used before the store reports real prices, and an optional
 * name and description. The IAP controller reads these to find special products and default
 * prices, and StoreProduct builds a fallback product from them.
 */
using System.Collections.Generic;
using Bratalix.Tcf.Models.Components.VendorList;

namespace NorroVel.Store
{
    public class StoreProductBuilder
    {
        public string Id;
        public StoreProductType ProductType;
        public Dictionary<StoreIdType, string> StoreIds;
        public ProductFunctionType ProductFuncType;
        public float DefaultPrice;
        public string Name;
        public string Description;
        
        public StoreProductBuilder(string id, StoreProductType storeProductType, Dictionary<StoreIdType, string> storeIds, float defaultPrice,
                string name = null, string description = null, ProductFunctionType storeProductFuncType = ProductFunctionType.None)
        {
            Id = id;
            ProductType = storeProductType;
            StoreIds = storeIds;
            ProductFuncType = storeProductFuncType;
            DefaultPrice = defaultPrice;
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Casts the int to StoreProductType without a range check and forwards everything else
        /// unchanged.
        /// </summary>
        public StoreProductBuilder(string id, int storeProductType, Dictionary<StoreIdType, string> storeIds, float defaultPrice,
                string name = null, string description = null, ProductFunctionType storeProductFuncType = ProductFunctionType.None)
        :
            this(id, (StoreProductType) storeProductType, storeIds, defaultPrice, name, description, storeProductFuncType)
        { }
    }
}
