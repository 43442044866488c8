/*
 * Store product kinds: consumable, non-consumable or subscription.
 */
namespace NorroVel.Store
{
    public enum StoreProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }
}
