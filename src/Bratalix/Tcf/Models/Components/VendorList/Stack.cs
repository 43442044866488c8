/*
 * Holds one stack of the vendor list. TcfClient builds it field by field, turning the JSON id
 * arrays for purposes and special features into the matching already-read objects.
 */
using System.Collections.Generic;
using Bratalix.Tcf.Models.Components.VendorList;
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models.Components.VendorList
{
    public class Stack
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("purposes")]
        public PurposeCollection Purposes { get; set; }

        [JsonProperty("specialFeatures")]
        public FeatureCollection SpecialFeatures { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
