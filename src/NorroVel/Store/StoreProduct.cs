/*
 * Data carrier for one product: its definition (IDs, type, enabled), its store metadata (price
 * text, title, description, currency, numeric price) and its purchase details. The constructors
 * are internal, so only this assembly can create instances. The builder constructor builds both
 * parts from configured defaults; the others take parts a store has already filled in.
 */
using System;
using Bratalix.Tcf.Models.Components.VendorList;

namespace NorroVel.Store
{
    public class StoreProduct
    {
        public class StoreProductDefinition
        {
            public string id;
            public string storeSpecificId;
            public StoreProductType type;
            public bool enabled;
            
            public StoreProductDefinition(string id, string storeSpecificId, StoreProductType type, bool enabled)
            {
                this.id = id;
                this.storeSpecificId = storeSpecificId;
                this.type = type;
                this.enabled = enabled;
            }
            /// <summary>
            /// The int is cast to StoreProductType unchecked, so an undefined value is kept as is.
            /// </summary>
            public StoreProductDefinition(string id, string storeSpecificId, int type, bool enabled)
            {
                this.id = id;
                this.storeSpecificId = storeSpecificId;
                this.type = (StoreProductType)type;
                this.enabled = enabled;
            }
        }

        public class StoreProductMetadata
        {
            public string priceString;
            public string localizedTitle;
            public string localizedDescription;
            public string isoCurrencyCode;
            /// <summary>
            /// Held as decimal; the controller casts it to float for its numeric price cache.
            /// </summary>
            public decimal localizedPrice;

            public StoreProductMetadata(string priceString, string title, string description, string currencyCode,
                decimal localizedPrice)
            {
                this.priceString = priceString;
                localizedTitle = title;
                localizedDescription = description;
                isoCurrencyCode = currencyCode;
                this.localizedPrice = localizedPrice;
            }
        }
        public StoreProductDefinition ProductDefinition;
        public StoreProductMetadata ProductMetadata;
        public DateTime? PurchaseDate;
        /// <summary>
        /// Start as empty strings, but the two-argument constructor below sets Receipt to null.
        /// </summary>
        public string Receipt = string.Empty;
        public string PurchaseToken = string.Empty;
        public string TransactionId = string.Empty;

        /// <summary>
        /// The store-specific ID is read with the dictionary indexer, so a builder without that key
        /// throws KeyNotFoundException. The price text is "$" plus the default price (2.5 gives
        /// "$2.5"), the currency is always "USD", and enabled is always true.
        /// </summary>
        internal StoreProduct(StoreProductBuilder storeProductBuilder)
        {
            var definition = new StoreProductDefinition(storeProductBuilder.Id,
                storeProductBuilder.StoreIds[StoreIdType.Huawei], storeProductBuilder.ProductType, true);
            
            var metadata = new StoreProductMetadata(
                $"${storeProductBuilder.DefaultPrice}", 
                storeProductBuilder.Name,
                storeProductBuilder.Description,
                "USD",
                (decimal) storeProductBuilder.DefaultPrice);
            
            ProductDefinition = definition;
            ProductMetadata = metadata;
        }
        
        internal StoreProduct(StoreProductDefinition definition, StoreProductMetadata metadata, string receipt)
        {
            ProductDefinition = definition;
            ProductMetadata = metadata;
            Receipt = receipt;
        }

        /// <summary>
        /// Passes a null receipt, so Receipt is null here rather than empty.
        /// </summary>
        internal StoreProduct(StoreProductDefinition definition, StoreProductMetadata metadata) :
            this(definition, metadata, null)
        { }
    }
}
