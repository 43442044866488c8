/*
 * Reasons store initialization can fail, carried by IIapPlatform.OnInitializationFailed.
 */
namespace NorroVel.Store
{
    public enum StoreInitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown,
    }
}
