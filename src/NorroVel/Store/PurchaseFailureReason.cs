namespace NorroVel.Store
{
    /// <summary>
    /// Why a purchase failed, after Unity IAP's reasons.
    /// </summary>
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
    }
}
