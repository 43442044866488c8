using System;
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models.Components.VendorList
{
    /// <summary>
    /// One vendor of the global vendor list, built field by field in TcfClient. Its purposes and
    /// features hold resolved objects, not ids.
    /// </summary>
    public class Vendor
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("purposes")]
        public PurposeCollection Purposes { get; set; }

        [JsonProperty("specialPurposes")]
        public PurposeCollection SpecialPurposes { get; set; }

        [JsonProperty("features")]
        public FeatureCollection Features { get; set; }

        [JsonProperty("specialFeatures")]
        public FeatureCollection SpecialFeatures { get; set; }

        /// <summary>
        /// Set only for a vendor the list has removed.
        /// </summary>
        [JsonProperty("deletedDate")]
        public DateTime? DeletedDate { get; set; }

        [JsonProperty("overflow")]
        public OverflowOptions Overflow { get; set; }

        /// <summary>
        /// How the vendor takes consent strings over HTTP GET.
        /// </summary>
        public class OverflowOptions
        {
            [JsonProperty("httpGetLimit")]
            public int HttpGetLimit { get; set; }
        }
    }
}
