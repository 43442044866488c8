/*
 * Server entry point for inventory changes. Each Try method checks its preconditions, hands the
 * actual change to ServerBagSnapshotService and logs the outcome through ServerAuthorityLog.
 * VContainer calls Construct, which stores both services and publishes the instance through the
 * static Current. Mutating calls first ask PlayerTradeService.Current to prepare the player's
 * inventory, and buying or selling also requires non-positive karma. Without the bag service, any
 * mutation that passes those checks fails and is logged as rejected.
 */
using PurrNet;
using Server.Diagnostics;
using Server.Trade;
using VContainer;

namespace Server
{
    /// <summary>
    /// 服务器权威背包服务。
    ///
    /// 使用 VContainer 持有背包快照和玩家状态依赖。
    /// </summary>
    public sealed class ServerInventoryService
    {
        private ServerBagSnapshotService _bagSnapshots;
        private ServerPlayerStateService _playerStates;

        /// <summary>
        /// Assigned in Construct, so it stays null until injection has run; if Construct runs on
        /// several instances, the last one wins.
        /// </summary>
        public static ServerInventoryService Current { get; private set; }

        [Inject]
        private void Construct(
            ServerBagSnapshotService bagSnapshots,
            ServerPlayerStateService playerStates)
        {
            _bagSnapshots = bagSnapshots;
            _playerStates = playerStates;

            // Published only after both dependencies are stored, so code reading Current sees them
            // already set.
            Current = this;
        }

        /// <summary>
        /// Checks run in order: shop karma, then trade preparation, then the bag change. The two
        /// early failures return false without writing any log entry.
        /// </summary>
        public bool TryBuy(PlayerID player, Menu.Item item, int amount)
        {
            if (!CanUseNpcShop(player))
            {
                return false;
            }

            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            // Holds the bag service's rejection reason; it is overwritten when the service is
            // missing, so the rejection log still records a cause.
            string reason = null;
            bool accepted = _bagSnapshots != null
                && _bagSnapshots.TryApplyBuy(player, item, amount, out reason);
            if (_bagSnapshots == null)
            {
                reason = "bag_snapshot_service_missing";
            }

            return LogResult(player, "inventory.buy", item != null ? item.item_ID : 0, amount, accepted, reason);
        }

        public bool TrySell(PlayerID player, Menu.Item item, int amount, float priceMultiplier, out int earnedCurrency)
        {
            // Reset first, so each early return reports zero currency; only TryApplySell can set a
            // value.
            earnedCurrency = 0;
            if (!CanUseNpcShop(player))
            {
                return false;
            }

            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            bool accepted = _bagSnapshots != null
                && _bagSnapshots.TryApplySell(player, item, amount, priceMultiplier, out earnedCurrency);
            // The details always include earnedCurrency, even on rejection, where it is whatever
            // TryApplySell left, or 0 if the bag service is missing.
            return LogResult(player, "inventory.sell", item != null ? item.item_ID : 0, amount, accepted,
                $"earnedCurrency={earnedCurrency}");
        }

        /// <summary>
        /// Has no karma check, and it only reserves the pickup through TryReservePickup instead of
        /// applying it; bottleType defaults to Null.
        /// </summary>
        public bool TryPickup(PlayerID player, int itemId, int amount, Game.Slot.Enum.EquipmentType equipmentType,
            Game.Slot.Enum.BottleType bottleType = Game.Slot.Enum.BottleType.Null)
        {
            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            return LogResult(player, "inventory.pickup", itemId, amount,
                _bagSnapshots != null && _bagSnapshots.TryReservePickup(player, itemId, amount, equipmentType, bottleType),
                $"equipmentType={equipmentType} bottleType={bottleType}");
        }

        public bool TryDrop(PlayerID player, int itemId, int amount)
        {
            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            return LogResult(player, "inventory.drop", itemId, amount,
                _bagSnapshots != null && _bagSnapshots.TryApplyDrop(player, itemId, amount));
        }

        public bool TryUseItem(PlayerID player, Menu.Item item)
        {
            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            // A use is always logged with an amount of 1.
            return LogResult(player, "inventory.use", item != null ? item.item_ID : 0, 1,
                _bagSnapshots != null && _bagSnapshots.TryApplyUseItem(player, item));
        }

        public bool TryGrantItem(PlayerID player, Menu.Item item, int amount)
        {
            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            return LogResult(player, "inventory.grant_item", item != null ? item.item_ID : 0, amount,
                _bagSnapshots != null && _bagSnapshots.TryGrantItem(player, item, amount));
        }

        public bool TryGrantCurrency(PlayerID player, int amount)
        {
            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            // Logged under the currency item id, because this grant carries no Menu.Item.
            return LogResult(player, "inventory.grant_currency", Game.Bag.BagInventoryHelper.CurrencyItemId, amount,
                _bagSnapshots != null && _bagSnapshots.TryGrantCurrency(player, amount));
        }

        /// <summary>
        /// 服务器端消耗物品入口。
        /// </summary>
        public bool TryConsumeItem(PlayerID player, int itemId, int amount)
        {
            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            return LogResult(player, "inventory.consume", itemId, amount,
                _bagSnapshots != null && _bagSnapshots.TryConsumeItem(player, itemId, amount));
        }

        public bool TryMoveToWarehouse(PlayerID player, Menu.Item item, int amount)
        {
            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            string reason = null;
            bool accepted = _bagSnapshots != null
                && _bagSnapshots.TryMoveToWarehouse(player, item, amount, out reason);
            if (_bagSnapshots == null)
            {
                reason = "bag_snapshot_service_missing";
            }

            return LogResult(player, "inventory.warehouse_put", item != null ? item.item_ID : 0, amount, accepted, reason);
        }

        public bool TryTakeFromWarehouse(PlayerID player, Menu.Item item, int amount)
        {
            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            return LogResult(player, "inventory.warehouse_take", item != null ? item.item_ID : 0, amount,
                _bagSnapshots != null && _bagSnapshots.TryTakeFromWarehouse(player, item, amount));
        }

        public bool TrySetWarehouseStackAmount(PlayerID player, Menu.Item item, int desiredAmount, out int appliedAmount)
        {
            // Reset so each early return reports nothing applied.
            appliedAmount = 0;
            if (!PrepareInventoryMutation(player))
            {
                return false;
            }

            string reason = null;
            bool accepted = _bagSnapshots != null
                && _bagSnapshots.TrySetWarehouseStackAmount(player, item, desiredAmount, out appliedAmount, out reason);
            if (_bagSnapshots == null)
            {
                reason = "bag_snapshot_service_missing";
            }

            // The log records the desired amount, with the applied amount in the details. For
            // example, desired 10, applied 5 and a null reason gives "amount=10 appliedAmount=5".
            return LogResult(player, "inventory.warehouse_set_stack", item != null ? item.item_ID : 0, desiredAmount,
                accepted, $"appliedAmount={appliedAmount}" + (string.IsNullOrEmpty(reason) ? string.Empty : " reason=" + reason));
        }

        /// <summary>
        /// A read-only query with no trade preparation and no logging; payload stays null when the
        /// bag service is missing.
        /// </summary>
        public bool TryGetSnapshotPayload(PlayerID player, out string payload)
        {
            payload = null;
            return _bagSnapshots != null && _bagSnapshots.TryGetSnapshotPayload(player, out payload);
        }

        /// <summary>
        /// Passes accepted back unchanged so callers can return its result directly. heroId falls
        /// back to 0 when the bag service cannot resolve the player, and a null or empty details
        /// string adds no trailing space.
        /// </summary>
        private bool LogResult(PlayerID player, string operation, int itemId, int amount, bool accepted, string details = null)
        {
            string suffix = string.IsNullOrEmpty(details) ? string.Empty : " " + details;
            int heroId = _bagSnapshots != null && _bagSnapshots.TryGetHeroId(player, out int serverHeroId)
                ? serverHeroId
                : 0;
            if (accepted)
            {
                ServerAuthorityLog.Info(player, heroId, operation,
                    $"accepted=true itemId={itemId} amount={amount}{suffix}");
            }
            else
            {
                ServerAuthorityLog.Reject(player, heroId, operation,
                    $"validation_failed itemId={itemId} amount={amount}{suffix}");
            }

            return accepted;
        }

        /// <summary>
        /// Not the exact inverse of CanUseNpcShop: for an unknown player or missing status, both
        /// methods return false, so such a player is reported as not blocked yet is still refused
        /// at the shop.
        /// </summary>
        public bool IsNpcShopBlockedByKarma(PlayerID player)
        {
            return _playerStates != null
                && _playerStates.TryGet(player, out ServerPlayerState state)
                && state.Status != null
                && state.Status.karma > 0;
        }

        /// <summary>
        /// Karma of exactly 0 is allowed; a missing state service, player state or status denies
        /// access.
        /// </summary>
        private bool CanUseNpcShop(PlayerID player)
        {
            return _playerStates != null
                && _playerStates.TryGet(player, out ServerPlayerState state)
                && state.Status != null
                && state.Status.karma <= 0;
        }

        /// <summary>
        /// With no trade service registered, mutations are allowed; otherwise the trade service
        /// decides.
        /// </summary>
        private static bool PrepareInventoryMutation(PlayerID player)
        {
            PlayerTradeService trades = PlayerTradeService.Current;
            return trades == null || trades.PrepareInventoryMutation(player);
        }
    }
}
