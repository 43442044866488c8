/*
 * Turns player trade events from PlayerTradeService into UI: a received listing opens the sell or
 * buy shop popup, and a rejected command becomes a red system message in the game log. Initialize
 * subscribes to the service's static events and Dispose unsubscribes. The two must be paired, or
 * the service keeps calling this presenter after it is gone.
 */
using System;
using NorroVel.Windows;
using Server.Trade;
using UI.Message;
using UI.Popups;
using UnityEngine;
using VContainer.Unity;

namespace UI.Trade
{
    public sealed class PlayerTradePresenter : IInitializable, IDisposable
    {
        private readonly WindowsManager _windowsManager;
        public PlayerTradePresenter(WindowsManager windowsManager) =>
            _windowsManager = windowsManager;
        public void Initialize()
        {
            PlayerTradeService.OnListingReceived += ShowListing;
            PlayerTradeService.OnCommandRejected += ShowRejection;
        }
        public void Dispose()
        {
            PlayerTradeService.OnListingReceived -= ShowListing;
            PlayerTradeService.OnCommandRejected -= ShowRejection;
        }
        private void ShowListing(PlayerTradeListing listing)
        {
            // Entries prints -1 when the array is null, a listing the check below then ignores.
            Debug.Log($"[TRADE_CLIENT] stage=listing.show revision={listing.Revision} mode={listing.Mode} entries={listing.Entries?.Length ?? -1} hasWindows={_windowsManager != null}");
            // Without a windows manager, or with revision 0 or no entries array, the listing opens
            // nothing.
            if (_windowsManager == null ||
                listing.Revision == 0 ||
                listing.Entries == null)
                return;
            // Mode is cast to PlayerTradeMode; any value other than Sell or Buy opens nothing.
            switch ((PlayerTradeMode)listing.Mode)
            {
                case PlayerTradeMode.Sell:
                    // The callback hands the listing to the popup that OpenCustom opens.
                    _windowsManager.OpenCustom<PopupPlayerTradeSellShop>(false,
                        popup => popup.InitializeListing(listing));
                    break;
                case PlayerTradeMode.Buy:
                    _windowsManager.OpenCustom<PopupPlayerTradeBuyShop>(false,
                        popup => popup.InitializeListing(listing));
                    break;
            }
        }
        private static void ShowRejection(PlayerTradeRejectReason reason)
        {
            Debug.LogWarning($"Player trade command rejected: {reason}");
            // When GLog.I is null, only the console warning is left.
            GLog.I?.AddMessages(
                GLogMessageType.System,
                "Торговая операция отклонена: " + ResolveReason(reason) + ".",
                Color.red);
        }
        /// <summary>
        /// Maps each listed reject reason to a phrase for the message; any reason not listed gets
        /// the default phrase.
        /// </summary>
        private static string ResolveReason(PlayerTradeRejectReason reason) =>
            reason switch
            {
                PlayerTradeRejectReason.RateLimited => "слишком много запросов",
                PlayerTradeRejectReason.PlayerUnavailable => "игрок недоступен",
                PlayerTradeRejectReason.StoreUnavailable => "лавка уже закрыта",
                PlayerTradeRejectReason.OutOfRange => "вы слишком далеко",
                PlayerTradeRejectReason.StaleRevision => "список товаров изменился",
                PlayerTradeRejectReason.InsufficientItems => "недостаточно предметов",
                PlayerTradeRejectReason.InsufficientCurrency => "недостаточно адены",
                PlayerTradeRejectReason.InventoryFull => "инвентарь заполнен",
                PlayerTradeRejectReason.Busy => "игрок уже выполняет сделку",
                PlayerTradeRejectReason.PersistenceFailed => "не удалось сохранить сделку",
                PlayerTradeRejectReason.ItemNotTradable => "предмет нельзя передавать",
                _ => "некорректный запрос"
            };
    }
}
