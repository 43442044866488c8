/*
 * Removes items from a player's bag or equipment, usually turning them into spawned world pickups,
 * with the server deciding and the owning client mirroring the result. A voluntary drop starts on
 * the owner, is checked against the local bag, then goes to a server RPC that validates it against
 * ServerBagSnapshotService, spawns the pickup and only then commits the snapshot change, removing
 * the pickup if the commit fails. The server then calls a target RPC on the owner that applies the
 * new snapshot or removes the item locally. Death drops keep the same spawn-then-commit order on a
 * networked session, and fall back to local dice rolls over the bag and equipment lists when no
 * NetworkManager exists. Other helpers report whether the bag has room for an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using VContainer;
using Game.EventSystem;
using Game.Bag;
using PurrNet;
using SaveData.DataStorage;
using Game.Slot;
using Server;
using Server.Diagnostics;
using Menu;
using Game.Slot.Enum;
using UI.Message;
using NorroVel.Localizations;
using PurrNet.Packing;

namespace Game
{
    [UnityEngine.Scripting.Preserve]
    public class ItemDropService : NetworkBehaviour
    {
        /// <summary>
        /// Written into each spawned pickup's DestroyForTime component by ApplyPlayerDropLifetime,
        /// so player drops last 3600 seconds (one hour).
        /// </summary>
        private const float PlayerDroppedItemLifetimeSeconds = 3600f;

        /// <summary>
        /// Prefab that is instantiated for every pickup; TrySpawnDroppedItem refuses to spawn
        /// anything while it is unassigned.
        /// </summary>
        [SerializeField] private Core.Classes.ItemObj _itemObj;
        [SerializeField] private ItemEquipService _itemEquipService;
        [Inject] public ItemData ItemsData { get; set; }
        [Inject] public Quest.QuestManager QuestManager { get; set; }
        [Inject] public BagProgress BagProgress { get; set; }
        [Inject] public SlotProgress SlotProgress { get; set; }
        [Inject] public GameEventSystem E { get; set; }

        private List<Game.Bag.Bag> BagItems => BagProgress.bagItem;
        private List<SlotEquipment> SlotEquipmentItems => SlotProgress?.slotEquipment;
        /// <summary>
        /// Drops are placed around this object's own position.
        /// </summary>
        private Transform Player => transform;
        /// <summary>
        /// Buffer reused across deaths: RollDeathDropCandidates fills it and returns how many
        /// entries are valid, so only the first candidateCount entries are read.
        /// </summary>
        private readonly List<ServerBagSnapshotService.DeathDropCandidate> _deathDropCandidates = new List<ServerBagSnapshotService.DeathDropCandidate>(2);

        private void Awake()
        {
            // Injection must run first, because every drop path uses the injected item data, bag,
            // quest and event services.
            this.InjectScope(Client.VContainer.MonoHelper.Scope);

            if (_itemEquipService == null)
            {
                // Falls back to a component on the same GameObject; later calls still use ?. or
                // null checks, because it may be missing there too.
                _itemEquipService = GetComponent<ItemEquipService>();
            }
        }

        /// <summary>
        /// Passes isNeedDelete as true, so the server removes the items from the snapshot without
        /// spawning a pickup. Nothing happens when the bag has no entry with this id.
        /// </summary>
        public void Delete_Item(int itemID, int amount = 1, bool logDrop = true)
        {
            var item = GetItemFromBag(itemID);
            if (item == null) return;

            Drop_Item(item, Vector3.zero, amount, true, logDrop);
        }

        public void Over_Drop_Item(int itemId, EquipmentType equipmentType, int amount)
        {
            var item = new Game.Bag.Bag
            {
                item_id = itemId,
                equipmentType = equipmentType,
                item_amount = amount
            };

            // The integer overload of Random.Range excludes its upper bound, so each horizontal
            // offset here is -1 or 0, unlike the float offsets in TrySpawnDroppedItem. The point
            // is then moved to the ground when ItemObj can resolve one.
            var position = ResolveDropPosition(Player.position + new Vector3(
                UnityEngine.Random.Range(-1, 1),
                1,
                UnityEngine.Random.Range(-1, 1)
            ));
            // Spawns a pickup straight from the given id, type and amount without touching the bag
            // or asking the server, so callers own any inventory bookkeeping.
            var newItemObj = global::PurrNet.UnityProxy.Instantiate(_itemObj);
            if (newItemObj)
            {
                newItemObj.transform.position = position;
                newItemObj.transform.rotation = Quaternion.identity;
                if (isServer)
                    Server.ServerSpawnNaming.Apply(newItemObj.gameObject);

                int spawnAmount = amount > item.item_amount
                    ? BagInventoryHelper.ClampToInt(item.item_amount)
                    : amount;

                newItemObj.SetItemFromData(item.item_id, spawnAmount);
                ApplyPlayerDropLifetime(newItemObj);
                newItemObj.Spawn(_itemObj.gameObject);
            }
        }

        public void Drop_Item(Game.Bag.Bag item, Vector3 pos, int amount, bool isNeedDelete = false, bool logDrop = true)
        {
            if (item == null) return;
            Drop_Item(item.item_id, pos, amount, isNeedDelete, logDrop);
        }

        /// <summary>
        /// The id arrives in the parameter named index and is used as an item id. This is only a
        /// client-side check that the owner holds at least amount in the first bag entry with that
        /// id; the server checks again against its own snapshot.
        /// </summary>
        private void Drop_Item(int index, Vector3 pos, int amount, bool isNeedDelete = false, bool logDrop = true)
        {
            if (!isOwner || amount <= 0) return;

            var item = GetItemFromBag(index);
            if (item == null || item.item_amount < amount) return;

            RequestDropServerRpc(index, amount, isNeedDelete, logDrop);
        }

        [ServerRpc(requireOwnership: true)]
        private void RequestDropServerRpc(int itemId, int amount, bool isNeedDelete, bool logDrop, RPCInfo info = default)
        {
            // Runs only on the server and only for an object that has an owner.
            if (!base.isServer || !base.owner.HasValue) return;

            // A host that owns this object is calling itself, so the sender check is skipped;
            // otherwise the RPC must come from the owner.
            if (!base.isClient || !base.isOwner)
            {
                if (base.owner.Value != info.sender) return;
            }

            var itemData = ItemsData.Get_Item(itemId);
            if (amount <= 0 || itemData == null)
            {
                NotifyDropRejected(info.sender, LockitKey.log_mess_drop_rejected);
                return;
            }

            var snapshots = ServerBagSnapshotService.Current;
            // Checked before spawning so a drop the snapshot cannot cover never creates a pickup.
            if (snapshots == null || !snapshots.CanApplyDrop(base.owner.Value, itemId, amount))
            {
                NotifyDropRejected(info.sender, LockitKey.log_mess_drop_rejected);
                return;
            }

            Core.Classes.ItemObj droppedItem = null;
            // Delete requests skip spawning, so droppedItem stays null and DestroyFailedDrop
            // ignores it if the commit fails.
            if (!isNeedDelete && !TrySpawnDroppedItem(itemId, amount, out droppedItem))
            {
                NotifyDropRejected(base.owner.Value, LockitKey.log_mess_drop_rejected);
                return;
            }

            // The snapshot is committed only after the pickup exists. If the commit fails, the
            // pickup is removed so no item appears in the world without leaving the inventory.
            if (!snapshots.TryApplyDrop(base.owner.Value, itemId, amount))
            {
                DestroyFailedDrop(droppedItem);
                NotifyDropRejected(base.owner.Value, LockitKey.log_mess_drop_rejected);
                return;
            }

            // Sends the owner the full snapshot after the change instead of a delta, and the
            // client rebuilds its bag from it.
            if (base.owner.HasValue
                && ServerBagSnapshotService.Current != null
                && ServerBagSnapshotService.Current.TryGetSnapshotPayload(base.owner.Value, out var payload))
            {
                UpdateOwnerInventoryTargetRpc(base.owner.Value, payload, itemId, amount, logDrop);
            }
        }

        private static Vector3 ResolveDropPosition(Vector3 dropPosition)
        {
            // Uses the ground point when ItemObj finds one, otherwise the raw point, so a drop is
            // placed even over empty space.
            return Core.Classes.ItemObj.TryResolveGroundPosition(dropPosition, out var resolved)
                ? resolved
                : dropPosition;
        }

        /// <summary>
        /// Returns how many pickups were created and committed, and returns 0 for a non-positive
        /// chance, round count or cap. On a networked session the server rolls candidates from its
        /// snapshot; without a NetworkManager the local bag and equipment are rolled instead.
        /// </summary>
        public int TryDropItemsOnDeath(float chancePercent, int rounds, int maxDrops)
        {
            if (chancePercent <= 0f || rounds <= 0 || maxDrops <= 0) return 0;

            if (NetworkManager.main != null)
            {
                // Clients and unowned objects never drop on death while networked, because only
                // the server may change snapshots.
                if (!base.isServer || !base.owner.HasValue || ServerBagSnapshotService.Current == null)
                    return 0;

                int candidateCount = ServerBagSnapshotService.Current.RollDeathDropCandidates(
                    base.owner.Value,
                    chancePercent,
                    rounds,
                    maxDrops,
                    _deathDropCandidates);

                int dropped = 0;
                for (int i = 0; i < candidateCount && dropped < maxDrops; i++)
                {
                    var candidate = _deathDropCandidates[i];
                    // Spawn comes first, just as in a voluntary drop; a failed spawn is logged and
                    // the loop moves on to the next candidate without counting it.
                    if (!TrySpawnDroppedItem(candidate.ItemId, candidate.Amount, out var droppedItem))
                    {
                        ServerAuthorityLog.Reject(
                            base.owner.Value,
                            0,
                            "death_drop",
                            $"spawn_failed itemId={candidate.ItemId} amount={candidate.Amount}");
                        continue;
                    }

                    // Equipment candidates are committed by item id and slot type, and bag
                    // candidates by their source index, so the owner can clear the exact bag slot
                    // that was rolled.
                    if (candidate.IsEquipment)
                    {
                        if (!ServerBagSnapshotService.Current.TryApplyDeathEquipmentDrop(
                                base.owner.Value,
                                candidate.ItemId,
                                candidate.EquipmentType))
                        {
                            DespawnFailedDeathDrop(droppedItem, candidate.ItemId, "equipment_snapshot_rejected");
                            continue;
                        }

                        // The server's own equipment component is updated as well as the snapshot,
                        // and the owner is then told to remove the same piece.
                        _itemEquipService?.RemoveEquipmentForDeathDrop(candidate.ItemId, candidate.EquipmentType);
                        UpdateOwnerEquipmentTargetRpc(base.owner.Value, candidate.ItemId, candidate.EquipmentType);
                    }
                    else
                    {
                        if (!ServerBagSnapshotService.Current.TryApplyDeathBagDrop(
                                base.owner.Value,
                                candidate.SourceIndex,
                                candidate.ItemId,
                                candidate.Amount))
                        {
                            DespawnFailedDeathDrop(droppedItem, candidate.ItemId, "bag_snapshot_rejected");
                            continue;
                        }

                        UpdateOwnerDeathBagDropTargetRpc(
                            base.owner.Value,
                            candidate.SourceIndex,
                            candidate.ItemId,
                            candidate.Amount);
                    }

                    dropped++;
                    ServerAuthorityLog.Info(
                        base.owner.Value,
                        0,
                        "death_drop",
                        $"accepted=true itemId={candidate.ItemId} amount={candidate.Amount} source={(candidate.IsEquipment ? "equipment" : "bag")}");
                }

                return dropped;
            }

            // Used when no NetworkManager exists, so the lists held in memory are changed
            // directly.
            return TryDropLocalItemsOnDeath(chancePercent, rounds, maxDrops);
        }

        private int TryDropLocalItemsOnDeath(float chancePercent, int rounds, int maxDrops)
        {
            // Worked example with rounds 2 and maxDrops 3: if round 0 drops 2 bag items, equipment
            // gets a cap of 1; if it drops 1, the total reaches 3 and the loop stops before round
            // 1.
            int droppedOverall = 0;
            for (int round = 0; round < rounds && droppedOverall < maxDrops; round++)
            {
                droppedOverall += TryDropLocalBagItemsOnDeath(chancePercent, maxDrops - droppedOverall);
                if (droppedOverall >= maxDrops)
                    break;

                droppedOverall += TryDropLocalEquipmentItemsOnDeath(chancePercent, maxDrops - droppedOverall);
            }

            return droppedOverall;
        }

        private bool SpawnDroppedItem(int itemId, int amount)
        {
            return TrySpawnDroppedItem(itemId, amount, out _);
        }

        private bool TrySpawnDroppedItem(int itemId, int amount, out Core.Classes.ItemObj droppedItem)
        {
            droppedItem = null;
            // Non-positive ids or amounts never spawn a pickup.
            if (_itemObj == null || itemId <= 0 || amount <= 0)
                return false;

            var itemData = ItemsData.Get_Item(itemId);
            if (itemData == null)
                return false;

            var position = ResolveDropPosition(Player.position + new Vector3(
                UnityEngine.Random.Range(-1f, 1f),
                1,
                UnityEngine.Random.Range(-1f, 1f)
            ));
            Core.Classes.ItemObj newItemObj = null;
            try
            {
                // Any failure from here on removes the partly built object, so a false result
                // leaves nothing behind.
                newItemObj = UnityProxy.Instantiate(_itemObj, position, Quaternion.identity);
                if (newItemObj == null)
                    return false;

                if (isServer)
                    Server.ServerSpawnNaming.Apply(newItemObj.gameObject);

                // Gold items carry their amount as their gold price; other items carry 0.
                int goldPrice = itemData.gold ? amount : 0;
                newItemObj.SetItemFromData(itemId, amount, goldPrice);
                // The values are read back after SetItemFromData and the pickup is discarded
                // unless all three match what was requested.
                if (newItemObj.ItemID != itemId || newItemObj.ItemAmount != amount || newItemObj.GoldPrice != goldPrice)
                {
                    DestroyFailedDrop(newItemObj);
                    return false;
                }

                ApplyPlayerDropLifetime(newItemObj);
                newItemObj.Spawn(_itemObj.gameObject);
                // While networked, a pickup that did not end up spawned on the network is
                // discarded, so it never exists on the server alone.
                if (NetworkManager.main != null && !newItemObj.isSpawned)
                {
                    DestroyFailedDrop(newItemObj);
                    return false;
                }
            }
            catch (Exception ex)
            {
                DestroyFailedDrop(newItemObj);
                Debug.LogException(ex, this);
                return false;
            }

            // droppedItem is non-null only on success, which lets callers remove the pickup if a
            // later commit fails.
            droppedItem = newItemObj;
            return true;
        }

        private static void DestroyFailedDrop(Core.Classes.ItemObj droppedItem)
        {
            if (droppedItem == null)
                return;

            // A networked pickup must be despawned so clients lose it too; an unspawned one is
            // simply destroyed.
            if (droppedItem.isSpawned)
            {
                droppedItem.Despawn();
                return;
            }

            global::PurrNet.UnityProxy.Destroy(droppedItem.gameObject);
        }

        private static void DespawnFailedDeathDrop(Core.Classes.ItemObj droppedItem, int itemId, string reason)
        {
            if (droppedItem != null && droppedItem.isSpawned)
                droppedItem.Despawn();
        }

        private static void ApplyPlayerDropLifetime(Core.Classes.ItemObj itemObj)
        {
            if (itemObj == null)
                return;

            // Only pickups whose prefab has a DestroyForTime component get the lifetime; others
            // keep whatever the prefab sets up.
            var destroyForTime = itemObj.GetComponent<Prefabs.Effects.Unused.Effects_01.Prefebs.DestroyForTime>();
            if (destroyForTime != null)
                destroyForTime.time = PlayerDroppedItemLifetimeSeconds;
        }

        private int TryDropLocalBagItemsOnDeath(float chancePercent, int maxDrops)
        {
            if (BagItems == null)
                return 0;

            int dropped = 0;
            for (var i = 0; i < BagItems.Count; i++)
            {
                var item = BagItems[i];
                if (item == null || item.item_id <= 0 || item.item_amount <= 0L)
                    continue;

                // With chancePercent 25, rolls in [0, 25) drop the item, so about one item in four
                // drops; a chance of 100 or more always drops.
                float roll = UnityEngine.Random.Range(0f, 100f);
                if (roll >= chancePercent)
                    continue;

                int itemId = item.item_id;
                // The whole stack drops, using the amount returned by
                // BagInventoryHelper.ClampToInt.
                int amount = BagInventoryHelper.ClampToInt(item.item_amount);

                if (!SpawnDroppedItem(itemId, amount))
                    continue;

                // The slot is cleared only after the pickup exists, so a failed spawn never loses
                // the item.
                RemoveLocalBagItemAt(i, itemId, amount);
                dropped++;

                if (dropped >= maxDrops)
                    return dropped;
            }

            return dropped;
        }

        private int TryDropLocalEquipmentItemsOnDeath(float chancePercent, int maxDrops)
        {
            if (SlotEquipmentItems == null)
                return 0;

            int dropped = 0;
            for (var i = 0; i < SlotEquipmentItems.Count; i++)
            {
                var item = SlotEquipmentItems[i];
                if (item == null || item.item_id <= 0 || item.equipmentType == EquipmentType.Null)
                    continue;

                float roll = UnityEngine.Random.Range(0f, 100f);
                if (roll >= chancePercent)
                    continue;

                int itemId = item.item_id;
                EquipmentType equipmentType = item.equipmentType;

                // Equipment always drops as a single item, and the slot is removed only after the
                // pickup has spawned.
                if (!SpawnDroppedItem(itemId, 1))
                    continue;

                _itemEquipService?.RemoveEquipmentForDeathDrop(itemId, equipmentType);
                dropped++;

                if (dropped >= maxDrops)
                    return dropped;
            }

            return dropped;
        }

        private void RemoveLocalBagItem(int itemId, int amount)
        {
            // Changes the first entry with this id. An amount larger than the stack also empties
            // the slot instead of leaving a negative count.
            var item = BagItems.FirstOrDefault(a => a.item_id == itemId);
            if (item == null) return;

            item.item_amount -= amount;
            // An empty slot is reset to id 0 with null types, which the bag loops treat as empty.
            if (item.item_amount <= 0)
            {
                item.item_id = 0;
                item.item_amount = 0;
                item.equipmentType = EquipmentType.Null;
                item.typeBottle = BottleType.Null;
            }

            if(itemId== BagInventoryHelper.CurrencyItemId)
                E.OnChangeMoney();

            LogItemDrop(itemId, amount, GLogMessageType.Drop);

            // The true flag with the removed amount tells quest tracking about the loss, and the
            // drop event fires after the bag has changed.
            QuestManager.ChangeQuestItem(true, itemId, amount);
            E.OnDropItem();
        }

        private void RemoveLocalBagItemAt(int sourceIndex, int itemId, int amount)
        {
            if (sourceIndex < 0 || BagItems == null || sourceIndex >= BagItems.Count || amount <= 0)
                return;

            var item = BagItems[sourceIndex];
            // Falls back to a search by id when the indexed slot no longer holds that item or
            // holds too little of it.
            if (item == null || item.item_id != itemId || item.item_amount < amount)
            {
                RemoveLocalBagItem(itemId, amount);
                return;
            }

            item.item_amount -= amount;
            if (item.item_amount <= 0)
            {
                item.item_id = 0;
                item.item_amount = 0;
                item.equipmentType = EquipmentType.Null;
                item.typeBottle = BottleType.Null;
            }

            if (itemId == BagInventoryHelper.CurrencyItemId)
                E.OnChangeMoney();

            LogItemDrop(itemId, amount, GLogMessageType.Drop);

            QuestManager.ChangeQuestItem(true, itemId, amount);
            E.OnDropItem();
        }

        [TargetRpc]
        private void UpdateOwnerInventoryTargetRpc(PlayerID target, string payload, int itemId, int amount, bool logDrop)
        {
            // Skips a dedicated server, which has no local inventory or UI; a host passes because
            // it is also a client.
            if (base.isServer && !base.isClient) return;

            // The money display is refreshed only when the dropped item is the currency item.
            GameManager.I?.ApplyInventorySnapshot(payload, changeMoney: itemId == BagInventoryHelper.CurrencyItemId, changeBag: false, changeWarehouse: false);
            // The chat log line is optional, but quest tracking and the drop event always run.
            if (logDrop)
                LogItemDrop(itemId, amount, GLogMessageType.Drop);
            QuestManager.ChangeQuestItem(true, itemId, amount);
            E.OnDropItem();
        }

        [TargetRpc]
        private void NotifyDropRejectedTargetRpc(PlayerID target, LockitKey messageKey)
        {
            if (base.isServer && !base.isClient) return;

            // Shows a yellow validation message, translated on the receiving client.
            GLog.I?.AddPersonalMessages(
                this,
                GLogMessageType.Validation,
                LocalizationManager.TranslateKey(messageKey),
                Color.yellow);
        }

        private void NotifyDropRejected(PlayerID target, LockitKey messageKey)
        {
            NotifyDropRejectedTargetRpc(target, messageKey);
        }

        [TargetRpc]
        private void UpdateOwnerDeathBagDropTargetRpc(PlayerID target, int sourceIndex, int itemId, int amount)
        {
            if (base.isServer && !base.isClient) return;

            RemoveLocalBagItemAt(sourceIndex, itemId, amount);
        }

        [TargetRpc]
        private void UpdateOwnerEquipmentTargetRpc(PlayerID target, int itemId, EquipmentType equipmentType)
        {
            if (base.isServer && !base.isClient) return;

            // Logs the drop only when the equipment component reports that it actually removed the
            // piece.
            if (_itemEquipService != null && _itemEquipService.RemoveEquipmentForDeathDrop(itemId, equipmentType))
                LogItemDrop(itemId, 1, GLogMessageType.Drop);
        }

        private void LogItemDrop(int itemId, int amount, GLogMessageType type)
        {
            // Falls back to the translated unknown-item name when item data is missing or the name
            // is blank.
            var itemName = ItemsData != null ? ItemsData.Get_Item(itemId)?.ItemName : null;
            if (string.IsNullOrWhiteSpace(itemName))
                itemName = LockitKey.chat_unknown_item.Translate();

            GLog.I?.AddPersonalMessages(
                this,
                type,
                LocalizationManager.TranslateKey(LockitKey.log_mess_item_dropped),
                new List<object> { amount, itemName },
                Color.yellow);
        }

        public Game.Bag.Bag GetItemFromBag(int itemID)
        {
            // Returns the first entry with this id, or null when the bag has none.
            return BagItems.FirstOrDefault(item => item.item_id == itemID);
        }

        public bool CheckFreeBagItem(int itemId, int amount = 1)
        {
            var itemData = ItemsData.Get_Item(itemId);
            if (itemData == null) return false;

            // The equipment type comes from the item's data, and unknown ids report no room.
            return CheckFreeBagItem(itemData.item_ID, itemData.equipment_Type, amount);
        }

        public bool CheckFreeBagItem(Core.Classes.ItemObj item = null)
        {
            if (item == null) return false;

            // The pickup's own id, type and amount are checked; a null pickup reports no room.
            return CheckFreeBagItem(item.ItemID, item.EquipmentType, item.ItemAmount);
        }

        private bool CheckFreeBagItem(int itemId, EquipmentType equipmentType, int amount)
        {
            return BagInventoryHelper.CanAddItem(BagProgress, itemId, equipmentType, amount);
        }

        private void EnsureBagSlots()
        {
            BagInventoryHelper.EnsureBagStorage(BagProgress);
        }
    }
}
