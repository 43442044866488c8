/*
 * Keeps a server-side copy of each player's bag, warehouse and equipment slots, keyed by PlayerID
 * and filled from ServerPlayerState when a hero loads. Gameplay requests such as buy, sell, use,
 * craft, pickups, drops, death drops, warehouse moves and equip changes are checked against these
 * copies and applied to them, and most of them first ask PlayerTradeService whether the player's
 * inventory may change. Equip, unequip and equipment-list changes are built on cloned bag and
 * equipment objects, which replace the stored ones only when every step succeeds. Data leaves the
 * service as clones: JSON payloads, protocol snapshots or a cloned BagProgress. Inventory and
 * equipment return to ServerPlayerState and are saved through the two save methods.
 */
using System;
using System.Collections.Generic;
using Game.Bag;
using Game.Slot.Enum;
using global::PurrNet;
using global::PurrNet.Packing;
using Menu;
using Newtonsoft.Json;
using SaveData.DataStorage;
using Server.Trade;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// Owns the per-player dictionaries and is reachable through the static Current once the
    /// container has injected it, so other server code can call it without holding a reference.
    /// </summary>
    public sealed class ServerBagSnapshotService : IDisposable
    {
        /// <summary>
        /// Set by the container's inject callback and cleared by Dispose. It is null before
        /// injection and after disposal, so callers must check for null.
        /// </summary>
        public static ServerBagSnapshotService Current { get; private set; }

        /// <summary>
        /// An entry exists only after LoadFromState succeeded for that player. Almost every query
        /// and mutator returns false or zero when the player has no entry here.
        /// </summary>
        private readonly Dictionary<PlayerID, PlayerBagSnapshot> _snapshots = new Dictionary<PlayerID, PlayerBagSnapshot>();
        /// <summary>
        /// Kept apart from the bag snapshots because a loaded state may have no equipment. Readers
        /// go through CloneEquipmentSnapshot, which falls back to a default-initialized layout when
        /// there is no entry.
        /// </summary>
        private readonly Dictionary<PlayerID, SlotProgress> _equipmentSnapshots = new Dictionary<PlayerID, SlotProgress>();

        /// <summary>
        /// VContainer calls methods marked with Inject after it builds the object, so Current
        /// points at the container-made instance rather than at one created with new.
        /// </summary>
        [VContainer.Inject]
        private void BindCurrentInstance()
        {
            Current = this;
        }

        public void Dispose()
        {
            // Drops every player's cached bag and equipment. Anything not yet saved through
            // TrySaveSnapshot or TrySaveEquipmentSnapshot is no longer held here.
            _snapshots.Clear();
            _equipmentSnapshots.Clear();
            // The identity check keeps the disposal of an older instance from clearing Current
            // after a newer instance has already replaced it.
            if (ReferenceEquals(Current, this))
                Current = null;
        }

        /// <summary>
        /// Per-player bag state plus the identity and level captured at load. Progress has a setter
        /// so whole-inventory commits and equip changes can swap in a new BagProgress object.
        /// </summary>
        internal sealed class PlayerBagSnapshot
        {
            public PlayerBagSnapshot(int heroId, long accountId, string heroToken, ClassType classType, BagProgress progress, int playerLevel)
            {
                HeroId = heroId;
                AccountId = accountId;
                HeroToken = heroToken;
                PlayerLevel = playerLevel;
                // The bag slot count depends only on the class type. The warehouse uses the same
                // count, and warehouse methods pass it on when they prepare warehouse storage.
                BagSlotCount = BagInventoryHelper.GetBagSlotCount(classType);
                WarehouseSlotCount = BagSlotCount;
                // Storage is prepared for BagSlotCount before the progress is kept. The object
                // stored is the one passed in, which LoadFromState takes from state.Bag, so
                // changes made here are made on that same object.
                BagInventoryHelper.EnsureBagStorage(progress, BagSlotCount);
                Progress = progress;
            }

            public int HeroId { get; }
            public long AccountId { get; }
            public string HeroToken { get; }
            public int PlayerLevel { get; }
            public int BagSlotCount { get; }
            public int WarehouseSlotCount { get; }
            public BagProgress Progress { get; set; }
        }

        /// <summary>
        /// One item chosen by RollDeathDropCandidates. SourceIndex points into bagItem when
        /// IsEquipment is false and into slotEquipment when it is true, so the same index number
        /// can appear once for each kind.
        /// </summary>
        public readonly struct DeathDropCandidate
        {
            private DeathDropCandidate(int itemId, int amount, EquipmentType equipmentType, bool isEquipment, int sourceIndex)
            {
                ItemId = itemId;
                Amount = amount;
                EquipmentType = equipmentType;
                IsEquipment = isEquipment;
                SourceIndex = sourceIndex;
            }

            public int ItemId { get; }
            public int Amount { get; }
            public EquipmentType EquipmentType { get; }
            public bool IsEquipment { get; }
            public int SourceIndex { get; }

            /// <summary>
            /// Bag candidates carry no equipment type. The roll passes the whole slot amount, so a
            /// bag drop takes the full stack.
            /// </summary>
            public static DeathDropCandidate FromBag(int itemId, int amount, int sourceIndex)
            {
                return new DeathDropCandidate(itemId, amount, EquipmentType.Null, false, sourceIndex);
            }

            /// <summary>
            /// Equipment slots hold a single item, so the amount is fixed at 1 and the slot's type
            /// is kept for the later match in TryApplyDeathEquipmentDrop.
            /// </summary>
            public static DeathDropCandidate FromEquipment(int itemId, EquipmentType equipmentType, int sourceIndex)
            {
                return new DeathDropCandidate(itemId, 1, equipmentType, true, sourceIndex);
            }
        }

        /// <summary>
        /// Loads only from ServerPlayerStateService. If the service is missing, the state is not
        /// found or LoadFromState refuses it, any snapshots still held for the player are removed
        /// so that a previous hero's inventory cannot be used, and a rejection is logged.
        /// </summary>
        public void LoadForPlayer(PlayerID player, int heroId, long accountId, ClassType classType, string heroToken = null)
        {
            if (ServerPlayerStateService.Current != null &&
                ServerPlayerStateService.Current.TryGet(player, heroId, out var state) &&
                LoadFromState(state, classType, heroToken))
            {
                Server.Diagnostics.ServerAuthorityLog.Info(
                    player, heroId, "inventory.load", "source=server_player_state");
                return;
            }

            _snapshots.Remove(player);
            _equipmentSnapshots.Remove(player);
            Server.Diagnostics.ServerAuthorityLog.Reject(player, heroId, "inventory.load", "server_state_unavailable");
        }

        /// <summary>
        /// Rebuilds the player's snapshots from an aggregate state and overwrites any earlier
        /// entry. It returns false only for a null state or a null bag. Bag metadata is repaired in
        /// place before the snapshot is built, and playerLevel becomes 0 when the state has no
        /// Status.
        /// </summary>
        public bool LoadFromState(ServerPlayerState state, ClassType classType, string heroToken = null)
        {
            if (state == null || state.Bag == null)
                return false;

            // Repair runs on state.Bag itself, so corrected slot types are also seen by anything
            // else holding that state.
            int repairedMetadataCount = RepairInventoryMetadata(state.Bag);
            if (repairedMetadataCount > 0)
            {
                Server.Diagnostics.ServerAuthorityLog.Info(
                    state.Player,
                    state.HeroId,
                    "inventory.load",
                    $"metadata_repaired={repairedMetadataCount}");
            }

            // Indexer assignment replaces the snapshot for a player who loads again, for example
            // after switching heroes.
            _snapshots[state.Player] = new PlayerBagSnapshot(
                state.HeroId,
                state.AccountId,
                heroToken,
                classType,
                state.Bag,
                state.Status?.playerLevel ?? 0);

            // A null equipment removes the old entry so that equipment from an earlier load does
            // not survive. Later reads then see the default layout from CloneEquipmentSnapshot.
            if (state.Equipment != null)
                _equipmentSnapshots[state.Player] = state.Equipment;
            else
                _equipmentSnapshots.Remove(state.Player);

            Server.Diagnostics.ServerAuthorityLog.Info(
                state.Player, state.HeroId, "inventory.load", "source=state_aggregate");
            return true;
        }

        /// <summary>
        /// Forgets both snapshots for the player without saving. Call a save method first if the
        /// changes must persist.
        /// </summary>
        public void Clear(PlayerID player)
        {
            _snapshots.Remove(player);
            _equipmentSnapshots.Remove(player);
        }

        /// <summary>
        /// Applies the pickup directly to the stored bag. The result is whatever TryAddItem
        /// reports, and there is no separate reservation to release afterwards.
        /// </summary>
        public bool TryReservePickup(
            PlayerID player,
            int itemId,
            int amount,
            EquipmentType equipmentType,
            BottleType bottleType = BottleType.Null)
        {
            if (!PrepareInventoryMutation(player))
                return false;

            if (!_snapshots.TryGetValue(player, out var snapshot))
                return false;

            return BagInventoryHelper.TryAddItem(snapshot.Progress, itemId, amount, equipmentType, bottleType);
        }

        /// <summary>
        /// Returns how many slots had their type fields rewritten across bag and warehouse. It
        /// returns 0 when the item catalog singleton is not available yet, in which case loading
        /// goes on with the data unrepaired.
        /// </summary>
        private static int RepairInventoryMetadata(BagProgress progress)
        {
            var itemData = Menu.ItemData.instance;
            if (progress == null || itemData == null)
                return 0;

            return RepairInventoryMetadata(progress.bagItem, itemData) +
                   RepairInventoryMetadata(progress.warehouseItem, itemData);
        }

        /// <summary>
        /// For each occupied slot (positive id and amount) whose catalog definition exists, copies
        /// equipment_Type and bottle_Type from the definition when either differs. A slot counts
        /// once even if both fields were wrong, and slots with unknown ids are left alone.
        /// </summary>
        private static int RepairInventoryMetadata(IReadOnlyList<Game.Bag.Bag> items, Menu.ItemData itemData)
        {
            if (items == null)
                return 0;

            int repaired = 0;
            for (int i = 0; i < items.Count; i++)
            {
                var slot = items[i];
                if (slot == null || slot.item_id <= 0 || slot.item_amount <= 0)
                    continue;

                var definition = itemData.Get_Item(slot.item_id);
                if (definition == null)
                    continue;

                if (slot.equipmentType != definition.equipment_Type ||
                    slot.typeBottle != definition.bottle_Type)
                {
                    slot.equipmentType = definition.equipment_Type;
                    slot.typeBottle = definition.bottle_Type;
                    repaired++;
                }
            }

            return repaired;
        }

        /// <summary>
        /// Convenience overload that drops the rejection reason.
        /// </summary>
        public bool TryApplyBuy(PlayerID player, Item item, int amount)
        {
            return TryApplyBuy(player, item, amount, out _);
        }

        /// <summary>
        /// Checks run in this order: trade lock, arguments, snapshot, currency, capacity. The
        /// currency is removed only after every check has passed and the item is added after that,
        /// so the one failure that needs undoing is the final add.
        /// </summary>
        public bool TryApplyBuy(PlayerID player, Item item, int amount, out string rejectionReason)
        {
            rejectionReason = null;
            if (!PrepareInventoryMutation(player))
            {
                rejectionReason = "player_trade_in_progress";
                return false;
            }

            if (item == null || amount <= 0)
            {
                rejectionReason = item == null ? "item_not_found" : "invalid_amount";
                return false;
            }

            if (!_snapshots.TryGetValue(player, out var snapshot))
            {
                rejectionReason = "bag_snapshot_missing";
                return false;
            }

            // Clamped to int.MaxValue and 0 for non-positive prices, so a free item skips the
            // currency step entirely.
            int totalPrice = GetTotalPrice(item.price, amount);
            long currencyAmount = BagInventoryHelper.GetCurrencyAmount(snapshot.Progress);
            if (currencyAmount < totalPrice)
            {
                rejectionReason = $"insufficient_currency currency={currencyAmount} price={totalPrice}";
                return false;
            }

            // Capacity is checked before any currency is taken, so a full bag rejects without
            // touching the balance.
            if (!BagInventoryHelper.CanAddItem(snapshot.Progress, item.item_ID, item.equipment_Type, amount))
            {
                rejectionReason = "bag_capacity_or_stack_limit";
                return false;
            }

            if (totalPrice > 0 && !BagInventoryHelper.RemoveItem(snapshot.Progress, BagInventoryHelper.CurrencyItemId, totalPrice))
            {
                rejectionReason = "currency_remove_failed";
                return false;
            }

            bool added = BagInventoryHelper.TryAddItem(snapshot.Progress, item.item_ID, amount, item.equipment_Type, item.bottle_Type);
            if (!added)
            {
                // Gives the removed price back when the item could not be added, leaving the
                // balance as it was before the request.
                if (totalPrice > 0)
                    BagInventoryHelper.TryAddCurrency(snapshot.Progress, totalPrice);
                rejectionReason = "bag_add_failed_currency_rolled_back";
            }

            return added;
        }

        /// <summary>
        /// A stored hero id of zero or below counts as missing, so this returns false for it.
        /// </summary>
        public bool TryGetHeroId(PlayerID player, out int heroId)
        {
            if (_snapshots.TryGetValue(player, out var snapshot) && snapshot.HeroId > 0)
            {
                heroId = snapshot.HeroId;
                return true;
            }

            heroId = 0;
            return false;
        }

        /// <summary>
        /// Removes the sold items first and then pays out. The payout is truncated toward zero:
        /// price 10, multiplier 0.35, amount 3 gives 10.5, paid as 10. A negative price gives 0
        /// through Math.Max. When the payout is 0, the sale succeeds without any currency call.
        /// </summary>
        public bool TryApplySell(
            PlayerID player,
            Item item,
            int amount,
            float priceMultiplier,
            out int earnedCurrency)
        {
            earnedCurrency = 0;
            if (!PrepareInventoryMutation(player))
                return false;

            if (item == null || amount <= 0 || priceMultiplier < 0 ||
                !_snapshots.TryGetValue(player, out var snapshot))
            {
                return false;
            }

            // The count sums every bag slot with this id, so a sale may draw from several stacks.
            // The warehouse is not counted.
            if (GetSnapshotItemCount(snapshot.Progress, item.item_ID) < amount)
                return false;

            if (!BagInventoryHelper.RemoveItem(snapshot.Progress, item.item_ID, amount))
                return false;

            earnedCurrency = Math.Max(0, (int)(item.price * priceMultiplier * amount));
            return earnedCurrency <= 0 ||
                   BagInventoryHelper.TryAddCurrency(snapshot.Progress, earnedCurrency);
        }

        /// <summary>
        /// Consumes exactly one unit of a non-equipment, non-gold item, and only for a player whose
        /// aggregate state shows them alive with positive HP. Without ServerPlayerStateService the
        /// use is refused.
        /// </summary>
        public bool TryApplyUseItem(PlayerID player, Item item)
        {
            if (!PrepareInventoryMutation(player))
                return false;

            // Equipment and gold are rejected here because using an item only removes a single
            // unit from the bag.
            if (item == null ||
                item.item_ID <= 0 ||
                item.equipment_Type != EquipmentType.Null ||
                item.gold ||
                !_snapshots.TryGetValue(player, out var snapshot))
            {
                return false;
            }

            if (ServerPlayerStateService.Current == null ||
                !ServerPlayerStateService.Current.TryGet(player, out var state) ||
                state.Status == null ||
                state.Status.isDead ||
                state.Status.currentHp <= 0)
            {
                return false;
            }

            return BagInventoryHelper.RemoveItem(snapshot.Progress, item.item_ID, 1);
        }

        /// <summary>
        /// Adds an item with the type and bottle values from the given Item definition. Zero or
        /// negative amounts are refused.
        /// </summary>
        public bool TryGrantItem(PlayerID player, Item item, int amount)
        {
            if (!PrepareInventoryMutation(player))
                return false;

            if (item == null || amount <= 0 || !_snapshots.TryGetValue(player, out var snapshot))
                return false;

            return BagInventoryHelper.TryAddItem(snapshot.Progress, item.item_ID, amount, item.equipment_Type, item.bottle_Type);
        }

        /// <summary>
        /// Adds currency to the bag. Non-positive amounts and players without a snapshot return
        /// false.
        /// </summary>
        public bool TryGrantCurrency(PlayerID player, int amount)
        {
            if (!PrepareInventoryMutation(player))
                return false;

            if (amount <= 0 || !_snapshots.TryGetValue(player, out var snapshot))
                return false;

            return BagInventoryHelper.TryAddCurrency(snapshot.Progress, amount);
        }

        /// <summary>
        /// Capacity check only. Unlike TryGrantCurrency it does not consult the trade service, so
        /// it can return true while a grant would still be refused during a trade.
        /// </summary>
        public bool CanGrantCurrency(PlayerID player, int amount)
        {
            return amount > 0 &&
                   _snapshots.TryGetValue(player, out var snapshot) &&
                   BagInventoryHelper.CanAddCurrency(snapshot.Progress, amount);
        }

        /// <summary>
        /// Removes an amount by item id alone, without an Item definition. Non-positive ids or
        /// amounts are refused.
        /// </summary>
        public bool TryConsumeItem(PlayerID player, int itemId, int amount)
        {
            if (!PrepareInventoryMutation(player))
                return false;

            if (itemId <= 0 || amount <= 0 || !_snapshots.TryGetValue(player, out var snapshot))
                return false;

            return BagInventoryHelper.RemoveItem(snapshot.Progress, itemId, amount);
        }

        /// <summary>
        /// Bag and warehouse storage are prepared before counting, so the warehouse list can be
        /// read. The item leaves the bag only after the source count and warehouse space have both
        /// been confirmed. If the warehouse add still fails, the same amount is added back to the
        /// bag and the request reports a rollback.
        /// </summary>
        public bool TryMoveToWarehouse(PlayerID player, Item item, int amount, out string rejectionReason)
        {
            rejectionReason = null;
            if (!PrepareInventoryMutation(player))
            {
                rejectionReason = "player_trade_in_progress";
                return false;
            }

            if (item == null || amount <= 0)
            {
                rejectionReason = item == null ? "item_not_found" : "invalid_amount";
                return false;
            }

            if (!_snapshots.TryGetValue(player, out var snapshot))
            {
                rejectionReason = "bag_snapshot_missing";
                return false;
            }

            BagInventoryHelper.EnsureBagStorage(snapshot.Progress);
            EnsureWarehouseStorage(snapshot.Progress, snapshot.WarehouseSlotCount);
            int sourceCount = GetSnapshotItemCount(snapshot.Progress, item.item_ID);
            if (sourceCount < amount)
            {
                rejectionReason = $"insufficient_source sourceCount={sourceCount}";
                return false;
            }

            if (!CanAddToWarehouse(snapshot.Progress, item.item_ID, item.equipment_Type, amount))
            {
                // The reason includes the warehouse slot count to show how large the full
                // warehouse was.
                rejectionReason = $"warehouse_full slots={snapshot.Progress.warehouseItem.Count}";
                return false;
            }

            if (!BagInventoryHelper.RemoveItem(snapshot.Progress, item.item_ID, amount))
            {
                rejectionReason = "source_remove_failed";
                return false;
            }

            if (TryAddWarehouseItem(snapshot.Progress, item.item_ID, amount, item.equipment_Type, item.bottle_Type))
                return true;

            BagInventoryHelper.TryAddItem(snapshot.Progress, item.item_ID, amount, item.equipment_Type, item.bottle_Type);
            rejectionReason = "warehouse_add_failed_rolled_back";
            return false;
        }

        /// <summary>
        /// Checks that the warehouse holds enough and that the bag can take the amount, then
        /// removes from the warehouse and adds to the bag. The result is the bag add result.
        /// </summary>
        public bool TryTakeFromWarehouse(PlayerID player, Item item, int amount)
        {
            if (!PrepareInventoryMutation(player))
                return false;

            if (item == null || amount <= 0 || !_snapshots.TryGetValue(player, out var snapshot))
                return false;

            BagInventoryHelper.EnsureBagStorage(snapshot.Progress);
            EnsureWarehouseStorage(snapshot.Progress, snapshot.WarehouseSlotCount);
            if (GetWarehouseItemCount(snapshot.Progress, item.item_ID) < amount ||
                !BagInventoryHelper.CanAddItem(snapshot.Progress, item.item_ID, item.equipment_Type, amount))
            {
                return false;
            }

            if (!RemoveWarehouseItem(snapshot.Progress, item.item_ID, amount))
                return false;

            return BagInventoryHelper.TryAddItem(snapshot.Progress, item.item_ID, amount, item.equipment_Type, item.bottle_Type);
        }

        /// <summary>
        /// Sets the warehouse total for a stackable (non-equipment) item by moving only the
        /// difference. With 5 stored, desired 8 moves 3 from the bag and desired 2 takes 3 back, so
        /// appliedAmount is 3 in both cases. An equal amount succeeds with appliedAmount 0.
        /// appliedAmount holds the difference even when the move fails.
        /// </summary>
        public bool TrySetWarehouseStackAmount(PlayerID player, Item item, int desiredAmount, out int appliedAmount, out string rejectionReason)
        {
            appliedAmount = 0;
            rejectionReason = null;
            if (!PrepareInventoryMutation(player))
            {
                rejectionReason = "player_trade_in_progress";
                return false;
            }

            if (item == null || item.item_ID <= 0 || item.equipment_Type != EquipmentType.Null || desiredAmount < 0)
            {
                rejectionReason = item == null ? "item_not_found" : "invalid_stack_request";
                return false;
            }

            if (!_snapshots.TryGetValue(player, out var snapshot))
            {
                rejectionReason = "bag_snapshot_missing";
                return false;
            }

            BagInventoryHelper.EnsureBagStorage(snapshot.Progress);
            EnsureWarehouseStorage(snapshot.Progress, snapshot.WarehouseSlotCount);

            int currentAmount = GetWarehouseItemCount(snapshot.Progress, item.item_ID);
            if (currentAmount == desiredAmount)
                return true;

            if (desiredAmount > currentAmount)
            {
                appliedAmount = desiredAmount - currentAmount;
                // The move runs the full TryMoveToWarehouse path again, including the trade check
                // and its rejection reasons.
                return TryMoveToWarehouse(player, item, appliedAmount, out rejectionReason);
            }

            appliedAmount = currentAmount - desiredAmount;
            if (TryTakeFromWarehouse(player, item, appliedAmount))
                return true;

            rejectionReason = "warehouse_take_failed";
            return false;
        }

        /// <summary>
        /// Compares the amount with the single entry that GetBag returns for the id.
        /// GetSnapshotItemCount, by contrast, sums every matching slot. A missing entry refuses the
        /// drop.
        /// </summary>
        public bool CanApplyDrop(PlayerID player, int itemId, int amount)
        {
            if (!PrepareInventoryMutation(player))
                return false;

            if (amount <= 0 || !_snapshots.TryGetValue(player, out var snapshot))
                return false;

            var bag = snapshot.Progress.GetBag(itemId);
            return bag != null && bag.item_amount >= amount;
        }

        /// <summary>
        /// CanApplyDrop already ran the trade check and found the snapshot, so the indexer here
        /// finds the entry.
        /// </summary>
        public bool TryApplyDrop(PlayerID player, int itemId, int amount)
        {
            if (!CanApplyDrop(player, itemId, amount))
                return false;

            return BagInventoryHelper.RemoveItem(_snapshots[player].Progress, itemId, amount);
        }

        /// <summary>
        /// Picks items to lose on death without changing the inventory. Each round walks bag slots
        /// and then equipment slots, and each occupied source not yet picked is drawn when
        /// Random.Range(0,100) falls below chancePercent. At 25 that is about one draw in four per
        /// source per round. Extra rounds give skipped sources more chances, maxDrops caps the
        /// list, and the count is returned.
        /// </summary>
        public int RollDeathDropCandidates(
            PlayerID player,
            float chancePercent,
            int rounds,
            int maxDrops,
            List<DeathDropCandidate> results)
        {
            // Clearing before validation leaves results empty on every early return.
            results?.Clear();
            if (results == null ||
                chancePercent <= 0 ||
                rounds <= 0 ||
                maxDrops <= 0 ||
                !_snapshots.TryGetValue(player, out var snapshot))
            {
                return 0;
            }

            for (int round = 0; round < rounds && results.Count < maxDrops; round++)
            {
                // The bag list is read again each round, so a list replaced in the meantime is
                // picked up.
                var bagItems = snapshot.Progress?.bagItem;
                if (bagItems != null)
                {
                    for (int i = 0; i < bagItems.Count && results.Count < maxDrops; i++)
                    {
                        var slot = bagItems[i];
                        if (slot == null || slot.item_id <= 0 || slot.item_amount <= 0)
                            continue;
                        if (HasSelectedBagSource(results, i))
                            continue;
                        if (UnityEngine.Random.Range(0f, 100f) >= chancePercent)
                            continue;

                        // The stack amount is a long and is clamped to int for the candidate. A
                        // later TryApplyDeathBagDrop removes that many.
                        results.Add(DeathDropCandidate.FromBag(slot.item_id, BagInventoryHelper.ClampToInt(slot.item_amount), i));
                    }
                }

                // Equipment slots of type Null or with no item are skipped, and players with no
                // equipment entry contribute bag items only.
                if (_equipmentSnapshots.TryGetValue(player, out var equipment) &&
                    equipment?.slotEquipment != null)
                {
                    for (int i = 0; i < equipment.slotEquipment.Count && results.Count < maxDrops; i++)
                    {
                        var slot = equipment.slotEquipment[i];
                        if (slot == null || slot.item_id <= 0 || slot.equipmentType == EquipmentType.Null)
                            continue;
                        if (HasSelectedEquipment(results, i))
                            continue;
                        if (UnityEngine.Random.Range(0f, 100f) >= chancePercent)
                            continue;

                        results.Add(DeathDropCandidate.FromEquipment(slot.item_id, slot.equipmentType, i));
                    }
                }
            }

            return results.Count;
        }

        /// <summary>
        /// Linear scan that stops each bag slot from being chosen twice across rounds. Equipment
        /// candidates with the same index are ignored.
        /// </summary>
        private static bool HasSelectedBagSource(List<DeathDropCandidate> candidates, int sourceIndex)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                var candidate = candidates[i];
                if (!candidate.IsEquipment && candidate.SourceIndex == sourceIndex)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same scan for equipment slots, ignoring bag candidates.
        /// </summary>
        private static bool HasSelectedEquipment(List<DeathDropCandidate> candidates, int sourceIndex)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                var candidate = candidates[i];
                if (candidate.IsEquipment && candidate.SourceIndex == sourceIndex)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Applies one rolled bag drop to the exact slot it came from. The slot must still hold the
        /// same id and at least the amount, so a slot that changed after the roll is refused. Only
        /// that slot is reduced. A slot that reaches zero is reset to the empty form that
        /// ClearWarehouseItem also uses.
        /// </summary>
        public bool TryApplyDeathBagDrop(PlayerID player, int sourceIndex, int itemId, int amount)
        {
            if (!(PlayerTradeService.Current?.PrepareInventoryMutation(player) ?? true))
                return false;

            if (sourceIndex < 0 ||
                itemId <= 0 ||
                amount <= 0 ||
                !_snapshots.TryGetValue(player, out var snapshot) ||
                snapshot.Progress?.bagItem == null ||
                sourceIndex >= snapshot.Progress.bagItem.Count)
            {
                return false;
            }

            var bag = snapshot.Progress.bagItem[sourceIndex];
            if (bag == null || bag.item_id != itemId || bag.item_amount < amount)
                return false;

            bag.item_amount -= amount;
            if (bag.item_amount > 0)
                return true;

            // Every field is reset, not just the id, so an emptied slot keeps no stale equipment
            // or bottle type for later adds or repairs.
            bag.item_id = 0;
            bag.item_amount = 0;
            bag.equipmentType = EquipmentType.Null;
            bag.typeBottle = BottleType.Null;
            bag.isEquip = false;
            bag.isItem = false;
            return true;
        }

        /// <summary>
        /// Empties the first slot holding this id with this type by setting its item id to 0. The
        /// slot keeps its equipmentType, so the layout stays intact. The item is not put into the
        /// bag.
        /// </summary>
        public bool TryApplyDeathEquipmentDrop(PlayerID player, int itemId, EquipmentType equipmentType)
        {
            if (!(PlayerTradeService.Current?.PrepareInventoryMutation(player) ?? true))
                return false;

            if (itemId <= 0 ||
                equipmentType == EquipmentType.Null ||
                !_equipmentSnapshots.TryGetValue(player, out var equipment) ||
                equipment?.slotEquipment == null)
            {
                return false;
            }

            for (int i = 0; i < equipment.slotEquipment.Count; i++)
            {
                var slot = equipment.slotEquipment[i];
                if (slot == null || slot.item_id != itemId || slot.equipmentType != equipmentType)
                    continue;
                slot.item_id = 0;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validates before mutating. Every required entry must be valid, and the bag must hold the
        /// summed need for each id. If success is true, the bag must also be able to take
        /// countCrafted of the result. Ingredients are then consumed whether or not the craft
        /// succeeded, and a failed craft returns true once they are gone, without adding anything.
        /// </summary>
        public bool TryApplyCraft(PlayerID player, Item targetItem, bool success)
        {
            if (!(PlayerTradeService.Current?.PrepareInventoryMutation(player) ?? true))
                return false;

            if (targetItem == null ||
                !targetItem.canBeCrafted ||
                targetItem.requiredItems == null ||
                targetItem.countCrafted <= 0 ||
                !_snapshots.TryGetValue(player, out var snapshot))
            {
                return false;
            }

            for (int i = 0; i < targetItem.requiredItems.Count; i++)
            {
                var required = targetItem.requiredItems[i];
                if (required == null || required.itemID <= 0 || required.amount <= 0)
                    return false;
                // The summed need covers recipes that list one id twice. Entries of id 7 for 2 and
                // 3 require 5 in the bag, not just 3.
                if (GetSnapshotItemCount(snapshot.Progress, required.itemID) <
                    GetRequiredAmountForItem(targetItem, required.itemID))
                {
                    return false;
                }
            }

            if (success && !BagInventoryHelper.CanAddItem(
                    snapshot.Progress,
                    targetItem.item_ID,
                    targetItem.equipment_Type,
                    targetItem.countCrafted))
            {
                return false;
            }

            for (int i = 0; i < targetItem.requiredItems.Count; i++)
            {
                var required = targetItem.requiredItems[i];
                if (!BagInventoryHelper.RemoveItem(snapshot.Progress, required.itemID, required.amount))
                    return false;
            }

            return !success || BagInventoryHelper.TryAddItem(
                snapshot.Progress,
                targetItem.item_ID,
                targetItem.countCrafted,
                targetItem.equipment_Type,
                targetItem.bottle_Type);
        }

        /// <summary>
        /// Serializes a clone rather than the live progress.
        /// </summary>
        public bool TryGetSnapshotPayload(PlayerID player, out string payload)
        {
            payload = null;
            if (!_snapshots.TryGetValue(player, out var snapshot) || snapshot.Progress == null)
                return false;

            payload = JsonConvert.SerializeObject(CloneBagProgress(snapshot.Progress));
            return true;
        }

        /// <summary>
        /// Hands out a detached copy that the caller can edit freely. Changes reach the service
        /// only through TryCommitInventory.
        /// </summary>
        public bool TryCloneInventory(PlayerID player, out BagProgress progress)
        {
            progress = null;
            if (!_snapshots.TryGetValue(player, out var snapshot) || snapshot.Progress == null)
                return false;

            progress = CloneBagProgress(snapshot.Progress);
            return progress != null;
        }

        /// <summary>
        /// Replaces the stored progress with the given object itself after preparing it for the
        /// class's bag slot count. The caller should not keep editing the object after the commit
        /// unless it means to change the live inventory.
        /// </summary>
        public bool TryCommitInventory(PlayerID player, BagProgress progress)
        {
            if (progress == null || !_snapshots.TryGetValue(player, out var snapshot))
                return false;

            BagInventoryHelper.EnsureBagStorage(progress, snapshot.BagSlotCount);
            snapshot.Progress = progress;
            return true;
        }

        /// <summary>
        /// The protocol builder receives a clone, so nothing it does to the object reaches the
        /// stored inventory.
        /// </summary>
        public bool TryBuildInventorySnapshot(PlayerID player, uint sequence, out InventorySnapshot snapshot)
        {
            snapshot = default;
            if (!_snapshots.TryGetValue(player, out var snapshotState) || snapshotState.Progress == null)
                return false;

            snapshot = PlayerStateSnapshotProtocol.BuildInventory(CloneBagProgress(snapshotState.Progress), sequence);
            return true;
        }

        /// <summary>
        /// With no trade service registered, mutations are allowed. Several public methods inline
        /// the same expression instead of calling this helper.
        /// </summary>
        private static bool PrepareInventoryMutation(PlayerID player)
        {
            return Server.Trade.PlayerTradeService.Current?.PrepareInventoryMutation(player) ?? true;
        }

        /// <summary>
        /// Because CloneEquipmentSnapshot falls back to a default layout, this can succeed for a
        /// player with no equipment entry and then reports that layout.
        /// </summary>
        public bool TryBuildEquipmentSnapshot(PlayerID player, uint sequence, out EquipmentSnapshot snapshot)
        {
            snapshot = default;
            var equipment = CloneEquipmentSnapshot(player);
            if (equipment?.slotEquipment == null)
                return false;

            snapshot = PlayerStateSnapshotProtocol.BuildEquipment(equipment, sequence);
            return true;
        }

        /// <summary>
        /// Requires a non-blank token, either the argument or the one captured at load, although
        /// the token is not otherwise used here. The inventory is copied into the aggregate state
        /// only when that state is found. TrySave is attempted whenever the service exists, and the
        /// outcome is logged.
        /// </summary>
        public bool TrySaveSnapshot(PlayerID player, string heroToken)
        {
            if (!_snapshots.TryGetValue(player, out var snapshot) ||
                snapshot.Progress == null ||
                string.IsNullOrWhiteSpace(heroToken ?? snapshot.HeroToken))
            {
                return false;
            }

            if (ServerPlayerStateService.Current != null &&
                ServerPlayerStateService.Current.TryGet(player, snapshot.HeroId, out var state))
            {
                state.SetInventory(snapshot.Progress);
            }

            bool saved = ServerPlayerStateService.Current != null &&
                         ServerPlayerStateService.Current.TrySave(player, snapshot.HeroId);
            if (saved)
                Server.Diagnostics.ServerAuthorityLog.Info(
                    player, snapshot.HeroId, "inventory.persist", "result=success");
            else
                Server.Diagnostics.ServerAuthorityLog.Error(
                    player, snapshot.HeroId, "inventory.persist", "result=failed");
            return saved;
        }

        /// <summary>
        /// Sums positive amounts of an id across bag slots only, clamping each step to int. Stacks
        /// of 30 and 40 give 70. Warehouse contents are never included.
        /// </summary>
        private static int GetSnapshotItemCount(BagProgress progress, int itemId)
        {
            if (progress?.bagItem == null)
                return 0;

            int amount = 0;
            for (int i = 0; i < progress.bagItem.Count; i++)
            {
                var slot = progress.bagItem[i];
                if (slot != null && slot.item_id == itemId && slot.item_amount > 0)
                    amount = BagInventoryHelper.ClampToInt(amount + slot.item_amount);
            }
            return amount;
        }

        /// <summary>
        /// Returns true for any loaded player with a positive id, even when the count is 0. False
        /// means no snapshot or a bad id.
        /// </summary>
        public bool TryGetItemCount(PlayerID player, int itemId, out int count)
        {
            count = 0;
            if (itemId <= 0 || !_snapshots.TryGetValue(player, out var snapshot))
                return false;

            count = GetSnapshotItemCount(snapshot.Progress, itemId);
            return true;
        }

        /// <summary>
        /// Adds up the amounts of every valid recipe entry with this id.
        /// </summary>
        private static int GetRequiredAmountForItem(Item targetItem, int itemId)
        {
            int amount = 0;
            for (int i = 0; i < targetItem.requiredItems.Count; i++)
            {
                var required = targetItem.requiredItems[i];
                if (required != null && required.itemID == itemId && required.amount > 0)
                    amount += required.amount;
            }
            return amount;
        }

        /// <summary>
        /// True when the GetBag entry for the id has a positive amount and the same type, or when
        /// the item is equipped in a slot of that type.
        /// </summary>
        public bool HasItem(PlayerID player, int itemId, EquipmentType equipmentType)
        {
            if (itemId <= 0 || !_snapshots.TryGetValue(player, out var snapshot))
                return false;

            var bag = snapshot.Progress.GetBag(itemId);
            return (bag != null && bag.item_amount > 0 && bag.equipmentType == equipmentType) ||
                   HasEquippedItem(player, itemId, equipmentType);
        }

        /// <summary>
        /// Like GetSnapshotItemCount, but only counts slots whose equipment type matches. Returns 0
        /// for a missing player or bag.
        /// </summary>
        public int GetItemCount(PlayerID player, int itemId, EquipmentType equipmentType)
        {
            if (itemId <= 0 || !_snapshots.TryGetValue(player, out var snapshot) || snapshot.Progress?.bagItem == null)
                return 0;

            int amount = 0;
            for (int i = 0; i < snapshot.Progress.bagItem.Count; i++)
            {
                var bag = snapshot.Progress.bagItem[i];
                if (bag != null && bag.item_id == itemId && bag.item_amount > 0 && bag.equipmentType == equipmentType)
                    amount = BagInventoryHelper.ClampToInt(amount + bag.item_amount);
            }

            return amount;
        }

        /// <summary>
        /// The level is the one captured when the state was loaded. A level of 0 is reported as a
        /// failure.
        /// </summary>
        public bool TryGetPlayerLevel(PlayerID player, out int playerLevel)
        {
            playerLevel = 0;
            if (!_snapshots.TryGetValue(player, out var snapshot))
                return false;

            playerLevel = snapshot.PlayerLevel;
            return playerLevel > 0;
        }

        /// <summary>
        /// Matches both id and slot type, so the same id equipped under another type does not
        /// count.
        /// </summary>
        public bool HasEquippedItem(PlayerID player, int itemId, EquipmentType equipmentType)
        {
            if (itemId <= 0 ||
                !_equipmentSnapshots.TryGetValue(player, out var equipmentProgress) ||
                equipmentProgress?.slotEquipment == null)
            {
                return false;
            }

            for (int i = 0; i < equipmentProgress.slotEquipment.Count; i++)
            {
                var slot = equipmentProgress.slotEquipment[i];
                if (slot != null && slot.item_id == itemId && slot.equipmentType == equipmentType)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Applies a full equipment list by index, built on clones through the private
        /// TryBuildEquipmentSnapshot. Only on success are both stored objects replaced, so a
        /// rejected list leaves bag and equipment unchanged.
        /// </summary>
        public bool TryApplyEquipmentSnapshot(PlayerID player, IReadOnlyList<int> equippedItemIds)
        {
            if (!(PlayerTradeService.Current?.PrepareInventoryMutation(player) ?? true))
                return false;

            if (!TryBuildEquipmentSnapshot(player, equippedItemIds, out var nextEquipment, out var nextBag))
                return false;

            _snapshots[player].Progress = nextBag;
            _equipmentSnapshots[player] = nextEquipment;
            return true;
        }

        /// <summary>
        /// Works on clones in this order: check the catalog type, take one unit from the bag, clear
        /// conflicting hand slots into the bag, find the target slot, return its previous item,
        /// then commit. Taking the unit first frees bag space before anything is returned. On any
        /// failure the clones are dropped and the stored state stays as it was.
        /// </summary>
        public bool TryEquipItem(PlayerID player, int itemId, EquipmentType equipmentType)
        {
            if (!(PlayerTradeService.Current?.PrepareInventoryMutation(player) ?? true))
                return false;

            if (itemId <= 0 ||
                equipmentType == EquipmentType.Null ||
                Menu.ItemData.instance == null ||
                !_snapshots.TryGetValue(player, out var snapshot))
            {
                return false;
            }

            var definition = Menu.ItemData.instance.Get_Item(itemId);
            // The catalog type must equal the requested slot type, so an item cannot be placed in
            // a slot of another kind.
            if (definition == null || definition.equipment_Type != equipmentType)
                return false;

            var nextEquipment = CloneEquipmentSnapshot(player);
            if (nextEquipment?.slotEquipment == null)
                return false;

            var nextBag = CloneBagProgress(snapshot.Progress);
            if (nextBag?.bagItem == null || !BagInventoryHelper.RemoveItem(nextBag, itemId, 1))
                return false;

            if (!TryClearConflictingWeaponSlots(nextEquipment, nextBag, equipmentType))
                return false;

            var slot = FindEquipmentSlot(nextEquipment, equipmentType);
            if (slot == null)
                return false;

            // Equipping the item already in the slot is refused. The unit taken from the cloned
            // bag is discarded with the clones.
            if (slot.item_id == itemId)
                return false;
            if (slot.item_id > 0 && !TryReturnEquippedItemToBag(nextBag, slot.item_id))
                return false;

            slot.item_id = itemId;
            CommitEquipmentChange(player, nextEquipment, nextBag);
            return true;
        }

        /// <summary>
        /// Checks that the slot of that type holds exactly this id, puts one unit into a cloned bag
        /// using catalog metadata, empties the slot and commits both clones together.
        /// </summary>
        public bool TryUnequipItem(PlayerID player, int itemId, EquipmentType equipmentType)
        {
            if (!(PlayerTradeService.Current?.PrepareInventoryMutation(player) ?? true))
                return false;

            if (itemId <= 0 ||
                equipmentType == EquipmentType.Null ||
                !_snapshots.TryGetValue(player, out var snapshot))
            {
                return false;
            }

            var nextEquipment = CloneEquipmentSnapshot(player);
            if (nextEquipment?.slotEquipment == null)
                return false;

            var slot = FindEquipmentSlot(nextEquipment, equipmentType);
            if (slot == null || slot.item_id != itemId)
                return false;

            var nextBag = CloneBagProgress(snapshot.Progress);
            if (nextBag?.bagItem == null || !TryReturnEquippedItemToBag(nextBag, itemId))
                return false;

            slot.item_id = 0;
            CommitEquipmentChange(player, nextEquipment, nextBag);
            return true;
        }

        /// <summary>
        /// Dry run of TryApplyEquipmentSnapshot. It runs the same build and discards the result,
        /// and it does not consult the trade service.
        /// </summary>
        public bool CanApplyEquipmentSnapshot(PlayerID player, IReadOnlyList<int> equippedItemIds)
        {
            return TryBuildEquipmentSnapshot(player, equippedItemIds, out _, out _);
        }

        /// <summary>
        /// Serializes the cloned equipment, or the default layout when none is stored.
        /// </summary>
        public bool TryGetEquipmentSnapshotPayload(PlayerID player, out string payload)
        {
            payload = null;
            var equipment = CloneEquipmentSnapshot(player);
            if (equipment?.slotEquipment == null)
                return false;

            payload = JsonConvert.SerializeObject(equipment);
            return true;
        }

        /// <summary>
        /// Writes each slot's item id at index equipment type value minus one. A slot type with
        /// value 1 fills index 0, and types falling outside the array are skipped. The array is
        /// zeroed first, so it is also all zeros when the method returns false.
        /// </summary>
        public bool TryGetEquipmentItemIds(PlayerID player, int[] itemIds)
        {
            if (itemIds == null)
                return false;

            System.Array.Clear(itemIds, 0, itemIds.Length);
            var equipment = CloneEquipmentSnapshot(player);
            if (equipment?.slotEquipment == null)
                return false;

            for (int i = 0; i < equipment.slotEquipment.Count; i++)
            {
                var slot = equipment.slotEquipment[i];
                if (slot == null)
                    continue;

                int arrayIndex = (int)slot.equipmentType - 1;
                if (arrayIndex >= 0 && arrayIndex < itemIds.Length)
                    itemIds[arrayIndex] = slot.item_id;
            }

            return true;
        }

        /// <summary>
        /// Same guard and save flow as TrySaveSnapshot, but it writes both the inventory and a
        /// cloned equipment layout into the aggregate state before saving. The payload call only
        /// confirms that an equipment layout is available.
        /// </summary>
        public bool TrySaveEquipmentSnapshot(PlayerID player, string heroToken)
        {
            if (!_snapshots.TryGetValue(player, out var snapshot) ||
                string.IsNullOrWhiteSpace(heroToken ?? snapshot.HeroToken) ||
                !TryGetEquipmentSnapshotPayload(player, out _))
            {
                return false;
            }

            if (ServerPlayerStateService.Current != null &&
                ServerPlayerStateService.Current.TryGet(player, snapshot.HeroId, out var state))
            {
                state.SetInventory(snapshot.Progress);
                state.SetEquipment(CloneEquipmentSnapshot(player));
            }

            bool saved = ServerPlayerStateService.Current != null &&
                         ServerPlayerStateService.Current.TrySave(player, snapshot.HeroId);
            if (saved)
                Server.Diagnostics.ServerAuthorityLog.Info(
                    player, snapshot.HeroId, "equipment.persist", "result=success");
            else
                Server.Diagnostics.ServerAuthorityLog.Error(
                    player, snapshot.HeroId, "equipment.persist", "result=failed");
            return saved;
        }

        /// <summary>
        /// For each typed slot, compares the current id with the list entry for its type. A change
        /// takes one of the wanted item from the cloned bag and returns the old item to it using
        /// catalog metadata. A slot holding 12 with a wanted 30 loses one 30 from the bag and gains
        /// one 12. A wanted 0 only returns the old item. Any failure nulls both outputs.
        /// </summary>
        private bool TryBuildEquipmentSnapshot(
            PlayerID player,
            IReadOnlyList<int> equippedItemIds,
            out SlotProgress nextEquipment,
            out BagProgress nextBag)
        {
            nextEquipment = null;
            nextBag = null;
            if (equippedItemIds == null || !_snapshots.TryGetValue(player, out var snapshot))
                return false;

            nextEquipment = CloneEquipmentSnapshot(player);
            if (nextEquipment?.slotEquipment == null)
                return false;

            nextBag = CloneBagProgress(snapshot.Progress);
            if (nextBag?.bagItem == null)
                return false;

            for (int i = 0; i < nextEquipment.slotEquipment.Count; i++)
            {
                var slot = nextEquipment.slotEquipment[i];
                if (slot == null || slot.equipmentType == EquipmentType.Null)
                    continue;

                // Types with no entry in the list read as 0, which counts as an empty slot and
                // unequips whatever is there.
                int wantedItemId = GetEquippedItemId(equippedItemIds, slot.equipmentType);
                if (slot.item_id == wantedItemId)
                    continue;

                // Legacy swap path. A client may already have moved the items in its own bag
                // before sending the equipment list. The wanted item must still be taken from the
                // bag, otherwise the request is rejected.
                bool legacyBagAlreadyApplied = false;
                if (wantedItemId > 0 && !BagInventoryHelper.RemoveItem(nextBag, wantedItemId, 1))
                {
                    // Nothing was removed for the wanted item, so it cannot be equipped.
                    if (!legacyBagAlreadyApplied)
                    {
                        nextEquipment = null;
                        nextBag = null;
                        return false;
                    }
                }

                // The old item goes back with its catalog type and bottle. An unknown id, or a
                // missing catalog, rejects the whole list rather than losing the item.
                if (slot.item_id > 0)
                {
                    var oldDefinition = ItemData.instance != null ? ItemData.instance.Get_Item(slot.item_id) : null;
                    if (oldDefinition == null)
                    {
                        nextEquipment = null;
                        nextBag = null;
                        return false;
                    }

                    if (!legacyBagAlreadyApplied &&
                        !BagInventoryHelper.TryAddItem(nextBag, oldDefinition.item_ID, 1, oldDefinition.equipment_Type, oldDefinition.bottle_Type))
                    {
                        nextEquipment = null;
                        nextBag = null;
                        return false;
                    }
                }

                // The slot is changed only after the bag side succeeded, so a failure above leaves
                // this slot at its old id on the clone that is about to be discarded.
                slot.item_id = wantedItemId;
            }

            return true;
        }

        /// <summary>
        /// Swaps in both clones together. The snapshot indexer assumes the player entry exists,
        /// which every caller has already confirmed.
        /// </summary>
        private void CommitEquipmentChange(
            PlayerID player,
            SlotProgress nextEquipment,
            BagProgress nextBag)
        {
            _snapshots[player].Progress = nextBag;
            _equipmentSnapshots[player] = nextEquipment;
        }

        /// <summary>
        /// Returns the first slot of the given type. Null slots are skipped, and null is returned
        /// when no slot matches.
        /// </summary>
        private static Game.Slot.SlotEquipment FindEquipmentSlot(SlotProgress equipmentProgress, EquipmentType equipmentType)
        {
            if (equipmentProgress?.slotEquipment == null)
                return null;

            for (int i = 0; i < equipmentProgress.slotEquipment.Count; i++)
            {
                var slot = equipmentProgress.slotEquipment[i];
                if (slot != null && slot.equipmentType == equipmentType)
                    return slot;
            }

            return null;
        }

        /// <summary>
        /// Keeps one-handed and two-handed weapons apart. Equipping Left_Hand or Right_Hand empties
        /// Two_Hand, and equipping Two_Hand empties both hands. Emptied items go into the bag, and
        /// other types need no clearing.
        /// </summary>
        private static bool TryClearConflictingWeaponSlots(
            SlotProgress equipmentProgress,
            BagProgress bagProgress,
            EquipmentType nextType)
        {
            if (nextType == EquipmentType.Left_Hand || nextType == EquipmentType.Right_Hand)
                return TryClearEquipmentSlot(equipmentProgress, bagProgress, EquipmentType.Two_Hand);

            // The && stops after the first failed clear. The caller then discards the partly
            // changed clones.
            return nextType != EquipmentType.Two_Hand ||
                   (TryClearEquipmentSlot(equipmentProgress, bagProgress, EquipmentType.Left_Hand) &&
                    TryClearEquipmentSlot(equipmentProgress, bagProgress, EquipmentType.Right_Hand));
        }

        /// <summary>
        /// A missing or empty slot counts as cleared. An occupied slot is emptied only after its
        /// item fits back into the bag.
        /// </summary>
        private static bool TryClearEquipmentSlot(
            SlotProgress equipmentProgress,
            BagProgress bagProgress,
            EquipmentType equipmentType)
        {
            var slot = FindEquipmentSlot(equipmentProgress, equipmentType);
            if (slot == null || slot.item_id <= 0)
                return true;

            if (!TryReturnEquippedItemToBag(bagProgress, slot.item_id))
                return false;

            slot.item_id = 0;
            return true;
        }

        /// <summary>
        /// Builds the returned item from the catalog, not from the slot, so its type and bottle
        /// values match the definition. It fails when the catalog or the definition is missing.
        /// </summary>
        private static bool TryReturnEquippedItemToBag(BagProgress bagProgress, int itemId)
        {
            var definition = ItemData.instance != null ? ItemData.instance.Get_Item(itemId) : null;
            return definition != null &&
                   BagInventoryHelper.TryAddItem(
                       bagProgress,
                       definition.item_ID,
                       1,
                       definition.equipment_Type,
                       definition.bottle_Type);
        }

        /// <summary>
        /// Copies only equipmentType and item_id for each slot and keeps null slots as null, in the
        /// same order. Without a stored layout it copies a freshly default-initialized SlotProgress
        /// instead.
        /// </summary>
        private SlotProgress CloneEquipmentSnapshot(PlayerID player)
        {
            if (!_equipmentSnapshots.TryGetValue(player, out var equipment) ||
                equipment?.slotEquipment == null)
            {
                equipment = new SlotProgress();
                equipment.InitializeDefault();
            }

            var clone = new SlotProgress
            {
                slotEquipment = new List<Game.Slot.SlotEquipment>(equipment.slotEquipment.Count)
            };
            for (int i = 0; i < equipment.slotEquipment.Count; i++)
            {
                var slot = equipment.slotEquipment[i];
                clone.slotEquipment.Add(slot == null ? null : new Game.Slot.SlotEquipment
                {
                    equipmentType = slot.equipmentType,
                    item_id = slot.item_id
                });
            }

            return clone;
        }

        /// <summary>
        /// The source is passed to EnsureBagStorage before its bag count is read. Null bag or
        /// warehouse slots become new empty Bag objects, and a missing warehouse becomes an empty
        /// list. Six fields are copied per slot.
        /// </summary>
        private static BagProgress CloneBagProgress(BagProgress progress)
        {
            if (progress == null)
                return null;

            BagInventoryHelper.EnsureBagStorage(progress);
            var clone = new BagProgress
            {
                bagItem = new List<Game.Bag.Bag>(progress.bagItem.Count),
                warehouseItem = progress.warehouseItem != null
                    ? new List<Game.Bag.Bag>(progress.warehouseItem.Count)
                    : new List<Game.Bag.Bag>()
            };
            for (int i = 0; i < progress.bagItem.Count; i++)
            {
                var item = progress.bagItem[i];
                clone.bagItem.Add(item == null ? new Game.Bag.Bag() : new Game.Bag.Bag
                {
                    equipmentType = item.equipmentType,
                    typeBottle = item.typeBottle,
                    isEquip = item.isEquip,
                    isItem = item.isItem,
                    item_amount = item.item_amount,
                    item_id = item.item_id
                });
            }

            if (progress.warehouseItem != null)
            {
                for (int i = 0; i < progress.warehouseItem.Count; i++)
                {
                    var item = progress.warehouseItem[i];
                    clone.warehouseItem.Add(item == null ? new Game.Bag.Bag() : new Game.Bag.Bag
                    {
                        equipmentType = item.equipmentType,
                        typeBottle = item.typeBottle,
                        isEquip = item.isEquip,
                        isItem = item.isItem,
                        item_amount = item.item_amount,
                        item_id = item.item_id
                    });
                }
            }

            return clone;
        }

        /// <summary>
        /// Multiplies in long and clamps to int.MaxValue. A price of 50000 for 50000 units gives
        /// 2,500,000,000, which is charged as 2147483647. Non-positive inputs give 0.
        /// </summary>
        private static int GetTotalPrice(int price, int amount)
        {
            if (price <= 0 || amount <= 0)
                return 0;

            return (int)Math.Min((long)price * amount, int.MaxValue);
        }

        /// <summary>
        /// Thin wrapper that passes the slot count to BagInventoryHelper.
        /// </summary>
        private static void EnsureWarehouseStorage(BagProgress progress, int requiredSlotCount)
        {
            BagInventoryHelper.EnsureWarehouseStorage(progress, requiredSlotCount);
        }

        /// <summary>
        /// Sums positive warehouse amounts for an id with int clamping at each step, the warehouse
        /// counterpart of GetSnapshotItemCount.
        /// </summary>
        private static int GetWarehouseItemCount(BagProgress progress, int itemId)
        {
            if (progress?.warehouseItem == null)
                return 0;

            int amount = 0;
            for (int i = 0; i < progress.warehouseItem.Count; i++)
            {
                var item = progress.warehouseItem[i];
                if (item != null && item.item_id == itemId && item.item_amount > 0)
                    amount = BagInventoryHelper.ClampToInt(amount + item.item_amount);
            }

            return amount;
        }

        /// <summary>
        /// A stackable (Null type) item fits when any warehouse slot already holds its id, with no
        /// cap on that stack, or when at least one slot is empty. Equipment needs one empty slot
        /// per unit, so 3 swords need 3 empty slots.
        /// </summary>
        private static bool CanAddToWarehouse(BagProgress progress, int itemId, EquipmentType equipmentType, int amount)
        {
            if (progress?.warehouseItem == null || amount <= 0)
                return false;

            bool isPotion = equipmentType == EquipmentType.Null;
            int emptySlotCount = 0;
            for (int i = 0; i < progress.warehouseItem.Count; i++)
            {
                var item = progress.warehouseItem[i];
                if (item == null)
                    continue;

                // Returns at the first matching stack, before the empty slots have been fully
                // counted.
                if (isPotion && item.item_id == itemId)
                    return true;

                if (item.item_id == 0)
                    emptySlotCount++;
            }

            return isPotion ? emptySlotCount > 0 : emptySlotCount >= amount;
        }

        /// <summary>
        /// Runs the same capacity check first. Stackables are merged into the first slot with the
        /// id, or else fill the first empty slot. Equipment fills empty slots one unit at a time
        /// until the amount is placed.
        /// </summary>
        private static bool TryAddWarehouseItem(BagProgress progress, int itemId, int amount, EquipmentType equipmentType, BottleType bottleType)
        {
            if (!CanAddToWarehouse(progress, itemId, equipmentType, amount))
                return false;

            if (equipmentType == EquipmentType.Null)
            {
                for (int i = 0; i < progress.warehouseItem.Count; i++)
                {
                    var item = progress.warehouseItem[i];
                    if (item != null && item.item_id == itemId)
                    {
                        // Saturating add: a stack that would pass long.MaxValue stays at
                        // long.MaxValue instead of wrapping negative.
                        item.item_amount = item.item_amount > long.MaxValue - amount
                            ? long.MaxValue
                            : item.item_amount + amount;
                        item.equipmentType = equipmentType;
                        item.typeBottle = bottleType;
                        item.isEquip = false;
                        item.isItem = false;
                        return true;
                    }
                }

                for (int i = 0; i < progress.warehouseItem.Count; i++)
                {
                    var item = progress.warehouseItem[i];
                    if (item == null || item.item_id != 0)
                        continue;

                    FillWarehouseItem(item, itemId, amount, equipmentType, bottleType);
                    return true;
                }

                return false;
            }

            int remaining = amount;
            for (int i = 0; i < progress.warehouseItem.Count; i++)
            {
                var item = progress.warehouseItem[i];
                if (item == null || item.item_id != 0)
                    continue;

                FillWarehouseItem(item, itemId, 1, equipmentType, bottleType);
                remaining--;
                if (remaining == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Takes from matching slots in list order until the amount is met, clearing slots that
        /// reach zero. With stacks of 4 and 6, removing 7 empties the first and leaves 3 in the
        /// second. It returns true only if the whole amount was found, so callers check
        /// GetWarehouseItemCount first.
        /// </summary>
        private static bool RemoveWarehouseItem(BagProgress progress, int itemId, int amount)
        {
            if (progress?.warehouseItem == null || amount <= 0)
                return false;

            int remaining = amount;
            for (int i = 0; i < progress.warehouseItem.Count && remaining > 0; i++)
            {
                var item = progress.warehouseItem[i];
                if (item == null || item.item_id != itemId || item.item_amount <= 0)
                    continue;

                int removed = Math.Min(remaining, BagInventoryHelper.ClampToInt(item.item_amount));
                item.item_amount -= removed;
                remaining -= removed;
                if (item.item_amount <= 0)
                    ClearWarehouseItem(item);
            }

            return remaining == 0;
        }

        /// <summary>
        /// Writes an item into an empty warehouse slot and resets both flags.
        /// </summary>
        private static void FillWarehouseItem(Game.Bag.Bag item, int itemId, int amount, EquipmentType equipmentType, BottleType bottleType)
        {
            item.item_id = itemId;
            item.item_amount = amount;
            item.equipmentType = equipmentType;
            item.typeBottle = bottleType;
            item.isEquip = false;
            item.isItem = false;
        }

        /// <summary>
        /// Puts a slot back to its empty form: id 0, amount 0 and Null types.
        /// </summary>
        private static void ClearWarehouseItem(Game.Bag.Bag item)
        {
            item.item_id = 0;
            item.item_amount = 0;
            item.equipmentType = EquipmentType.Null;
            item.typeBottle = BottleType.Null;
            item.isEquip = false;
            item.isItem = false;
        }

        /// <summary>
        /// Maps a slot type to the list index value minus one, the same mapping
        /// TryGetEquipmentItemIds uses. Indexes outside the list read as 0.
        /// </summary>
        private static int GetEquippedItemId(IReadOnlyList<int> equippedItemIds, EquipmentType equipmentType)
        {
            int arrayIndex = (int)equipmentType - 1;
            if (arrayIndex < 0 || arrayIndex >= equippedItemIds.Count)
                return 0;

            return equippedItemIds[arrayIndex];
        }

        /// <summary>
        /// True when any bag slot holds a positive amount of the id. Non-positive ids and a missing
        /// bag give false.
        /// </summary>
        private static bool IsLegacySwapBagAlreadyApplied(BagProgress bagProgress, int itemId)
        {
            if (itemId <= 0 || bagProgress?.bagItem == null)
                return false;

            for (int i = 0; i < bagProgress.bagItem.Count; i++)
            {
                var bag = bagProgress.bagItem[i];
                if (bag != null && bag.item_id == itemId && bag.item_amount > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the stored equipment with a fresh default layout filled from the list by type
        /// index. It does not touch the bag or check the trade service. Slot types outside the list
        /// keep the ids InitializeDefault gave them.
        /// </summary>
        public void UpdateEquipmentFromValidatedSnapshot(PlayerID player, IReadOnlyList<int> equippedItemIds)
        {
            if (equippedItemIds == null)
                return;

            var next = new SlotProgress();
            next.InitializeDefault();
            for (int i = 0; i < next.slotEquipment.Count; i++)
            {
                var slot = next.slotEquipment[i];
                // Slots are read without a null check, so this relies on InitializeDefault
                // producing non-null slots.
                int arrayIndex = (int)slot.equipmentType - 1;
                if (arrayIndex >= 0 && arrayIndex < equippedItemIds.Count)
                    slot.item_id = equippedItemIds[arrayIndex];
            }

            _equipmentSnapshots[player] = next;
        }
    }
}
