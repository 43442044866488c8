/*
 * Tracks a player's equipment: which item sits in each slot, the summed stats of equipped items in
 * PlayerStatus.statusEquip, and the class and level penalty state. Without a network manager,
 * equip and unequip change the local bag and slot lists at once and add or remove item stats step
 * by step. With one, the owning client sends a command to the server, which validates it through
 * ServerBagSnapshotService, saves snapshots, updates weapon sync and combat stats, and returns
 * inventory and equipment JSON by TargetRpc. The client then replaces its slot list and rebuilds
 * the stat sum from zero. The stat sum is only right while every slot change is matched by an add
 * or remove of stats, or followed by a full rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.EventSystem;
using Game.Bag;
using Game.Combat;
using Game.Quest;
using Game.Slot.Enum;
using Menu;
using Newtonsoft.Json;
using PurrNet;
using Server;
using SaveData.DataStorage;
using UnityEngine;
using VContainer;

namespace Game
{
    /// <summary>
    /// Preserve stops Unity's managed code stripping from removing this type.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class ItemEquipService : NetworkBehaviour
    {
        /// <summary>
        /// When left empty in the inspector, Awake looks these up on the same GameObject, except
        /// _itemPickupService.
        /// </summary>
        [SerializeField] private PlayerStatus _playerStatus;
        [SerializeField] private Player.Controller.HeroController.HeroController _heroController;
        /// <summary>
        /// Awake never looks this up, so it must be assigned in the inspector. The offline equip
        /// and unequip paths use it to put replaced or removed items back into the bag.
        /// </summary>
        [SerializeField] private ItemPickupService _itemPickupService;
        [SerializeField] private HeroWeaponSync _heroWeaponSync;
        [SerializeField] private HeroCombatNetwork _heroCombatNetwork;

        /// <summary>
        /// These are filled by InjectScope in Awake, so they are null until Awake has run.
        /// </summary>
        [Inject] public QuestManager QuestManager { get; set; }
        [Inject] public BagProgress BagProgress { get; set; }
        [Inject] public SlotProgress SlotProgress { get; set; }
        [Inject] public GameEventSystem E { get; set; }
        [Inject] public ItemData ItemsData { get; set; }

        /// <summary>
        /// This is a live view of SlotProgress's own list, so any change made through it changes
        /// the stored progress directly.
        /// </summary>
        private List<Game.Slot.SlotEquipment> SlotEquipmentItems => SlotProgress.slotEquipment;
        private List<Bag.Bag> BagItems => BagProgress.bagItem;

        private void Awake()
        {
            // Injection has to run first, because Start reads E and SlotProgress through the
            // injected properties.
            this.InjectScope(Client.VContainer.MonoHelper.Scope);

            if (_playerStatus == null)
            {
                _playerStatus = GetComponent<PlayerStatus>();
            }

            if (_heroController == null)
            {
                _heroController = GetComponent<Player.Controller.HeroController.HeroController>();
            }

            if (_heroWeaponSync == null)
            {
                _heroWeaponSync = GetComponent<HeroWeaponSync>();
            }

            if (_heroCombatNetwork == null)
            {
                _heroCombatNetwork = GetComponent<HeroCombatNetwork>();
            }
        }

        /// <summary>
        /// Equipment that is already loaded is applied once here. The subscription then rebuilds on
        /// every later load, and OnDestroy removes it.
        /// </summary>
        private void Start()
        {
            OnEquipmentPlayerLoaded();
            E.EquipmentPlayerLoaded += OnEquipmentPlayerLoaded;
        }

        private void OnEquipmentPlayerLoaded()
        {
            if (SlotEquipmentItems == null)
                return;

            // The sum is reset before stats are re-added, so repeated loads don't count items
            // twice. For example, a sword with atk 10 loaded twice without this reset would give
            // atk 20.
            _playerStatus.statusEquip = new SumEquip();
            OnLoadedEquipment();
        }

        /// <summary>
        /// This only adds stats, so every caller must reset statusEquip first. Each non-empty slot
        /// adds its item with notification on, so UpdateAttribute runs once per equipped item.
        /// </summary>
        private void OnLoadedEquipment()
        {
            if (SlotEquipmentItems == null)
                return;

            var res = from slotEquipment in SlotEquipmentItems
                where slotEquipment.item_id != 0
                select ItemData.instance.Get_Item(slotEquipment.item_id);

            foreach (var item in res)
            {
                AddStatEquipmentToPlayer(item, notifyStatusUpdated: true);
            }

            // Penalties are evaluated after all stats are in, because they depend on the complete
            // slot list.
            RefreshEquipmentPenaltyStatus(notifyStatusUpdated: true);
        }

        /// <summary>
        /// This is the public entry point for the bag UI. In a networked session nothing changes
        /// locally here; the new state arrives later through the snapshot TargetRpc.
        /// </summary>
        public void EquipmentItem(Bag.Bag item, bool stateEquip)
        {
            if (item == null)
                return;

            if (NetworkManager.main != null)
            {
                RequestEquipmentCommand(item, stateEquip);
                return;
            }

            item.isEquip = stateEquip;

            if (item.isEquip)
            {
                PutToEquipment(item);
            }
            else
            {
                RemoveToEquip(item);
            }
        }

        /// <summary>
        /// Items with a non-positive id or no equipment type are dropped before any network
        /// traffic. A host (isServer) applies the command directly for the object's owner. An
        /// owning client sends the RPC, and a client that is not the owner does nothing.
        /// </summary>
        private void RequestEquipmentCommand(Bag.Bag item, bool stateEquip)
        {
            if (item == null)
                return;

            if (item.item_id <= 0 || item.equipmentType == EquipmentType.Null)
                return;

            var command = stateEquip
                ? ResolveEquipCommand(item.equipmentType)
                : EquipmentCommand.Unequip;

            if (isServer)
            {
                if (!owner.HasValue)
                    return;

                ApplyEquipmentCommandOnServer(owner.Value, command, item.item_id, item.equipmentType);
                return;
            }

            if (isClient && isOwner)
            {
                RequestEquipmentCommandServerRpc((byte)command, item.item_id, item.equipmentType);
            }
        }

        /// <summary>
        /// The choice is made from the local slot list. It returns Swap when the target slot is
        /// occupied or a conflicting hand slot is occupied. For example, equipping a Two_Hand item
        /// while Left_Hand holds item 5 gives Swap, and equipping into an empty Right_Hand with no
        /// two-hander gives Equip.
        /// </summary>
        private EquipmentCommand ResolveEquipCommand(EquipmentType equipmentType)
        {
            var currentSlot = CheckSlotEquipment(equipmentType);
            if (currentSlot != null && currentSlot.item_id != 0)
                return EquipmentCommand.Swap;

            if (equipmentType == EquipmentType.Left_Hand || equipmentType == EquipmentType.Right_Hand)
            {
                var twoHanded = CheckSlotEquipment(EquipmentType.Two_Hand);
                if (twoHanded != null && twoHanded.item_id != 0)
                    return EquipmentCommand.Swap;
            }
            else if (equipmentType == EquipmentType.Two_Hand)
            {
                var leftHand = CheckSlotEquipment(EquipmentType.Left_Hand);
                var rightHand = CheckSlotEquipment(EquipmentType.Right_Hand);
                if ((leftHand != null && leftHand.item_id != 0) || (rightHand != null && rightHand.item_id != 0))
                    return EquipmentCommand.Swap;
            }

            return EquipmentCommand.Equip;
        }

        /// <summary>
        /// Ownership is enforced by the attribute and checked again in IsAuthorizedSender, against
        /// this object's owner.
        /// </summary>
        [ServerRpc(requireOwnership: true)]
        private void RequestEquipmentCommandServerRpc(byte commandValue, int itemId, EquipmentType equipmentType, RPCInfo info = default)
        {
            if (!IsAuthorizedSender(info.sender))
                return;

            // A byte outside the enum's values falls through to the default branch of the switch
            // and is rejected.
            ApplyEquipmentCommandOnServer(info.sender, (EquipmentCommand)commandValue, itemId, equipmentType);
        }

        private bool IsAuthorizedSender(PlayerID sender)
        {
            return isServer && owner.HasValue && owner.Value == sender;
        }

        private void ApplyEquipmentCommandOnServer(PlayerID player, EquipmentCommand command, int itemId, EquipmentType equipmentType)
        {
            // The server treats Equip and Swap the same way. The command value only labels the log
            // and is echoed back to the client, where it picks which event to raise.
            bool accepted = command switch
            {
                EquipmentCommand.Equip or EquipmentCommand.Swap => ServerBagSnapshotService.Current != null && ServerBagSnapshotService.Current.TryEquipItem(player, itemId, equipmentType),
                EquipmentCommand.Unequip => ServerBagSnapshotService.Current != null && ServerBagSnapshotService.Current.TryUnequipItem(player, itemId, equipmentType),
                _ => false
            };

            if (accepted)
            {
                Server.Diagnostics.ServerAuthorityLog.Info(
                    player,
                    0,
                    "equipment.command",
                    $"accepted=true command={command} itemId={itemId} equipmentType={equipmentType}");
            }
            else
            {
                Server.Diagnostics.ServerAuthorityLog.Reject(
                    player,
                    0,
                    "equipment.command",
                    $"validation_failed command={command} itemId={itemId} equipmentType={equipmentType}");
            }

            // A result is always sent, so the client gets an answer to every command that reaches
            // the server.
            SendEquipmentCommandResult(player, accepted, command, itemId, equipmentType);
        }

        /// <summary>
        /// The client gets the snapshot only if the command was accepted and both payloads are
        /// available; otherwise it gets the reject RPC. The payloads are read before the save
        /// calls, and the equipment ids copied into the shared buffer update weapon sync and combat
        /// stats on the server before the client is told.
        /// </summary>
        private void SendEquipmentCommandResult(PlayerID player, bool accepted, EquipmentCommand command, int itemId, EquipmentType equipmentType)
        {
            if (!accepted
                || ServerBagSnapshotService.Current == null
                || !ServerBagSnapshotService.Current.TryGetSnapshotPayload(player, out string inventoryPayload)
                || !ServerBagSnapshotService.Current.TryGetEquipmentSnapshotPayload(player, out string equipmentPayload))
            {
                Server.Diagnostics.ServerAuthorityLog.Reject(
                    player,
                    0,
                    "equipment.snapshot",
                    "command_rejected_or_snapshot_unavailable");

                EquipmentCommandRejectedTargetRpc(player, (byte)command, itemId, equipmentType);
                return;
            }

            ServerBagSnapshotService.Current.TrySaveSnapshot(player, null);
            ServerBagSnapshotService.Current.TrySaveEquipmentSnapshot(player, null);

            if (ServerBagSnapshotService.Current.TryGetEquipmentItemIds(player, _serverEquipmentItemIds))
            {
                ApplyAuthoritativeEquipmentOnServer(_serverEquipmentItemIds);
            }

            EquipmentCommandSnapshotTargetRpc(player, inventoryPayload, equipmentPayload, (byte)command, itemId, equipmentType);

            Server.Diagnostics.ServerAuthorityLog.Info(
                player,
                0,
                "equipment.snapshot",
                "sent=true");
        }

        /// <summary>
        /// This reusable buffer is filled by TryGetEquipmentItemIds. Its length of 12 matches
        /// equipmentTypeCount in ApplyReplicatedEquipmentToWeaponSync.
        /// </summary>
        private readonly int[] _serverEquipmentItemIds = new int[12];

        private void ApplyAuthoritativeEquipmentOnServer(int[] equipmentItemIds)
        {
            _heroWeaponSync?.ApplyAuthoritativeEquipmentSnapshot(equipmentItemIds);
            _heroCombatNetwork?.SyncAuthoritativeCombatStats();
        }

        [TargetRpc]
        private void EquipmentCommandSnapshotTargetRpc(PlayerID target, string inventoryPayload, string equipmentPayload, byte commandValue, int itemId, EquipmentType equipmentType)
        {
            // A dedicated server, which is a server without a client, has no local view to update.
            // A host is both server and client, so it goes on and applies the payload.
            if (isServer && !isClient)
                return;

            // Only the bag part of the inventory payload is applied; money and warehouse stay as
            // they are.
            GameManager.I?.ApplyInventorySnapshot(inventoryPayload, changeMoney: false, changeBag: true, changeWarehouse: false);
            ApplyEquipmentSnapshot(equipmentPayload, (EquipmentCommand)commandValue);
        }

        [TargetRpc]
        private void EquipmentCommandRejectedTargetRpc(PlayerID target, byte commandValue, int itemId, EquipmentType equipmentType)
        {
            // The networked request path never changes local lists, so a rejection leaves nothing
            // on the client to roll back.
            if (isServer && !isClient)
                return;
        }

        /// <summary>
        /// A blank payload, or one that deserializes without a slot list, leaves the current
        /// equipment untouched. Otherwise the order is: replace the slots, reset and rebuild the
        /// stat sum, push the slots to weapon sync, then raise the unequip or put event.
        /// </summary>
        private void ApplyEquipmentSnapshot(string equipmentPayload, EquipmentCommand command)
        {
            if (string.IsNullOrWhiteSpace(equipmentPayload))
                return;

            var snapshot = JsonConvert.DeserializeObject<SlotProgress>(equipmentPayload);
            if (snapshot?.slotEquipment == null)
                return;

            // The list is cleared and refilled in place so that SlotProgress.slotEquipment stays
            // the same list object.
            SlotEquipmentItems.Clear();
            SlotEquipmentItems.AddRange(snapshot.slotEquipment);

            _playerStatus.statusEquip = new SumEquip();
            OnLoadedEquipment();
            ApplyReplicatedEquipmentToWeaponSync();

            if (command == EquipmentCommand.Unequip)
            {
                E.OnRemoteEquipItem();
                return;
            }

            E.OnPutEquipItem();
        }

        /// <summary>
        /// Each slot goes to the array index equal to its equipment type value minus one. For
        /// example, a slot with type value 3 holding item 42 sets itemIds[2] = 42. Values that map
        /// outside 0..11 are skipped, empty slots leave 0, and a later slot with the same type
        /// overwrites an earlier one.
        /// </summary>
        private void ApplyReplicatedEquipmentToWeaponSync()
        {
            if (_heroWeaponSync == null || SlotEquipmentItems == null)
                return;

            const int equipmentTypeCount = 12;
            var itemIds = new int[equipmentTypeCount];
            for (var i = 0; i < SlotEquipmentItems.Count; i++)
            {
                var slot = SlotEquipmentItems[i];
                if (slot == null)
                    continue;

                var index = (int)slot.equipmentType - 1;
                if (index >= 0 && index < equipmentTypeCount)
                    itemIds[index] = slot.item_id;
            }

            _heroWeaponSync.ApplyReplicatedEquipmentSnapshot(itemIds);
        }

        /// <summary>
        /// This is the offline equip path. It notifies quests, clears conflicting hand slots, moves
        /// the item from its bag entry into the slot, and returns any item the slot held to the
        /// bag. It then re-adds stats, refreshes penalties, and notifies once.
        /// </summary>
        private void PutToEquipment(Bag.Bag item)
        {
            if (item.equipmentType == EquipmentType.Null)
                return;

            var index = BagItems.IndexOf(item);

            var slot = CheckSlotEquipment(item.equipmentType);
            if (slot == null)
                return;

            // item_amount is clamped to the int range before it is passed to the quest counter.
            QuestManager.ChangeQuestItem(true, item.item_id, BagInventoryHelper.ClampToInt(item.item_amount));

            switch (slot.equipmentType)
            {
                case EquipmentType.Right_Hand:
                case EquipmentType.Left_Hand:
                    // Equipping a one-handed item removes any two-handed item, and equipping a
                    // two-handed item removes both hand slots. RemoveToEquip only changes
                    // slot.item_id, so the deferred Where query can still be enumerated safely.
                    // Empty slots return early because their id is 0.
                    var twoHands = SlotEquipmentItems.Where(slotEquipment => slotEquipment.equipmentType == EquipmentType.Two_Hand);
                    foreach (var item1 in twoHands)
                    {
                        RemoveToEquip(item1.item_id);
                    }

                    break;
                case EquipmentType.Two_Hand:
                    var leftOrRightHand = SlotEquipmentItems.Where(slotEquipment => slotEquipment.equipmentType == EquipmentType.Left_Hand || slotEquipment.equipmentType == EquipmentType.Right_Hand);
                    foreach (var item1 in leftOrRightHand)
                    {
                        RemoveToEquip(item1.item_id);
                    }

                    break;
            }

            if (slot.item_id == 0)
            {
                slot.item_id = item.item_id;
                BagItems[index].item_id = 0;
                BagItems[index].item_amount = 0;
                BagItems[index].equipmentType = EquipmentType.Null;
            }
            else
            {
                // The old id is kept because the slot is overwritten before the replaced item is
                // returned to the bag through Pickup_Item.
                var oldEquipmentItemId = slot.item_id;
                RemoveStatEquipmentToPlayer(ItemData.instance.Get_Item(slot.item_id), notifyStatusUpdated: false);
                slot.item_id = item.item_id;

                BagItems[index].item_id = 0;
                BagItems[index].item_amount = 0;
                BagItems[index].equipmentType = EquipmentType.Null;
                _itemPickupService.Pickup_Item(ItemData.instance.Get_Item(oldEquipmentItemId), 1);
            }

            // This is read from the slot after the assignment, so it is always the newly equipped
            // item in both branches.
            AddStatEquipmentToPlayer(ItemData.instance.Get_Item(slot.item_id), notifyStatusUpdated: false);

            RefreshEquipmentPenaltyStatus(notifyStatusUpdated: false);

            _playerStatus.UpdateAttribute(true, $"EquipItem itemId={slot.item_id} type={slot.equipmentType}", true);
            E.OnPutEquipItem();
        }

        /// <summary>
        /// Returns the first slot with the given type, or null when the list has none.
        /// </summary>
        private Slot.SlotEquipment CheckSlotEquipment(EquipmentType type)
        {
            return SlotEquipmentItems.FirstOrDefault(slotEquipment => slotEquipment.equipmentType == type);
        }

        private void RemoveToEquip(Bag.Bag item)
        {
            if (item == null || item.item_id == 0)
                return;

            RemoveToEquip(item.item_id);
        }

        /// <summary>
        /// The slot is found from the item definition's equipment type. Whatever item that slot
        /// currently holds is the one whose stats are removed and which is returned to the bag.
        /// </summary>
        private void RemoveToEquip(int itemID)
        {
            if (itemID == 0)
                return;

            var itemType = ItemsData.Get_Item(itemID).equipment_Type;
            if (itemType == EquipmentType.Null)
                return;

            var slot = CheckSlotEquipment(itemType);

            if (slot != null && slot.item_id != 0)
            {
                // Kept so the item can be returned to the bag after the slot is cleared.
                var equippedItemId = slot.item_id;
                RemoveStatEquipmentToPlayer(ItemData.instance.Get_Item(slot.item_id), notifyStatusUpdated: false);
                slot.item_id = 0;
                _itemPickupService.Pickup_Item(ItemData.instance.Get_Item(equippedItemId), 1);
                E.OnRemoteEquipItem();
                RefreshEquipmentPenaltyStatus(notifyStatusUpdated: false);
                _playerStatus.UpdateAttribute(true, $"UnequipItem itemId={equippedItemId} type={itemType}", true);
            }
        }

        /// <summary>
        /// This is used for death drops. It succeeds only when the slot of that type holds exactly
        /// itemId. Unlike RemoveToEquip, it does not return the item to the bag; it only clears the
        /// slot and its stats and returns true.
        /// </summary>
        public bool RemoveEquipmentForDeathDrop(int itemId, EquipmentType equipmentType)
        {
            if (itemId == 0 || equipmentType == EquipmentType.Null)
                return false;

            var slot = CheckSlotEquipment(equipmentType);
            if (slot == null || slot.item_id != itemId)
                return false;

            var item = ItemsData.Get_Item(itemId);
            if (item == null)
                return false;

            RemoveStatEquipmentToPlayer(item, notifyStatusUpdated: false);
            slot.item_id = 0;
            E.OnRemoteEquipItem();
            RefreshEquipmentPenaltyStatus(notifyStatusUpdated: false);
            _playerStatus.UpdateAttribute(
                true,
                $"DeathDropEquipment itemId={itemId} type={equipmentType}",
                true);
            return true;
        }

        private void RefreshEquipmentPenaltyStatus(bool notifyStatusUpdated = true)
        {
            if (_playerStatus == null || SlotEquipmentItems == null || ItemsData == null)
                return;

            // Without a hero controller, -1 is passed as the class value.
            var classType = (ClassType)(_heroController != null ? (int)_heroController.classType : -1);
            // The whole slot list and the current level are evaluated from scratch on each call,
            // so the result does not depend on earlier calls.
            var penaltyState = EquipmentPenaltyCalculator.Evaluate(SlotEquipmentItems, _playerStatus.status.lv, classType, ItemsData);
            _playerStatus.SetPenaltyStates(
                penaltyState.HasWeaponTypePenalty,
                penaltyState.GradePenaltyLevel,
                notifyStatusUpdated);
        }

        /// <summary>
        /// Ten stat fields are added here, and RemoveStatEquipmentToPlayer subtracts exactly the
        /// same ten. They must stay symmetric: equipping and then removing an item with atk 12 and
        /// def 3 brings the sum back to where it started only if both methods touch the same
        /// fields.
        /// </summary>
        private void AddStatEquipmentToPlayer(Item item, bool notifyStatusUpdated = true)
        {
            _playerStatus.statusEquip.atk          += item.atk;
            _playerStatus.statusEquip.atkSpd       += item.atkSpd;
            _playerStatus.statusEquip.criticalRate += item.criPercent;
            _playerStatus.statusEquip.def          += item.def;
            _playerStatus.statusEquip.evasion      += item.CombatEvasionBonus;
            _playerStatus.statusEquip.hp           += item.hp;
            _playerStatus.statusEquip.movespd      += item.moveSpd;
            _playerStatus.statusEquip.mp           += item.mp;
            _playerStatus.statusEquip.accuracy     += item.CombatAccuracyBonus;
            _playerStatus.statusEquip.atkRange     += item.atkRange;

            if (notifyStatusUpdated)
            {
                _playerStatus.UpdateAttribute(true, $"EquipItem itemId={item.item_ID} name={item.ItemName} type={item.EquipmentType}", true);
            }
        }

        private void RemoveStatEquipmentToPlayer(Item item, bool notifyStatusUpdated = true)
        {
            _playerStatus.statusEquip.atk          -= item.atk;
            _playerStatus.statusEquip.atkSpd       -= item.atkSpd;
            _playerStatus.statusEquip.criticalRate -= item.criPercent;
            _playerStatus.statusEquip.def          -= item.def;
            _playerStatus.statusEquip.evasion      -= item.CombatEvasionBonus;
            _playerStatus.statusEquip.hp           -= item.hp;
            _playerStatus.statusEquip.movespd      -= item.moveSpd;
            _playerStatus.statusEquip.mp           -= item.mp;
            _playerStatus.statusEquip.accuracy     -= item.CombatAccuracyBonus;
            _playerStatus.statusEquip.atkRange     -= item.atkRange;

            if (notifyStatusUpdated)
            {
                _playerStatus.UpdateAttribute(true, $"UnequipItem itemId={item.item_ID} name={item.ItemName} type={item.EquipmentType}", true);
            }
        }

        /// <summary>
        /// The handler is removed before base cleanup so that later load events don't reach a
        /// destroyed component.
        /// </summary>
        protected override void OnDestroy()
        {
            E.EquipmentPlayerLoaded -= OnEquipmentPlayerLoaded;
            base.OnDestroy();
        }

        /// <summary>
        /// This is backed by a byte because it is sent over RPC as a byte. The numeric values must
        /// match on client and server.
        /// </summary>
        private enum EquipmentCommand : byte
        {
            Equip = 0,
            Unequip = 1,
            Swap = 2
        }
    }
}
