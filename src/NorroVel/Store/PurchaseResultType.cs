/*
 * Purchase flow kinds: unknown, a fresh purchase, or a recovery.
 */
namespace NorroVel.Store
{
    public enum PurchaseResultType
    {
        unknown_process,
        purchase_process,
        recovery_process
    }
}
