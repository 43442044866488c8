/*
 * Holds one feature entry of the vendor list, filled by Newtonsoft.Json from the lowercase JSON
 * keys named in each attribute.
 */
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models.Components.VendorList
{
    public class Feature
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("descriptionLegal")]
        public string DescriptionLegal { get; set; }
    }
}
