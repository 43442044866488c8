/*
 * Applies quest-driven bag changes: removing items a quest consumes, adding currency, and adding
 * picked-up items while reporting them to QuestManager. On a client-only peer, ConsumeItems sends
 * a server RPC instead. The server consumes from its own inventory and sends the caller a bag
 * snapshot, which the static Current instance applies through GameManager. AddMoney and PickupItem
 * do nothing at all on a client-only peer.
 */
using PurrNet;
using PurrNet.Packing;
using PurrNet.Transports;
using Game.Bag;
using Game.EventSystem;
using Menu;
using SaveData.DataStorage;
using Server;
using UnityEngine;

namespace Game.Quest
{
    public class QuestInventoryService
    {
        /// <summary>
        /// Static because the static target RPC needs an instance to apply the snapshot. It points
        /// to the most recently constructed service.
        /// </summary>
        private static QuestInventoryService Current { get; set; }
        private readonly BagProgress _bagProgress;
        private readonly GameEventSystem _eventSystem;
        private readonly QuestManager _questManager;
        private readonly NetworkManager _networkManager;

        public QuestInventoryService(
            BagProgress bagProgress,
            GameEventSystem eventSystem,
            QuestManager questManager,
            NetworkManager networkManager)
        {
            _bagProgress = bagProgress;
            _eventSystem = eventSystem;
            _questManager = questManager;
            _networkManager = networkManager;
            Current = this;
        }

        public void ConsumeItems(int itemId, int itemCount)
        {
            // A client does not edit its local bag here. The bag changes later, when the server's
            // snapshot arrives through the target RPC.
            if (IsClientOnlyNetwork())
            {
                Rpc.RequestConsumeQuestItemsServerRpc(itemId, itemCount);
                return;
            }

            // If the removal fails, the drop event is not raised.
            if (!BagInventoryHelper.RemoveItem(_bagProgress, itemId, itemCount))
                return;

            _eventSystem.OnDropItem();
        }

        internal abstract class Rpc
        {
            [ServerRpc(requireOwnership: false)]
            public static void RequestConsumeQuestItemsServerRpc(int itemId, int amount, RPCInfo info = default)
            {
                var consumed = ServerInventoryService.Current != null &&
                               ServerInventoryService.Current.TryConsumeItem(info.sender, itemId, amount);

                // When nothing was consumed the sender gets an empty payload, which the target RPC
                // ignores because it skips blank strings.
                ReturnQuestInventorySnapshotTargetRpc(info.sender, consumed ? GetSnapshotPayload(info.sender) : string.Empty);
            }

            [TargetRpc]
            private static void ReturnQuestInventorySnapshotTargetRpc(PlayerID target, string payload)
            {
                if (!string.IsNullOrWhiteSpace(payload))
                    Current?.ApplyQuestInventorySnapshot(payload);
            }

            private static string GetSnapshotPayload(PlayerID player)
            {
                ServerBagSnapshotService.Current?.TrySaveSnapshot(player, null);
                return ServerInventoryService.Current != null &&
                       ServerInventoryService.Current.TryGetSnapshotPayload(player, out var payload)
                    ? payload
                    : string.Empty;
            }
        }

        private void ApplyQuestInventorySnapshot(string payload)
        {
            // Only the bag part of the snapshot is applied, and money and warehouse are left as
            // they are.
            GameManager.I?.ApplyInventorySnapshot(payload, changeMoney: false, changeBag: true, changeWarehouse: false);
        }

        public void AddMoney(int amount)
        {
            if (amount <= 0)
                return;

            if (IsClientOnlyNetwork())
                return;

            if (!BagInventoryHelper.TryAddCurrency(_bagProgress, amount))
                return;

            _eventSystem.OnChangeMoney();
            _eventSystem.OnPickUpItem();
        }

        public void PickupItem(Item item, int amount)
        {
            if (item == null || amount <= 0)
                return;

            if (IsClientOnlyNetwork())
                return;

            if (!BagInventoryHelper.TryAddItem(_bagProgress, item.item_ID, amount, item.equipment_Type, item.bottle_Type))
                return;

            // Quest item progress is updated only after the item was actually added to the bag.
            _questManager.ChangeQuestItem(drop: false, itemID: item.item_ID, itemCount: amount);
            _eventSystem.OnPickUpItem();
        }

        private bool IsClientOnlyNetwork()
        {
            // True only for a client that is not also the server. With no NetworkManager, every
            // operation runs locally.
            return _networkManager != null && _networkManager.isClient && !_networkManager.isServer;
        }
    }
}
