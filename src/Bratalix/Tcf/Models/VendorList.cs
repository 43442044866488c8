using System;
using Bratalix.Tcf.Models.Components.VendorList;
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models
{
    /// <summary>
    /// The global vendor list, built field by field in TcfClient. A collection is null when the
    /// list it came from had no such key.
    /// </summary>
    public class VendorList
    {
        [JsonProperty("gvlSpecificationVersion")]
        public int GvlSpecificationVersion { get; set; }

        [JsonProperty("vendorListVersion")]
        public int VendorListVersion { get; set; }

        [JsonProperty("tcfPolicyVersion")]
        public int TcfPolicyVersion { get; set; }

        [JsonProperty("lastUpdated")]
        public DateTime LastUpdated { get; set; }

        [JsonProperty("purposes")]
        public PurposeCollection Purposes { get; set; }

        [JsonProperty("specialPurposes")]
        public PurposeCollection SpecialPurposes { get; set; }

        [JsonProperty("features")]
        public FeatureCollection Features { get; set; }

        [JsonProperty("specialFeatures")]
        public FeatureCollection SpecialFeatures { get; set; }

        [JsonProperty("stacks")]
        public StackCollection Stacks { get; set; }

        [JsonProperty("vendors")]
        public VendorCollection Vendors { get; set; }
    }
}
