/*
 * Consent-string segment kinds: Default is 0, DisclosedVendors is 1 and PublisherTc is explicitly
 * 3, so no member has the value 2.
 */
namespace Bratalix.Tcf.Models.Components.ConsentString
{
    public enum SegmentType
    {
        Default,
        DisclosedVendors,
        PublisherTc = 3
    }
}
