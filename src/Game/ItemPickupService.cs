/*
 * Handles picking up world items for one networked player and adding them to that player's bag. A
 * client call first checks the item locally: it must be present, within range, fit in the bag and
 * be spawned. The client then sends a server RPC, and the server repeats its own checks. When the
 * player is also the server (host), the server-side work runs directly in RequestPickup. On the
 * server, gold dropped by a mob may be split among nearby party members; any other item is
 * reserved in the server bag snapshot, despawned and announced to party chat, and the refreshed
 * snapshot is pushed to the owner. RequestPickupAsync awaits a result RPC that is matched by
 * request id, while the Pickup_Item overloads add items straight into the local BagProgress.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using PurrNet;
using UnityEngine;
using PurrNet.Packing;
using PurrNet.Transports;
using Menu;
using Game.EventSystem;
using Game.Quest;
using Game.Chat;
using UnityEngine.Scripting;
using NorroVel.Localizations;
using UI.Message;
using VContainer;
using SaveData.DataStorage;
using Client.VContainer;
using Game.Bag;
using Server;
using Server.Party;
using Cysharp.Threading.Tasks.Linq;
using DG.Tweening;

namespace Game
{
    [Preserve]
    public class ItemPickupService : NetworkBehaviour
    {
        /// <summary>
        /// Horizontal range in world units. The server RPC always checks against this value,
        /// whatever distance the client passed in.
        /// </summary>
        public const float MaxPickupDistance = 2f;
        /// <summary>
        /// Minimum gap in unscaled seconds between pickups the server accepts for this service. The
        /// host path and the RPC path share the same throttle.
        /// </summary>
        private const float SERVER_PICKUP_INTERVAL = 0.2f;
        /// <summary>
        /// How long RequestPickupAsync waits for the server's answer. It is measured in realtime,
        /// so time scale does not stretch it.
        /// </summary>
        private static readonly System.TimeSpan PICKUP_RESPONSE_TIMEOUT = System.TimeSpan.FromSeconds(5);
        
        /// <summary>
        /// Non-null while an async request is in flight. While it is set, both RequestPickupAsync
        /// and the public three-argument RequestPickup refuse new requests.
        /// </summary>
        UniTaskCompletionSource<bool> _pendingPickup;
        /// <summary>
        /// Incremented for each async request so that PickupResultTargetRpc can ignore replies to
        /// earlier requests. The synchronous overloads send 0 instead, which tells the server not
        /// to reply.
        /// </summary>
        int _pickupRequestId;
        /// <summary>
        /// Unscaled time before which the server silently ignores further pickups; it is reset to 0
        /// on despawn.
        /// </summary>
        float _nextServerPickupAt;

        /// <summary>
        /// Reusable buffer that CollectNearbyPartyMembers fills; only the first recipientCount
        /// entries are read.
        /// </summary>
        private readonly List<PlayerID> _partyCurrencyRecipients = new(8);

        [SerializeField]
        private ItemDropService _itemDropService;
        
        private void OnDisable()
        {
            // Completes any awaiting RequestPickupAsync with false so the caller is not left
            // waiting on a disabled component.
            _pendingPickup?.TrySetResult(false);
        }

        protected override void OnDespawned()
        {
            _pendingPickup?.TrySetResult(false);
            // Clears the throttle so a respawned service can accept a pickup at once.
            _nextServerPickupAt = 0f;
            base.OnDespawned();
        }

        /// <summary>
        /// Returns false at once if a request is already pending, the component is inactive or the
        /// token is already cancelled. On the host it returns the synchronous server result; on a
        /// client it returns the server's verdict, or false on timeout. Cancellation surfaces as an
        /// OperationCanceledException from AttachExternalCancellation.
        /// </summary>
        public async UniTask<bool> RequestPickupAsync(
            GameObject item,
            Transform requester,
            float maxDistance,
            System.Threading.CancellationToken cancellationToken)
        {
            if (_pendingPickup != null || !isActiveAndEnabled || cancellationToken.IsCancellationRequested)
                return false;

            var completion = new UniTaskCompletionSource<bool>();
            _pendingPickup = completion;
            var requestId = ++_pickupRequestId;

            try
            {
                // A false here means a local check failed or the host-side server work rejected
                // the item; no RPC was sent.
                if (!RequestPickup(item, requester, maxDistance, requestId))
                    return false;

                // The host has already run the server logic synchronously, so there is no reply to
                // wait for.
                if (isServer)
                    return true;

                var result = await completion.Task
                    .TimeoutWithoutException(PICKUP_RESPONSE_TIMEOUT, DelayType.Realtime)
                    .AttachExternalCancellation(cancellationToken);
                // TimeoutWithoutException yields (IsTimeout, Result). For example, an accepted
                // reply within 5 seconds gives (false, true), so the method returns true; a
                // timeout gives (true, false), so it returns false.
                return !result.Item1 && result.Item2;
            }
            finally
            {
                // TrySetResult does nothing if the source is already completed. Clearing the slot
                // afterwards allows the next request.
                completion.TrySetResult(false);
                _pendingPickup = null;
            }
        }
        
        #region VContainer
        
        [Inject] public GameEventSystem E { get; set; }

        [Inject] public QuestManager QuestManager { get; set; }

        [Inject] public BagProgress BagProgress { get; set; }

        private List<Game.Bag.Bag> BagItems => BagProgress.bagItem;
        
        #endregion
        
        private void Awake()
        {
            // Fills the [Inject] properties from the shared scope. E, QuestManager and BagProgress
            // stay null until this has run.
            this.InjectScope(MonoHelper.Scope);
        }

        /// <summary>
        /// Common shape that both public Pickup_Item overloads and PickupItemClient convert into
        /// before the shared private path.
        /// </summary>
        private readonly struct ItemPickupData
        {
            public ItemPickupData(int itemId, int amount, string itemName, Game.Slot.Enum.EquipmentType equipmentType, Game.Slot.Enum.BottleType bottleType, bool gold, int goldPrice)
            {
                ItemID = itemId;
                ItemAmount = amount;
                ItemName = itemName;
                EquipmentType = equipmentType;
                BottleType = bottleType;
                Gold = gold;
                GoldPrice = goldPrice;
            }

            public int ItemID { get; }
            public int ItemAmount { get; }
            public string ItemName { get; }
            public Game.Slot.Enum.EquipmentType EquipmentType { get; }
            public Game.Slot.Enum.BottleType BottleType { get; }
            public bool Gold { get; }
            public int GoldPrice { get; }
        }

        public void Pickup_Item(Item item, int amount = 1)
        {
            // A null Item is ignored without any message.
            if (item == null)
                return;

            Pickup_Item(CreatePickupData(item, amount));
        }

        public bool Pickup_Item(Game.Core.Classes.ItemObj item)
        {
            if (item == null)
                return false;

            return Pickup_Item(new ItemPickupData(
                item.ItemID,
                item.ItemAmount,
                item.ItemName,
                item.EquipmentType,
                item.BottleType,
                item.Gold,
                item.GoldPrice));
        }
        
        private bool Pickup_Item(ItemPickupData item)
        {
            // Gold with a positive GoldPrice adds GoldPrice instead of ItemAmount. For example,
            // Gold=true, GoldPrice=50, ItemAmount=1 adds 50; Gold=true with GoldPrice=0 adds
            // ItemAmount.
            var amount = item.Gold && item.GoldPrice > 0 ? item.GoldPrice : item.ItemAmount;

            // Bag storage must exist before TryAddItem writes into BagProgress.
            EnsureBagSlots();

            var added = BagInventoryHelper.TryAddItem(BagProgress, item.ItemID, amount, item.EquipmentType, item.BottleType);
            if (!added)
            {
                // If the item does not fit, it is dropped back into the world with the same
                // amount, and no quest or pickup events fire.
                _itemDropService.Over_Drop_Item(item.ItemID, item.EquipmentType, amount);
            }
            else if (item.Gold)
            {
                // The money-changed event fires only for gold that was actually added.
                E.OnChangeMoney();
            }
            
            if (added)
            {
                QuestManager.ChangeQuestItem(false,item.ItemID, amount);
                E.OnPickUpItem();
            }

            return added;
        }

        /// <summary>
        /// For gold, the amount is also placed in GoldPrice, so the private Pickup_Item adds
        /// exactly that amount whenever it is positive. Non-gold items carry their price, which the
        /// Gold=false branch ignores.
        /// </summary>
        private static ItemPickupData CreatePickupData(Item item, int amount)
        {
            return new(
                item.item_ID,
                amount,
                item.item_Name,
                item.equipment_Type,
                item.bottle_Type,
                item.gold,
                item.gold ? amount : item.price);
        }

        private void EnsureBagSlots()
        {
            BagInventoryHelper.EnsureBagStorage(BagProgress);
        }

        // ________________ Server RPCs _________________
        
        public bool RequestPickup(GameObject item)
        {
            // Uses this service's own transform and MaxPickupDistance as the requester and range.
            return RequestPickup(item, transform, MaxPickupDistance);
        }

        public bool RequestPickup(GameObject item, Transform requester, float maxDistance)
        {
            if (_pendingPickup != null)
                return false;

            // Request id 0 marks a fire-and-forget request: the server sends no result RPC for it.
            return RequestPickup(item, requester, maxDistance, 0);
        }

        /// <summary>
        /// Checks run in a fixed order: item present, ItemObj found in parents, in range, bag
        /// space, spawned. After that comes either the host-side server work or the RPC. On a
        /// client, true means only that the request was sent.
        /// </summary>
        private bool RequestPickup(GameObject item, Transform requester, float maxDistance, int requestId)
        {
            if (item == null)
            {
                LogPickupRejected("item GameObject is null", null, requester, maxDistance);
                return false;
            }

            var itemObj = item.GetComponentInParent<Game.Core.Classes.ItemObj>();
            if (itemObj == null)
            {
                LogPickupRejected("ItemObj component was not found in item parents", null, requester, maxDistance);
                return false;
            }

            if (!IsItemWithinPickupDistance(itemObj, requester, maxDistance))
            {
                LogPickupRejected("item is outside pickup distance", itemObj, requester, maxDistance);
                return false;
            }

            // The bag-space failure shows a popup in addition to the log line, unlike the other
            // local rejections.
            if (!_itemDropService.CheckFreeBagItem(itemObj))
            {
                GLog.I.ShowErrorPopup(
                    LockitKey.not_enough_space_in_bag_desc.Translate(),
                    LockitKey.not_enough_space_in_bag_title.Translate());
                GLog.I?.AddPersonalMessages(this, GLogMessageType.Validation,
                    LockitKey.log_mess_pickup_rejected.Translate(),
                    UnityEngine.Color.yellow);
                return false;
            }

            if (!itemObj.isSpawned)
            {
                LogPickupRejected("item is not spawned", itemObj, requester, maxDistance);
                return false;
            }

            if (isServer)
            {
                // A throttled host pickup fails without any message.
                if (Time.unscaledTime < _nextServerPickupAt)
                    return false;

                _nextServerPickupAt = Time.unscaledTime + SERVER_PICKUP_INTERVAL;
                
                if (owner.HasValue)
                {
                    // Mob-dropped gold shared across a party is fully handled inside the call, so
                    // the normal reserve path is skipped.
                    if (TryDistributePartyCurrencyOnServer(itemObj, owner.Value))
                        return true;
                }
                
                // Reservation fails when there is no owner, no snapshot service, or the server bag
                // rejects the item.
                if (!owner.HasValue || !TryReservePickupOnServer(itemObj, owner.Value))
                    return false;

                if (Server.ServerBagSnapshotService.Current != null
                    && Server.ServerBagSnapshotService.Current.TryGetSnapshotPayload(owner.Value, out var snapshotPayload))
                {
                    // The host is also the client, so it applies its own snapshot directly instead
                    // of sending an RPC.
                    ApplyConfirmedPickupSnapshot(
                        owner.Value,
                        snapshotPayload,
                        itemObj.ItemID,
                        itemObj.Gold && itemObj.GoldPrice > 0 ? itemObj.GoldPrice : itemObj.ItemAmount,
                        itemObj.ItemName);
                }

                // Values are read before Despawn, while itemObj is still live.
                var pickupItemId = itemObj.ItemID;
                var pickupAmount = itemObj.Gold && itemObj.GoldPrice > 0 ? itemObj.GoldPrice : itemObj.ItemAmount;

                itemObj.Despawn();
                ChatNetwork.NotifyPartyLootOnServer(owner.Value, pickupItemId, pickupAmount);
                return true;
            }

            // Only the owning client may send the RPC; other clients and unspawned services are
            // rejected locally.
            if (!isClient || !isOwner)
            {
                LogPickupRejected("pickup service is not client owner", itemObj, requester, maxDistance);
                return false;
            }

            RequestPickupServerRpc(itemObj, requestId);
            return true;
        }

        /// <summary>
        /// requireServer is false, so clients can call this RPC; it executes on the server. Every
        /// early return still reaches the finally block, which reports accepted=false unless the
        /// pickup succeeded.
        /// </summary>
        [ServerRpc(channel: Channel.ReliableOrdered, requireServer: false)]
        private void RequestPickupServerRpc(Game.Core.Classes.ItemObj item, int requestId, RPCInfo info = default)
        {
            var accepted = false;
            try
            {
                if (!owner.HasValue)
                {
                    NotifyPickupRejectedTargetRpc(info.sender, LockitKey.log_mess_pickup_rejected);
                    return;
                }

                // Only the player who owns this service can pick items up through it.
                if (owner.Value != info.sender)
                {
                    NotifyPickupRejectedTargetRpc(info.sender, LockitKey.log_mess_pickup_rejected);
                    return;
                }

                // A throttled request gets no rejection message, but the finally block still
                // returns false to an async caller.
                if (Time.unscaledTime < _nextServerPickupAt)
                    return;

                _nextServerPickupAt = Time.unscaledTime + SERVER_PICKUP_INTERVAL;

                if (item == null)
                {
                    NotifyPickupRejectedTargetRpc(info.sender, LockitKey.log_mess_pickup_rejected);
                    return;
                }

                if (!item.isSpawned)
                {
                    NotifyPickupRejectedTargetRpc(info.sender, LockitKey.log_mess_pickup_rejected);
                    return;
                }

                // The server judges range from its own copy of this transform and the fixed
                // MaxPickupDistance.
                if (!IsItemWithinPickupDistance(item, transform, MaxPickupDistance))
                {
                    var requesterPosition = transform.position;
                    var itemPosition = item.transform.position;
                    requesterPosition.y = 0f;
                    itemPosition.y = 0f;
                    var distance = Vector3.Distance(requesterPosition, itemPosition);

                    NotifyPickupRejectedTargetRpc(info.sender, LockitKey.log_mess_pickup_rejected);
                    return;
                }

                // A party currency split counts as an accepted pickup.
                if (TryDistributePartyCurrencyOnServer(item, info.sender))
                {
                    accepted = true;
                    return;
                }
                
                if (!TryReservePickupOnServer(item, info.sender))
                {
                    NotifyPickupRejectedTargetRpc(info.sender, LockitKey.log_mess_pickup_rejected);
                    return;
                }

                accepted = true;

                // Item fields are copied before Despawn so they remain available for the chat
                // notice and the snapshot RPC.
                var itemId = item.ItemID;
                var amount = item.ItemAmount;
                var gold = item.Gold;
                var goldPrice = item.GoldPrice;
                var itemName = item.ItemName;

                item.Despawn();
                ChatNetwork.NotifyPartyLootOnServer(
                    info.sender,
                    itemId,
                    gold && goldPrice > 0 ? goldPrice : amount);

                if (owner.HasValue
                    && Server.ServerBagSnapshotService.Current != null
                    && Server.ServerBagSnapshotService.Current.TryGetSnapshotPayload(owner.Value, out var snapshotPayload))
                {
                    // The refreshed bag snapshot goes to the owner, who applies it through
                    // PickupConfirmedTargetRpc.
                    PickupConfirmedTargetRpc(
                        owner.Value,
                        snapshotPayload,
                        itemId,
                        gold && goldPrice > 0 ? goldPrice : amount,
                        itemName);
                }
            }
            finally
            {
                // Synchronous requests use id 0 and get no reply.
                if (requestId != 0)
                    PickupResultTargetRpc(info.sender, requestId, accepted);
            }
        }

        [TargetRpc(channel: Channel.ReliableOrdered)]
        private void PickupResultTargetRpc(PlayerID target, int requestId, bool accepted)
        {
            // The host has already resolved its own request. Any id other than the latest belongs
            // to an earlier, finished request.
            if (isServer || requestId != _pickupRequestId)
                return;

            _pendingPickup?.TrySetResult(accepted);
        }

        /// <summary>
        /// Static, so it runs without resolving this instance. It applies only when the local
        /// hero's owner is the target, then forwards the data to the GameManager's pickup service.
        /// </summary>
        [TargetRpc(channel: Channel.ReliableOrdered, staticRpc: true)]
        private static void PickupConfirmedTargetRpc(PlayerID target, string payload, int itemId, int pickupAmount, string itemName)
        {
            var gameManager = GameManager.I;
            var localIdentity = gameManager?.PlayerStatus?.HeroIdentity;
            if (NetworkManager.main == null
                || !NetworkManager.main.isClient
                || localIdentity == null
                || localIdentity.owner != target)
            {
                return;
            }

            gameManager.PickupService?.ApplyConfirmedPickupSnapshot(
                target,
                payload,
                itemId,
                pickupAmount,
                itemName);
        }

        /// <summary>
        /// Writes the pickup log only for the matching local hero, but always applies the snapshot
        /// and the quest update. The second ApplyInventorySnapshot argument is true when the item
        /// is the currency item.
        /// </summary>
        private void ApplyConfirmedPickupSnapshot(PlayerID recipient, string payload, int itemId, int pickupAmount, string itemName)
        {
            var identity = GameManager.I?.PlayerStatus?.HeroIdentity;
            if (identity != null && identity.owner == recipient)
            {
                GLog.I?.AddPersonalMessages(identity, GLogMessageType.Pickup,
                    LockitKey.log_mess_pickup_item.Translate(),
                    CreatePickupLogParameters(itemId, pickupAmount),
                    UnityEngine.Color.green);
            }

            GameManager.I?.ApplyInventorySnapshot(payload, itemId == BagInventoryHelper.CurrencyItemId, true, false);
            QuestManager.ChangeQuestItem(false, itemId, pickupAmount);
        }

        /// <summary>
        /// Builds pickup data from the item database instead of the network object and reuses the
        /// local Pickup_Item path. The log line is written before the database lookup, so it still
        /// appears if the lookup returns null.
        /// </summary>
        private void PickupItemClient(int itemId, int amount, bool gold, int goldPrice, string itemName)
        {
            var receivedAmount = gold && goldPrice > 0 ? goldPrice : amount;
            // Extra check on the client – in case the GUI action is still pending. The server has already rejected the query if the backpack is full.
            if (!_itemDropService.CheckFreeBagItem(itemId, receivedAmount))
            {
                GLog.I.ShowErrorPopup(
                    LockitKey.not_enough_space_in_bag_desc.Translate(),
                    LockitKey.not_enough_space_in_bag_title.Translate());
                GLog.I?.AddPersonalMessages(this, GLogMessageType.Validation,
                    LockitKey.log_mess_pickup_rejected.Translate(),
                    UnityEngine.Color.yellow);
                return;
            }

            GLog.I.AddPersonalMessages(this, GLogMessageType.Pickup,
                LockitKey.log_mess_pickup_item.Translate(),
                CreatePickupLogParameters(itemId, receivedAmount),
                UnityEngine.Color.green);

            var item = ItemData.instance.Get_Item(itemId);
            if (item == null)
                return;

            Pickup_Item(new ItemPickupData(
                item.item_ID,
                receivedAmount,
                item.item_Name,
                item.equipment_Type,
                item.bottle_Type,
                item.gold,
                item.gold ? receivedAmount : item.price));
        }

        private static List<object> CreatePickupLogParameters(int itemId, int receivedAmount)
        {
            // Looks up the localized name by item id and falls back to the unknown-item text when
            // the result is blank.
            var itemName = LocalizationManager.TranslateKey($"item_{itemId}_name", true);
            if (string.IsNullOrWhiteSpace(itemName))
                itemName = LockitKey.chat_unknown_item.Translate();

            var parameters = new List<object>();
            parameters.Add(receivedAmount);
            parameters.Add(itemName);
            return parameters;
        }

        /// <summary>
        /// Only horizontal distance counts, because both y values are zeroed, and the range is at
        /// least 0.1. For example, requester (0,5,0) and item (1,0,1) are about 1.41 apart, which
        /// is within 2. A maxDistance of 0 becomes 0.1.
        /// </summary>
        private static bool IsItemWithinPickupDistance(Game.Core.Classes.ItemObj item, Transform requester, float maxDistance)
        {
            if (item == null || requester == null)
                return false;

            var range = Mathf.Max(0.1f, maxDistance);
            var requesterPosition = requester.position;
            var itemPosition = item.transform.position;
            requesterPosition.y = 0f;
            itemPosition.y = 0f;
            return Vector3.Distance(requesterPosition, itemPosition) <= range;
        }

        /// <summary>
        /// The player always sees the same generic rejection message, whatever reason is passed.
        /// </summary>
        private void LogPickupRejected(string reason, Game.Core.Classes.ItemObj item, Transform requester, float maxDistance)
        {
            var requesterPosition = requester != null ? requester.position : Vector3.zero;
            var itemPosition = item != null ? item.transform.position : Vector3.zero;
            requesterPosition.y = 0f;
            itemPosition.y = 0f;
            float distance = item != null && requester != null ? Vector3.Distance(requesterPosition, itemPosition) : 0f;

            GLog.I?.AddPersonalMessages(this, GLogMessageType.Validation,
                LockitKey.log_mess_pickup_rejected.Translate(),
                UnityEngine.Color.yellow);
        }

        [TargetRpc(channel: Channel.ReliableOrdered)]
        private void NotifyPickupRejectedTargetRpc(PlayerID target, LockitKey messageKey)
        {
            // A dedicated server (server without a client) has no UI to log to.
            if (isServer && !isClient)
                return;

            GLog.I?.AddPersonalMessages(this, GLogMessageType.Validation,
                messageKey.Translate(),
                UnityEngine.Color.yellow);
        }

        private static bool TryReservePickupOnServer(Game.Core.Classes.ItemObj item, PlayerID player)
        {
            // Uses the same gold-versus-amount rule as the other paths, so the reserved amount
            // matches what is reported.
            var pickupAmount = item.Gold && item.GoldPrice > 0 ? item.GoldPrice : item.ItemAmount;
            return Server.ServerBagSnapshotService.Current != null
                && Server.ServerBagSnapshotService.Current.TryReservePickup(
                    player,
                    item.ItemID,
                    pickupAmount,
                    item.EquipmentType,
                    item.BottleType);
        }

        /// <summary>
        /// Handles only gold from a mob drop, and only when both services exist. With one recipient
        /// or fewer it returns false, and the normal single-player path takes over.
        /// </summary>
        private bool TryDistributePartyCurrencyOnServer(Game.Core.Classes.ItemObj item, PlayerID picker)
        {
            if (item == null
                || !item.Gold
                || !item.TryGetMobDropOrigin(out var origin)
                || PartyRewardService.Current == null
                || Server.ServerBagSnapshotService.Current == null)
            {
                return false;
            }

            // A positive GoldPrice is the total to split; otherwise ItemAmount is used.
            var totalAmount = item.GoldPrice > 0 ? item.GoldPrice : item.ItemAmount;
            var recipientCount = PartyRewardService.Current.CollectNearbyPartyMembers(
                picker,
                origin,
                _partyCurrencyRecipients);
            if (recipientCount <= 1)
                return false;

            var snapshotService = Server.ServerBagSnapshotService.Current;
            // The first pass only checks that every nonzero share can be granted. If any check
            // fails, nothing has been granted yet and the method returns false.
            for (var i = 0; i < recipientCount; i++)
            {
                // Each member's share depends on their index in the recipient list; members whose
                // share is 0 are skipped in both passes.
                var share = PartyCurrencyMath.CalculateMemberShare(totalAmount, recipientCount, i);
                if (share == 0)
                    continue;

                if (!snapshotService.CanGrantCurrency(_partyCurrencyRecipients[i], share))
                    return false;
            }

            for (var i = 0; i < recipientCount; i++)
            {
                var recipient = _partyCurrencyRecipients[i];
                var share = PartyCurrencyMath.CalculateMemberShare(totalAmount, recipientCount, i);
                if (share == 0)
                    continue;

                if (!snapshotService.TryGrantCurrency(recipient, share))
                    return false;

                if (snapshotService.TryGetSnapshotPayload(recipient, out var snapshotPayload))
                {
                    // A host who is a recipient applies their own snapshot directly; every other
                    // recipient receives it by RPC.
                    if (isClient
                        && GameManager.I?.PlayerStatus?.HeroIdentity?.owner == recipient)
                    {
                        ApplyConfirmedPickupSnapshot(recipient, snapshotPayload, item.ItemID, share, item.ItemName);
                    }
                    else
                    {
                        PickupConfirmedTargetRpc(recipient, snapshotPayload, item.ItemID, share, item.ItemName);
                    }
                }
            }

            var pickupItemId = item.ItemID;
            item.Despawn();
            // The chat notice reports the whole amount and is marked as shared currency.
            ChatNetwork.NotifyPartyLootOnServer(picker, pickupItemId, totalAmount, sharedCurrency: true);
            return true;
        }
    }
}
