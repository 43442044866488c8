/*
 * Function kinds a store product can carry: None or NoAds.
 */
namespace NorroVel.Store
{
    public enum ProductFunctionType
    {
        None,
        NoAds,
    }
}
