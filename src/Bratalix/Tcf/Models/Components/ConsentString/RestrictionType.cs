/*
 * Publisher restriction kinds with explicit codes 0 to 2; Undefined follows implicitly as 3.
 */
namespace Bratalix.Tcf.Models.Components.ConsentString
{
    public enum RestrictionType
    {
        PurposeFlatlyNotAllowedByPublisher = 0,
        RequireConsent = 1,
        RequireLegitimateInterest = 2,
        Undefined
    }
}
