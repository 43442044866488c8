using System.Collections.Generic;

namespace NorroVel.Ads
{
    /// <summary>
    /// Ad impression data shared by the ad events and the analytics back ends.
    /// </summary>
    public class AdInfo : IAdInfo
    {
        public string Platform { get; set; }
        public string ADUnitIdentifier { get; set; }
        public string NetworkName { get; set; }
        public string NetworkPlacement { get; set; }
        public string AdFormat { get; set; }
        public string Placement { get; set; }
        public string CreativeIdentifier { get; set; }
        public double Revenue { get; set; }
        public string Currency { get; set; }
        public string AbTestName { get; set; }
        public string ApplovinRevenuePrecision { get; set; }
        /// <summary>
        /// Null until the first non-null AddCustomAnalyticsParameters call, so readers must use
        /// null checks.
        /// </summary>
        public Dictionary<string, object> CustomAnalyticsParameters { get; private set; }

        /// <summary>
        /// A null argument is ignored. Keys that repeat replace the earlier value instead of
        /// throwing.
        /// </summary>
        public void AddCustomAnalyticsParameters(Dictionary<string, object> pars)
        {
            if (pars == null) return;
            
            if(CustomAnalyticsParameters == null) CustomAnalyticsParameters = new Dictionary<string, object>();

            foreach (var par in pars)
            {
                if (CustomAnalyticsParameters.ContainsKey(par.Key))
                {
                    CustomAnalyticsParameters[par.Key] = par.Value;
                }
                else
                {
                    CustomAnalyticsParameters.Add(par.Key, par.Value);
                }
            }
        }

        public override string ToString()
        {
            return
                $"AdInfo Platform: {Platform}; NetworkName: {NetworkName}; Revenue: {Revenue}; Currency: {Currency};";
        }
    }
}
