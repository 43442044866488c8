using System.Collections.Generic;

namespace NorroVel.Ads
{
    public interface IAdInfo
    {
        public string Platform { get; set; }

        /// Can return either Ad Unit ID or Placement depending on the 3rd-party networks
        public string ADUnitIdentifier { get; set; }

        // The network that showed the ad
        public string NetworkName { get; set; }

        // The placement configured in the network's dashboard
        public string NetworkPlacement { get; set; }

        // The ad format for which load/show event is fired
        public string AdFormat { get; set; }
        
        // The placement set in AppLovin's dashboard
        public string Placement { get; set; }
        
        // The identifier for the creative (if available)
        public string CreativeIdentifier { get; set; }

        // Revenue can be 0
        public double Revenue { get; set; }

        // Currency can be USD. Currency types are in ISO4217 format
        public string Currency { get; set; }

        // Ads A/B testing info
        public string AbTestName { get; set; }

        // "publisher_defined", "estimated", "exact"
        public string ApplovinRevenuePrecision { get; set; }

        /*
         * Returns a dictionary representing the additional analytics parameters that have been passed in.
         */
        public Dictionary<string, object> CustomAnalyticsParameters { get; }
        
        /*
         * Adds key-value pairs which can be passed over to 3rd-party analytics service.
         */
        public void AddCustomAnalyticsParameters(Dictionary<string, object> pars);
    }
}
