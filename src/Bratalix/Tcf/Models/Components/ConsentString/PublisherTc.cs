/*
 * Plain data holder for four purpose collections: consents and legitimate interests, each for
 * standard and for custom purposes.
 */
using Bratalix.Tcf.Models.Components.VendorList;

namespace Bratalix.Tcf.Models.Components.ConsentString
{
    public class PublisherTc
    {
        public PurposeCollection PurposeConsents { get; set; }
        public PurposeCollection PurposeLegitimateInterests { get; set; }
        public PurposeCollection CustomPurposeConsents { get; set; }
        public PurposeCollection CustomPurposeLegitimateInterests { get; set; }
    }
}
