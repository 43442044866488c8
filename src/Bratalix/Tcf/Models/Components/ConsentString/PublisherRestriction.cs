/*
 * Plain data holder that pairs a restriction type and a purpose with a collection of vendors.
 */
using Bratalix.Tcf.Models.Components.VendorList;

namespace Bratalix.Tcf.Models.Components.ConsentString
{
    public class PublisherRestriction
    {
        public RestrictionType RestrictionType { get; set; }
        public Purpose Purpose { get; set; }
        public VendorCollection Vendors { get; set; }
    }
}
