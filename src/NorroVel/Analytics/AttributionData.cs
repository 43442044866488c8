using System;
using Newtonsoft.Json;

namespace NorroVel.Analytics
{
    /// <summary>
    /// Attribution payload kept on the device as JSON.
    /// </summary>
    public class AttributionData
    {
        public string Network { get; set; }
        public string Campaign { get; set; }
        public string CreativeId { get; set; }

        /// <summary>
        /// Returns null for malformed JSON, because the exception is swallowed. A caller must
        /// handle null as well as a parsed object.
        /// </summary>
        public static AttributionData Parse(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<AttributionData>(json);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Gives the JSON form that Parse reads back.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
