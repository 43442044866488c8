/*
 * Sell side of player trading: each public entry point forwards to the shared PopupSellersShop
 * initializers, fixing the new-trade mode to PlayerTradeMode.Sell.
 */
namespace UI.Popups
{
    internal sealed class PopupPlayerTradeSellShop : PopupSellersShop
    {
        public void InitializePlayerTrade()
        {
            InitializePlayerTrade(Server.Trade.PlayerTradeMode.Sell);
        }

        public void InitializeListing(Server.Trade.PlayerTradeListing listing)
        {
            InitializePlayerListing(listing);
        }

        public void InitializeTradeEdit(Server.Trade.PlayerTradeListing listing)
        {
            InitializePlayerTradeEdit(listing);
        }
    }
}
