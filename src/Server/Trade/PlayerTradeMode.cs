/*
 * Byte-coded trade mode (none, sell or buy) and the reasons a trade request can be rejected, each
 * with explicit values.
 */
namespace Server.Trade
{
    public enum PlayerTradeMode : byte
    {
        None = 0,
        Sell = 1,
        Buy = 2
    }

    /// <summary>
    /// None is zero, so a default value of this enum reports no rejection.
    /// </summary>
    public enum PlayerTradeRejectReason : byte
    {
        None = 0,
        ServiceUnavailable = 1,
        InvalidRequest = 2,
        RateLimited = 3,
        PlayerUnavailable = 4,
        StoreUnavailable = 5,
        OutOfRange = 6,
        StaleRevision = 7,
        InsufficientItems = 8,
        InsufficientCurrency = 9,
        InventoryFull = 10,
        Busy = 11,
        PersistenceFailed = 12,
        ItemNotTradable = 13
    }
}
