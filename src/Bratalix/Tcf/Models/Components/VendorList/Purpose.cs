/*
 * Holds one vendor list purpose; only id and name come from JSON, while both flags are skipped by
 * the serializer and start as true.
 */
using System;
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models.Components.VendorList
{
    [Serializable]
    public class Purpose
    {
        [JsonProperty("id")]
        public int Id;

        [JsonProperty("name")]
        public string Name;

        [JsonIgnore]
        public bool Consentable = true;

        [JsonIgnore]
        public bool RightToObject = true;
    }
}
