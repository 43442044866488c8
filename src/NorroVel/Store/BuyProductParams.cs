/*
 * Value types that describe what a purchase spends (source) and what it grants (sink), for
 * reporting. Newtonsoft.Json takes its field names from the JsonProperty attributes, and ToString
 * builds matching JSON by hand with the amount written as a quoted string.
 */
using Newtonsoft.Json;

namespace NorroVel.Store
{
    [System.Serializable]
    public struct BuyProductSource
    {
        /// <summary>
        /// ToString writes the same key names as these attributes, so both outputs keep the same
        /// shape.
        /// </summary>
        [JsonProperty("resourse_type")]
        public readonly string ResourceType;
        [JsonProperty("product_id")]
        public readonly string ProductId;
        [JsonProperty("currency")]
        public readonly string Currency;
        [JsonProperty("amount")]
        public readonly int Amount;

        public BuyProductSource(
            string resourceType,
            string productId,
            string currency,
            int amount)
        {
            ResourceType = resourceType;
            ProductId = productId;
            Currency = currency;
            Amount = amount;
        }

        /// <summary>
        /// Values are joined in without escaping; an amount of 5 is written as "amount": "5".
        /// </summary>
        public override string ToString()
        {
            return
                "{\"resourse_type\": \"" + ResourceType + "\", \"product_id\": \"" + ProductId +
                "\", \"currency\": \"" + Currency + "\", \"amount\": \"" + Amount.ToString() + "\"}";
        }
    }
    
    [System.Serializable]
    public struct BuyProductSink
    {
        [JsonProperty("resourse_type")]
        public readonly string ResourceType;
        [JsonProperty("product_id")]
        public readonly string ProductId;
        /// <summary>
        /// Unlike the identifiers, Currency and Amount are writable, so they can be filled in after
        /// construction.
        /// </summary>
        [JsonProperty("currency")]
        public string Currency;
        [JsonProperty("amount")]
        public decimal Amount;

        /// <summary>
        /// A call with exactly two strings binds to this overload, not the next one, because C#
        /// prefers the candidate that needs no default arguments; the first string then becomes the
        /// resource type, not the product ID.
        /// </summary>
        public BuyProductSink(
            string resourceType,
            string productId)
        {
            ResourceType = resourceType;
            ProductId = productId;
            Currency = "USD";
            Amount = 0;
        }
        
        /// <summary>
        /// Defaults to resource type "money", amount 0 and currency "USD"; the int amount is
        /// widened to decimal.
        /// </summary>
        public BuyProductSink(
            string productId,
            string resourceType = "money", 
            int amount = 0, 
            string currency = "USD")
        {
            ResourceType = resourceType;
            ProductId = productId;
            Currency = currency;
            Amount = amount;
        }

        public override string ToString()
        {
            return
                "{\"resourse_type\": \"" + ResourceType + "\", \"product_id\": \"" + ProductId +
                "\", \"currency\": \"" + Currency + "\", \"amount\": \"" + Amount.ToString() + "\"}";
        }
    }
}
