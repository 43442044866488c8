/*
 * Runs the owning player's inventory and money, and routes every bag, shop, warehouse and item-use
 * action either to local edits or through server RPCs. On a networked client, each Request* method
 * sends an owner-only ServerRpc. The server applies the change through ServerInventoryService,
 * then answers with a TargetRpc that carries either a sequenced InventorySnapshot or a rejection.
 * The client replaces its BagProgress from the snapshot and only then runs quest, log, cooldown
 * and event side effects, so they happen once per accepted change. The bag and warehouse lists are
 * always padded to the grid size from inventory[0] before they are read by slot index.
 */
using System.Collections.Generic;
using System.Linq;
using Client.VContainer;
using VContainer;
using Sound;
using Cysharp.Threading.Tasks;
using Data;
using NorroVel.Localizations;
using NorroVel.Windows;
using Game;
using Game.Bag;
using Game.EventSystem;
using Game.Quest;
using Game.Slot;
using Game.Slot.Enum;
using Game.Core;
using Menu;
using SaveData;
using SaveData.DataStorage;
using Server;
using UI.Message;
using UI.Popups;
using UnityEngine;

using Player.Camera;
using Player.Controller.HeroController;
using Player.Controller.PlayerSkill;

namespace Game
{
    [UnityEngine.Scripting.Preserve]
    public class GameManager : global::PurrNet.NetworkBehaviour
    {
        /// <summary>
        /// Injected services and progress objects, filled by InjectScope in Awake; Start and every
        /// inventory method rely on them being set.
        /// </summary>
        [Inject] public AppData AppData;
        [Inject] public GameEventSystem E { get; set; }
        [Inject] public WindowsManager WindowsManager { get; set; }
        [Inject] public ItemData ItemsData { get; set; }
        [Inject] public QuestManager QuestManager { get; set; }
        [Inject] public SlotProgress SlotProgress { get; set; }
        [Inject] public BagProgress BagProgress { get; set; }
        [Inject] public QuestProgress QuestProgress { get; set; }
        [Inject] public BuffProgress BuffProgress { get; set; }
        [Inject] public ActionBarProgress ActionBarProgress { get; set; }
        [Inject] public ActionBarStorage ActionBarStorage { get; set; }
        [Inject] public PlayerStatusProgress PlayerStatusProgress { get; set; }
        [Inject] public TransactionManager TransactionManager { get; set; }

        /// <summary>
        /// Points at the locally owned instance only; OnSpawned sets it for the owner and
        /// ClearStaticInstance resets it.
        /// </summary>
        public static GameManager I { get; private set; }
        public Transform Player => transform;
        [SerializeField] private ItemDropService _itemDropService;

        /// <summary>
        /// Scene-assigned services that carry out drops, pickups and equips; the warehouse methods
        /// below delete from and add to the bag through them.
        /// </summary>
        public ItemDropService DropService => _itemDropService;
        [SerializeField] private ItemPickupService _itemPickupService;

        public ItemPickupService PickupService => _itemPickupService;
        [SerializeField] private ItemEquipService _itemEquipService;
        public ItemEquipService EquipService => _itemEquipService;
        [SerializeField] private PlayerStatus _playerStatus;
        /// <summary>
        /// If these are not assigned in the inspector, Awake fills them from components on the same
        /// GameObject.
        /// </summary>
        public PlayerStatus PlayerStatus { get => _playerStatus; private set => _playerStatus = value; }
        [SerializeField] private HeroController _heroController;
        public HeroController HeroController { get => _heroController; private set => _heroController = value; }
        [SerializeField] private PlayerSkill _playerSkill;
        public PlayerSkill PlayerSkill { get => _playerSkill; private set => _playerSkill = value; }

        /// <summary>
        /// Views over the injected progress data; these return the live lists, so edits through
        /// them change the saved progress directly.
        /// </summary>
        public int PlayerLevel => PlayerStatusProgress.playerLevel;
        public List<Bag.Bag> BagItems => BagProgress.bagItem;
        public List<Bag.Bag> WarehouseItems => BagProgress.warehouseItem;
        public List<SlotEquipment> SlotEquipmentItems => SlotProgress.slotEquipment;

        private float _countPickup;
        private RaycastHit _hit;
        private bool _hoverSlot;
        private bool _pickupStay;
        public long Money
        {
            // Money is not stored separately; it is read from and written to the currency entry
            // kept inside BagProgress.
            get => BagInventoryHelper.GetCurrencyAmount(BagProgress);
            set
            {
                // A dedicated server, which is a server but not a client, ignores local money
                // writes; its money changes come through ServerInventoryService instead.
                if (isServer && !isClient)
                {
                    return;
                }

                // Negative totals are clamped to zero, and the slots are padded first so that the
                // currency helper always sees a full-size bag.
                value = System.Math.Max(0, value);
                EnsureInventorySlots();
                // If the helper cannot store the amount, the method returns without raising the
                // money event, so the UI never shows a change that did not happen.
                if (!BagInventoryHelper.TrySetCurrencyAmount(BagProgress, value))
                {
                    return;
                }

                E.OnChangeMoney();
            }
        }
        public bool IsEquipmentWeapon { get; set; }

        /// <summary>
        /// The grid dimensions are taken from the first entry; for example, row 4 and colum 6 give
        /// 24 slots for both the bag and the warehouse.
        /// </summary>
        public Inventory[] inventory;
        public int MaxWarehouseSize => inventory[0].row * inventory[0].colum;
        public int MaxBagSize => inventory[0].row * inventory[0].colum;

        /// <summary>
        /// Sequence of the newest InventorySnapshot applied here; older or repeated snapshots are
        /// dropped against it.
        /// </summary>
        private uint _lastAppliedInventorySequence;
        /// <summary>
        /// Counter for warehouse stack requests; it is incremented before each send, so the first
        /// request id is 1 and 0 is never sent.
        /// </summary>
        private uint _warehouseStackRequestSequence;
        /// <summary>
        /// Each cooldown holds the item id and the unscaled time at which it ends; they are set
        /// only after a confirmed UseWithEffect and are read by GetCleanseCooldown.
        /// </summary>
        private System.ValueTuple<int, double> _antidoteCooldown;
        private System.ValueTuple<int, double> _bandageCooldown;
        /// <summary>
        /// Server-side record of the highest stack request id accepted per item id; it is used to
        /// drop duplicated or reordered requests.
        /// </summary>
        private readonly Dictionary<int, uint> _lastWarehouseStackRequestByItem = new();

        private void Awake()
        {
            // Injection has to happen before Start, which subscribes to events on E and calls into
            // the progress objects.
            this.InjectScope(MonoHelper.Scope);
            if (!PlayerStatus) PlayerStatus = GetComponent<PlayerStatus>();
            if (!PlayerSkill) PlayerSkill = GetComponent<PlayerSkill>();
            if (!HeroController) HeroController = GetComponent<HeroController>();
        }

        protected override void OnSpawned()
        {
            if (!isOwner)
            {
                return;
            }

            I = this;
            PlayerStatus?.LogVitalsTrace($"GameManager owner spawned gm={name}#{GetInstanceID()} playerStatus={PlayerStatus?.name}#{PlayerStatus?.GetInstanceID()}");
            MinimapCamera.SetHeroLink(gameObject);
            WowCamera.SetHeroLink(gameObject);
        }

        protected override void OnDespawned()
        {
            ClearStaticInstance();
            base.OnDespawned();
        }

        private void Start()
        {
            // Subscriptions are paired with the removals in OnDestroy; SetPrepareData runs once
            // now and again whenever saved data finishes loading.
            E.OnInitComplete();

            E.LoadPlayerPosition += HeroController.TeleportPlayer;
            E.LoadDataComplete += SetPrepareData;
            _heroController.OnChangePlayerPosition += PlayerStatus.UpdateStatusPosition;
            SetPrepareData();
        }

        private void SetPrepareData()
        {
            EnsureInventorySlots();
        }

        /// <summary>
        /// Must run before any code indexes slots up to MaxBagSize or MaxWarehouseSize, and again
        /// after anything replaces the lists, such as a load or a snapshot.
        /// </summary>
        public void EnsureInventorySlots()
        {
            EnsureSlots(BagItems, MaxBagSize);
            EnsureSlots(WarehouseItems, MaxWarehouseSize);
            BagInventoryHelper.NormalizeNonStackableItems(BagItems, ItemsData);
            BagInventoryHelper.NormalizeNonStackableItems(WarehouseItems, ItemsData);
        }

        /// <summary>
        /// Only grows the list. For example, a count of 10 with a required count of 24 appends 14
        /// empty Bag entries, and a list that is already longer is left as it is.
        /// </summary>
        private static void EnsureSlots(List<Bag.Bag> items, int requiredCount)
        {
            for (int i = items.Count; i < requiredCount; i++)
            {
                items.Add(new Bag.Bag());
            }
        }

        /// <summary>
        /// The Call* methods open the matching popup and hand it the component taken from the
        /// clicked NPC; they do not check whether that component is present.
        /// </summary>
        public void CallShop(GameObject npc)
        {
            var itemList = npc.GetComponent<ShopItemlist>();
            WindowsManager.OpenCustom<PopupShop>().Initialized(itemList);
        }

        public void CallQuest(GameObject npc, List<QuestSetting> questSettings = null)
        {
            WindowsManager.OpenCustom<PopupQuest>().Initialized(npc.GetComponent<Npc.NpcController>(), questSettings);
        }

        public void CallTeleport(GameObject npc)
        {
            WindowsManager.OpenCustom<PopupTeleport>()
                .Init(npc.GetComponent<Npc.NpcController>().teleportSetting);
        }

        public void CallSellerShop(GameObject npc)
        {
            WindowsManager.OpenCustom<PopupSellersShop>().Initialize(npc.GetComponent<CustomerShop>());
        }

        public void CallWarehouse(GameObject npc)
        {
            WindowsManager.OpenCustom<PopupWarehouse>().Initialize(npc.GetComponent<CustomerShop>());
        }

        public void CallTrainerShop(GameObject npc)
        {
            WindowsManager.OpenCustom<PopupSkillLearn>().Initialize(npc.GetComponent<Npc.NpcController>());
        }
        
        public void CallCrafterShop(GameObject npc)
        {
            WindowsManager.OpenCustom<PopupCraft>().Initialize(npc.GetComponent<Game.Craft.CraftItemList>());
        }

        public void CallCrafterPotionsShop(GameObject npc)
        {
            WindowsManager.OpenCustom<PopupCraftPotions>().Initialize(npc.GetComponent<Game.Craft.CraftItemList>());
        }

        /// <summary>
        /// Local, non-networked deposit: it moves ItemAmount units of the first unequipped bag
        /// entry with the matching id into the warehouse, and returns whether a place was found.
        /// </summary>
        public bool PutItemToWarehouse(WarehouseItem warehouseItem, float percentSell)
        {
            Bag.Bag item = null;
            foreach (Bag.Bag i in BagItems)
                if (!i.isEquip)
                {
                    if (warehouseItem.ItemId == i.item_id)
                    {
                        item = i;
                        break;
                    }
                }

            bool findSlot = false;
            // Only the first warehouseSize slots are searched, so the lists must already be padded
            // by EnsureInventorySlots.
            int warehouseSize = inventory[0].row * inventory[0].colum;

            if (item is null)
            {
                return false;
            }

            // Stackable items, those with a Null equipment type, are first added to an existing
            // warehouse stack with the same id, and otherwise placed into the first empty slot as
            // a single stack.
            if (item.equipmentType == EquipmentType.Null)
            {
                for (int i = 0; i < warehouseSize; i++)
                    if (WarehouseItems[i].item_id == item.item_id)
                    {
                        WarehouseItems[i].item_amount += warehouseItem.ItemAmount;
                        findSlot = true;
                        break;
                    }

                if (!findSlot)
                {
                    for (int i = 0; i < warehouseSize; i++)
                        if (WarehouseItems[i].item_id == 0)
                        {
                            WarehouseItems[i].item_id = warehouseItem.ItemId;
                            WarehouseItems[i].item_amount = warehouseItem.ItemAmount;
                            WarehouseItems[i].equipmentType = item.equipmentType;
                            WarehouseItems[i].typeBottle = item.typeBottle;
                            WarehouseItems[i].isEquip = false;
                            findSlot = true;
                            break;
                        }
                }
            }

            // This runs when nothing has been placed yet, which covers all equipment, and then
            // only if there are at least as many empty slots as units. Each unit then takes its
            // own slot with amount 1; for example, depositing 3 swords needs 3 empty slots and
            // fills them one by one.
            if (!findSlot && WarehouseItems.Take(warehouseSize).Count(w => w.item_id == 0) >= warehouseItem.ItemAmount)
            {
                int count = 0;
                for (int i = 0; i < warehouseItem.ItemAmount; i++)
                    for (int j = 0; j < warehouseSize; j++)
                        if (WarehouseItems[j].item_id == 0)
                        {
                            WarehouseItems[j].item_id = warehouseItem.ItemId;
                            WarehouseItems[j].item_amount = 1;
                            WarehouseItems[j].equipmentType = item.equipmentType;
                            WarehouseItems[j].typeBottle = item.typeBottle;
                            WarehouseItems[j].isEquip = false;
                            count++;
                            break;
                        }

                if (count >= warehouseItem.ItemAmount)
                {
                    findSlot = true;
                }
            }

            // The bag is reduced only after the warehouse accepted the item. Stackables are
            // deleted in one call for the whole amount, and equipment is deleted one unit per call
            // to match the one-unit warehouse slots.
            var deleteItem = findSlot;
            if (deleteItem)
            {
                if (item.equipmentType == EquipmentType.Null)
                {
                    _itemDropService.Delete_Item(item.item_id, warehouseItem.ItemAmount, false);
                }
                else
                {
                    for (int i = 0; i < warehouseItem.ItemAmount; i++)
                        _itemDropService.Delete_Item(item.item_id, 1, false);
                }
            }

            // The warehouse change event is raised even when nothing moved, so open views still
            // refresh; the log entry below is only written on success.
            E.OnChangeItemInToWarehouse();

            if (deleteItem)
            {
                GLog.I?.AddPersonalMessages(
                    this,
                    GLogMessageType.Warehouse,
                    $"{LocalizationManager.TranslateKey(LockitKey.log_mess_warehouse_deposit)}",
                    new List<object> { warehouseItem.ItemAmount, warehouseItem.ItemName },
                    Color.cyan);
            }

            return findSlot;
        }

        /// <summary>
        /// Local withdraw: it reduces the first warehouse slot with the id and clears that slot
        /// once its count reaches zero or below. It then adds the requested amount to the bag
        /// through the pickup service.
        /// </summary>
        public bool TakeItemFromWarehouse(WarehouseItem warehouseItem, float percentSell)
        {
            Bag.Bag item = null;
            foreach (Bag.Bag i in WarehouseItems)
                if (warehouseItem.ItemId == i.item_id)
                {
                    // When the slot is cleared, every field is reset to its empty values, so that
                    // id 0 alone marks the slot as free for the deposit search.
                    i.item_amount -= warehouseItem.ItemAmount;
                    item = i;

                    if (i.item_amount <= 0)
                    {
                        i.item_id = 0;
                        i.item_amount = 0;
                        i.equipmentType = EquipmentType.Null;
                        i.typeBottle = BottleType.Null;
                    }

                    break;
                }

            if (item is null)
            {
                return false;
            }

            _itemPickupService.Pickup_Item(ItemData.instance.Get_Item(warehouseItem.ItemId), warehouseItem.ItemAmount);
            GLog.I?.AddPersonalMessages(
                this,
                GLogMessageType.Warehouse,
                $"{LocalizationManager.TranslateKey(LockitKey.log_mess_warehouse_withdraw)}",
                new List<object> { warehouseItem.ItemAmount, warehouseItem.ItemName },
                Color.cyan);
            return true;
        }

        /// <summary>
        /// On a networked client the sale is sent to the server and nothing changes locally until
        /// the snapshot returns; the code below is the offline or server-local path.
        /// </summary>
        public void ToSellItemInShop(SaleItem item, float percentSell)
        {
            if (global::PurrNet.NetworkManager.main != null && global::PurrNet.NetworkManager.main.isClient)
            {
                RequestSellItem(item.ItemId, item.ItemAmount, percentSell);
                return;
            }

            int amountSell = item.ItemAmount;
            int soldAmount = 0;
            foreach (Bag.Bag i in BagItems)
            {
                if (amountSell <= 0)
                    break;

                if (!i.isEquip)
                {
                    if (item.ItemId == i.item_id)
                    {
                        // Each slot sells at most what it holds. For example, selling 5 with
                        // stacks of 3 and 4 takes 3 from the first slot and 2 from the second.
                        int countSell = Mathf.Min(amountSell, BagInventoryHelper.ClampToInt(i.item_amount));

                        // The payout is truncated per slot. For example, Price 100, percentSell
                        // 0.5 and countSell 3 give 150 added to Money, which on a dedicated server
                        // is ignored by the setter.
                        Money += (int)(item.Price * percentSell * countSell);
                        i.item_amount -= countSell;
                        amountSell -= countSell;
                        soldAmount += countSell;
                        if (i.item_amount <= 0)
                        {
                            i.item_id = 0;
                            i.item_amount = 0;
                            i.equipmentType = EquipmentType.Null;
                            i.typeBottle = BottleType.Null;
                        }
                    }
                }

                
            }
            // Quest progress and the sale log use the total actually sold, which can be less than
            // requested when the bag holds fewer units.
            if (soldAmount > 0)
            {
                QuestManager.ChangeQuestItem(true, item.ItemId, soldAmount);
                GLog.I?.AddPersonalMessages(
                    this,
                    GLogMessageType.Purchase,
                    $"{LocalizationManager.TranslateKey(LockitKey.log_mess_item_sold)}",
                    new List<object>
                    {
                        soldAmount,
                        item.ItemName,
                        (int)(item.Price * percentSell * soldAmount)
                    },
                    Color.green);
            }

            E.OnSellItem();
        }

        /// <summary>
        /// On a networked client the use is forwarded through RequestUseItem; otherwise the quest
        /// count is changed first, and then consumables are applied and removed from the bag
        /// locally.
        /// </summary>
        public void Use_Item(int itemID, bool isNeedEffect = false)
        {
            if (global::PurrNet.NetworkManager.main != null && global::PurrNet.NetworkManager.main.isClient)
            {
                RequestUseItem(itemID, isNeedEffect);
                return;
            }

            QuestManager.ChangeQuestItem(true, itemID, 1);
            Item item = ItemData.instance.Get_Item(itemID);
            if (item is not null)
            {
                // Only consumables, meaning no equipment type and not gold, are spent here;
                // equipment only raises the equip event.
                if (item.equipment_Type == EquipmentType.Null && !item.gold)
                {
                    if (isNeedEffect)
                    {
                        AddEffectItemToPlayer(item);
                    }

                    // Every bag slot holding this id loses one unit, and a slot that reaches zero
                    // is reset to empty.
                    foreach (var i in BagItems.Where(bag => bag.item_id == itemID))
                    {
                        i.item_amount--;

                        if (i.item_amount <= 0)
                        {

                            i.item_id = 0;
                            i.item_amount = 0;
                            i.equipmentType = EquipmentType.Null;
                            i.typeBottle = BottleType.Null;
                        }
                    }
                }
                else if (item.equipment_Type is not EquipmentType.Null)
                {
                    E.OnPutEquipItem();
                    Debug.Log("Equipment");
                }
            }

            E.OnUsedItem();
        }

        /// <summary>
        /// The Request* methods share one routing rule: invalid ids or amounts are ignored, a host
        /// applies the change directly under the owner's id, and an owning client sends the
        /// matching ServerRpc. A non-owner client does nothing.
        /// </summary>
        public void RequestBuyItem(int itemId, int amount)
        {
            if (itemId <= 0 || amount <= 0)
            {
                return;
            }

            if (isServer)
            {
                ApplyBuyOnServer(owner ?? default, itemId, amount);
                return;
            }

            if (isClient && isOwner)
            {
                RequestBuyItemServerRpc(itemId, amount);
            }
        }

        public void RequestSellItem(int itemId, int amount, float percentSell)
        {
            if (itemId <= 0 || amount <= 0)
            {
                return;
            }

            if (isServer)
            {
                ApplySellOnServer(owner ?? default, itemId, amount, percentSell);
                return;
            }

            if (isClient && isOwner)
            {
                RequestSellItemServerRpc(itemId, amount, percentSell);
            }
        }

        public void RequestUseItem(int itemId, bool isNeedEffect)
        {
            if (itemId <= 0)
            {
                return;
            }

            if (isServer)
            {
                ApplyUseItemOnServer(owner ?? default, itemId, isNeedEffect);
                return;
            }

            if (isClient && isOwner)
            {
                RequestUseItemServerRpc(itemId, isNeedEffect);
            }
        }

        public void RequestMoveToWarehouse(int itemId, int amount)
        {
            if (itemId <= 0 || amount <= 0)
            {
                return;
            }

            if (isServer)
            {
                ApplyMoveToWarehouseOnServer(owner ?? default, itemId, amount);
                return;
            }

            if (isClient && isOwner)
            {
                RequestMoveToWarehouseServerRpc(itemId, amount);
            }
        }

        public void RequestTakeFromWarehouse(int itemId, int amount)
        {
            if (itemId <= 0 || amount <= 0)
            {
                return;
            }

            if (isServer)
            {
                ApplyTakeFromWarehouseOnServer(owner ?? default, itemId, amount);
                return;
            }

            if (isClient && isOwner)
            {
                RequestTakeFromWarehouseServerRpc(itemId, amount);
            }
        }

        public void RequestSetWarehouseStackAmount(int itemId, int desiredAmount)
        {
            if (itemId <= 0 || desiredAmount < 0)
            {
                return;
            }

            // The id is taken before the branch, so host and client requests come from one
            // increasing sequence that the server uses to drop repeats.
            var requestId = ++_warehouseStackRequestSequence;
            if (isServer)
            {
                ApplySetWarehouseStackAmountOnServer(owner ?? default, itemId, desiredAmount, requestId);
                return;
            }

            if (isClient && isOwner)
            {
                RequestSetWarehouseStackAmountServerRpc(itemId, desiredAmount, requestId);
            }
        }

        /// <summary>
        /// Replaces both the bag and the warehouse from a JSON BagProgress and then pads them;
        /// unlike the overload below, it does not check any sequence number. The flags only choose
        /// which change events are raised.
        /// </summary>
        public void ApplyInventorySnapshot(string payload, bool changeMoney, bool changeBag, bool changeWarehouse)
        {
            if (string.IsNullOrWhiteSpace(payload))
            {
                return;
            }

            var snapshot = Newtonsoft.Json.JsonConvert.DeserializeObject<BagProgress>(payload);
            if (snapshot is null)
            {
                return;
            }

            // The lists are cleared and refilled in place rather than swapped, so the BagItems and
            // WarehouseItems views and any other holders of these lists see the new contents.
            BagProgress.bagItem.Clear();
            if (snapshot.bagItem is not null)
            {
                BagProgress.bagItem.AddRange(snapshot.bagItem);
            }

            BagProgress.warehouseItem.Clear();
            if (snapshot.warehouseItem is not null)
            {
                BagProgress.warehouseItem.AddRange(snapshot.warehouseItem);
            }

            EnsureInventorySlots();
            if (changeMoney)
            {
                E.OnChangeMoney();
            }

            if (changeWarehouse)
            {
                E.OnChangeItemInToWarehouse();
            }

            if (changeBag)
            {
                E.OnPickUpItem();
            }
        }

        /// <summary>
        /// Applies a server snapshot only if its sequence is newer than the last one applied,
        /// records that sequence, and returns false for stale or repeated snapshots so the caller
        /// can skip side effects.
        /// </summary>
        public bool ApplyInventorySnapshot(InventorySnapshot snapshot, bool changeMoney, bool changeBag, bool changeWarehouse)
        {
            if (!PlayerStateSnapshotProtocol.IsNewer(snapshot.Sequence, _lastAppliedInventorySequence))
            {
                return false;
            }

            _lastAppliedInventorySequence = snapshot.Sequence;
            PlayerStateSnapshotProtocol.Apply(snapshot, BagProgress);
            EnsureInventorySlots();
            if (changeMoney)
            {
                E.OnChangeMoney();
            }

            if (changeWarehouse)
            {
                E.OnChangeItemInToWarehouse();
            }

            if (changeBag)
            {
                E.OnPickUpItem();
            }

            return true;
        }

        /// <summary>
        /// Each ServerRpc needs ownership through the attribute and also checks that the sender
        /// matches this object's owner before it hands off to the matching Apply*OnServer method.
        /// </summary>
        [global::PurrNet.ServerRpc(requireOwnership: true)]
        private void RequestBuyItemServerRpc(int itemId, int amount, global::PurrNet.RPCInfo info = default)
        {
            if (!IsAuthorizedSender(info.sender))
            {
                return;
            }

            ApplyBuyOnServer(info.sender, itemId, amount);
        }

        [global::PurrNet.ServerRpc(requireOwnership: true)]
        private void RequestSellItemServerRpc(int itemId, int amount, float percentSell, global::PurrNet.RPCInfo info = default)
        {
            if (!IsAuthorizedSender(info.sender))
            {
                return;
            }

            ApplySellOnServer(info.sender, itemId, amount, percentSell);
        }

        [global::PurrNet.ServerRpc(requireOwnership: true)]
        private void RequestUseItemServerRpc(int itemId, bool isNeedEffect, global::PurrNet.RPCInfo info = default)
        {
            if (!IsAuthorizedSender(info.sender))
            {
                return;
            }

            ApplyUseItemOnServer(info.sender, itemId, isNeedEffect);
        }

        [global::PurrNet.ServerRpc(requireOwnership: true)]
        private void RequestMoveToWarehouseServerRpc(int itemId, int amount, global::PurrNet.RPCInfo info = default)
        {
            if (!IsAuthorizedSender(info.sender))
            {
                return;
            }

            ApplyMoveToWarehouseOnServer(info.sender, itemId, amount);
        }

        [global::PurrNet.ServerRpc(requireOwnership: true)]
        private void RequestTakeFromWarehouseServerRpc(int itemId, int amount, global::PurrNet.RPCInfo info = default)
        {
            if (!IsAuthorizedSender(info.sender))
            {
                return;
            }

            ApplyTakeFromWarehouseOnServer(info.sender, itemId, amount);
        }

        [global::PurrNet.ServerRpc(requireOwnership: true)]
        private void RequestSetWarehouseStackAmountServerRpc(int itemId, int desiredAmount, uint requestId, global::PurrNet.RPCInfo info = default)
        {
            if (!IsAuthorizedSender(info.sender))
            {
                return;
            }

            ApplySetWarehouseStackAmountOnServer(info.sender, itemId, desiredAmount, requestId);
        }

        private bool IsAuthorizedSender(global::PurrNet.PlayerID sender)
        {
            // Fails on any non-server peer and on objects without an owner, so an unowned
            // GameManager never accepts inventory RPCs.
            return isServer && owner is not null && owner == sender;
        }

        private void ApplyBuyOnServer(global::PurrNet.PlayerID player, int itemId, int amount)
        {
            var item = ItemsData.Get_Item(itemId);
            // A missing ServerInventoryService counts as a rejection, so the client still gets an
            // answer; buy and sell results ask for both the money and the bag events.
            var accepted = ServerInventoryService.Current is not null && ServerInventoryService.Current.TryBuy(player, item, amount);
            SendInventoryResult(player, accepted, itemId, amount, InventoryOperation.Buy, true, true);
        }

        private void ApplySellOnServer(global::PurrNet.PlayerID player, int itemId, int amount, float percentSell)
        {
            var item = ItemsData.Get_Item(itemId);
            var accepted = ServerInventoryService.Current is not null && ServerInventoryService.Current.TrySell(player, item, amount, percentSell, out _);
            SendInventoryResult(player, accepted, itemId, amount, InventoryOperation.Sell, true, true);
        }

        private void ApplyUseItemOnServer(global::PurrNet.PlayerID player, int itemId, bool isNeedEffect)
        {
            var item = ItemsData.Get_Item(itemId);
            // Bottles that have a cleansed effect id are rejected on this path;
            // TryConsumeValidatedBottleOnServer is the method here that accepts them, after it
            // checks the declared bottle type.
            if (item != null && item.bottle_Type.GetCleansedEffectId() != null)
            {
                SendInventoryResult(player, false, itemId, 1, isNeedEffect ? InventoryOperation.UseWithEffect : InventoryOperation.Use, false, true);
                return;
            }

            var usedInventoryItem = ServerInventoryService.Current is not null && ServerInventoryService.Current.TryUseItem(player, item);
            // The server applies the consumable effect only after the item was actually spent, and
            // does so when the caller asked for the effect or when the item grants exp or sp.
            var appliesGameplayEffect = item is not null && (item.exp > 0 || item.sp > 0);
            if (usedInventoryItem && (isNeedEffect || appliesGameplayEffect))
            {
                HeroIdentity.TryApplyConsumableEffect(player, itemId);
            }

            SendInventoryResult(player, usedInventoryItem, itemId, 1, isNeedEffect ? InventoryOperation.UseWithEffect : InventoryOperation.Use, false, true);
        }

        /// <summary>
        /// Spends a bottle only when the item's bottle type matches the type the caller claims;
        /// items with a cleansed effect are reported as UseWithEffect, so the client plays the
        /// effect and starts the cooldown.
        /// </summary>
        public bool TryConsumeValidatedBottleOnServer(global::PurrNet.PlayerID player, int itemId, BottleType bottleType)
        {
            if (!isServer || itemId <= 0 || bottleType == BottleType.Null)
            {
                return false;
            }

            var item = ItemsData.Get_Item(itemId);
            bool accepted = item is not null
                && item.bottle_Type == bottleType
                && ServerInventoryService.Current is not null
                && ServerInventoryService.Current.TryUseItem(player, item);
            var operation = bottleType.GetCleansedEffectId() != null
                ? InventoryOperation.UseWithEffect
                : InventoryOperation.Use;
            SendInventoryResult(player, accepted, itemId, 1, operation, false, true);
            return accepted;
        }

        private void ApplyMoveToWarehouseOnServer(global::PurrNet.PlayerID player, int itemId, int amount)
        {
            var item = ItemsData.Get_Item(itemId);
            // Items with a Null equipment type are always rejected for warehouse moves on this
            // path, so only equipment, or an id that does not resolve to an item, reaches the
            // service.
            if (item is not null && item.equipment_Type is EquipmentType.Null)
            {
                SendInventoryResult(player, false, itemId, amount, InventoryOperation.MoveToWarehouse, changeMoney: false, changeBag: true, changeWarehouse: true);
                return;
            }

            var accepted = ServerInventoryService.Current is not null && ServerInventoryService.Current.TryMoveToWarehouse(player, item, amount);
            SendInventoryResult(player, accepted, itemId, amount, InventoryOperation.MoveToWarehouse, changeMoney: false, changeBag: true, changeWarehouse: true);
        }

        private void ApplyTakeFromWarehouseOnServer(global::PurrNet.PlayerID player, int itemId, int amount)
        {
            var item = ItemsData.Get_Item(itemId);
            if (item is not null && item.equipment_Type is EquipmentType.Null)
            {
                SendInventoryResult(player, false, itemId, amount, InventoryOperation.TakeFromWarehouse, changeMoney: false, changeBag: true, changeWarehouse: true);
                return;
            }

            var accepted = ServerInventoryService.Current is not null && ServerInventoryService.Current.TryTakeFromWarehouse(player, item, amount);
            SendInventoryResult(player, accepted, itemId, amount, InventoryOperation.TakeFromWarehouse, changeMoney: false, changeBag: true, changeWarehouse: true);
        }

        private void ApplySetWarehouseStackAmountOnServer(global::PurrNet.PlayerID player, int itemId, int desiredAmount, uint requestId)
        {
            // Repeated or out-of-order stack requests return without any reply, so the client gets
            // neither a snapshot nor a rejection for them.
            if (IsDuplicateWarehouseStackRequest(itemId, requestId))
            {
                return;
            }

            var item = ItemsData.Get_Item(itemId);
            // The delta set by the service, not the desired amount, is sent back as the amount of
            // the operation.
            var deltaAmount = 0;
            var accepted = ServerInventoryService.Current is not null
                && ServerInventoryService.Current.TrySetWarehouseStackAmount(player, item, desiredAmount, out deltaAmount);
            SendInventoryResult(
                player,
                accepted,
                itemId,
                deltaAmount,
                InventoryOperation.SetWarehouseStackAmount,
                changeMoney: false,
                changeBag: true,
                changeWarehouse: true);
        }

        private bool IsDuplicateWarehouseStackRequest(int itemId, uint requestId)
        {
            // An id of 0 is always treated as a repeat. Otherwise an id must be strictly greater
            // than the last one stored for the item: with 5 stored, 4 and 5 are dropped, and 6 is
            // accepted and stored.
            if (requestId == 0)
            {
                return true;
            }

            if (_lastWarehouseStackRequestByItem.TryGetValue(itemId, out var lastRequestId) && requestId <= lastRequestId)
            {
                return true;
            }

            _lastWarehouseStackRequestByItem[itemId] = requestId;
            return false;
        }

        private void SendInventoryResult(
            global::PurrNet.PlayerID player,
            bool accepted,
            int itemId,
            int amount,
            InventoryOperation operation,
            bool changeMoney,
            bool changeBag,
            bool changeWarehouse = false)
        {
            // On success a full snapshot is built under the player's next state sequence, saved,
            // and sent only to that player; if any step fails, the player gets a rejection instead
            // of a partial update.
            if (accepted
                && ServerBagSnapshotService.Current is not null
                && ServerBagSnapshotService.Current.TryBuildInventorySnapshot(player, HeroIdentity.NextOwnerStateSequence(player), out var snapshot))
            {
                ServerBagSnapshotService.Current.TrySaveSnapshot(player, null);
                InventorySnapshotTargetRpc(player, snapshot, itemId, amount, operation, changeMoney, changeBag, changeWarehouse);
            }
            else
            {
                // Only buy and sell rejections check whether karma blocks the NPC shop, which
                // changes the message the client shows.
                var blockedByKarma = operation is InventoryOperation.Buy or InventoryOperation.Sell
                    && ServerInventoryService.Current is not null
                    && ServerInventoryService.Current.IsNpcShopBlockedByKarma(player);
                InventoryRejectedTargetRpc(player, operation, itemId, blockedByKarma);
            }
        }

        [global::PurrNet.TargetRpc]
        private void InventorySnapshotTargetRpc(global::PurrNet.PlayerID target, InventorySnapshot snapshot, int itemId, int amount, InventoryOperation operation, bool changeMoney, bool changeBag, bool changeWarehouse)
        {
            // A dedicated server has no local inventory UI to update, so it skips both target
            // RPCs.
            if (isServer && !isClient)
            {
                return;
            }

            // Side effects only follow a snapshot that was actually applied, so a stale or
            // repeated one cannot log a purchase or count quest items twice.
            if (ApplyInventorySnapshot(snapshot, changeMoney, changeBag, changeWarehouse))
            {
                ApplyConfirmedInventorySideEffects(itemId, amount, operation);
            }
        }

        [global::PurrNet.TargetRpc]
        private void InventoryRejectedTargetRpc(global::PurrNet.PlayerID target, InventoryOperation operation, int itemId, bool blockedByKarma)
        {
            if (isServer && !isClient)
            {
                return;
            }

            GLog.I?.AddPersonalMessages(
                this,
                GLogMessageType.Validation,
                LocalizationManager.TranslateKey(blockedByKarma ? LockitKey.log_mess_npc_shop_karma_rejected : LockitKey.not_enough_space_in_bag_desc),
                Color.yellow);
        }

        /// <summary>
        /// Returns the stored (itemId, endTime) for antidote or bandage, and (0, 0) for any other
        /// bottle type.
        /// </summary>
        internal (int itemId, double endTime) GetCleanseCooldown(BottleType bottleType)
        {
            return bottleType switch
            {
                BottleType.Antidote => _antidoteCooldown,
                BottleType.Bandage => _bandageCooldown,
                _ => default
            };
        }

        private void ApplyConfirmedInventorySideEffects(int itemId, int amount, InventoryOperation operation)
        {
            // A confirmed buy adds to quest progress and logs the cost as the item's price times
            // the amount; it raises no event here because the snapshot flags already raised the
            // money and bag events.
            if (operation is InventoryOperation.Buy)
            {
                QuestManager.ChangeQuestItem(false, itemId, amount);
                var boughtItem = ItemsData.Get_Item(itemId);
                if (boughtItem is not null)
                {
                    GLog.I?.AddPersonalMessages(
                        this,
                        GLogMessageType.Purchase,
                        LocalizationManager.TranslateKey(LockitKey.log_mess_bought_item),
                        new List<object>
                        {
                            amount,
                            boughtItem.ItemName,
                            boughtItem.price * amount
                        },
                        Color.green);
                }

                return;
            }

            // Warehouse operations end here; only sell and the two use operations go on to update
            // quest progress.
            if (operation is not (InventoryOperation.Sell or InventoryOperation.Use or InventoryOperation.UseWithEffect))
            {
                return;
            }

            QuestManager.ChangeQuestItem(true, itemId, amount);
            if (operation is InventoryOperation.UseWithEffect)
            {
                var item = ItemData.instance.Get_Item(itemId);
                if (item is not null)
                {
                    // The cooldown end is taken from unscaled time, so pausing or slowing the game
                    // does not stretch it; for example, a use at 120.0 seconds ends at 130.0.
                    var cooldownEnd = Time.unscaledTimeAsDouble + 10d;
                    if (item.bottle_Type == BottleType.Antidote)
                    {
                        _antidoteCooldown = (itemId, cooldownEnd);
                    }
                    else if (item.bottle_Type == BottleType.Bandage)
                    {
                        _bandageCooldown = (itemId, cooldownEnd);
                    }

                    // Only the visual and sound are played here, because the server has already
                    // applied the gameplay effect before it sent the snapshot.
                    AddEffectItemToPlayer(item, false);
                }
            }

            if (operation is InventoryOperation.Use or InventoryOperation.UseWithEffect)
            {
                E.OnUsedItem();
            }

            if (operation is InventoryOperation.Sell)
            {
                E.OnSellItem();
            }
        }

        /// <summary>
        /// Spawns the item's effect prefab and plays its sound, and with applyGameplay set, also
        /// restores hp and mp and grants exp and sp through PlayerStatus.
        /// </summary>
        private void AddEffectItemToPlayer(Item item, bool applyGameplay = true)
        {
            if (item.item_Effect != null)
            {
                // Cleansing bottles spawn their effect at the PlayerStatus object; other items
                // spawn it at this GameManager's transform.
                var effectTransform = item.bottle_Type.GetCleansedEffectId() != null && PlayerStatus != null
                    ? PlayerStatus.transform
                    : transform;
                Instantiate(item.item_Effect, effectTransform.position, effectTransform.rotation);
            }

            AudioGameManager.Instance.PlaySoundUsed(item.item_Sfx);

            if (!applyGameplay)
            {
                return;
            }

            // A pure client also asks the server to apply the consumable, while still restoring
            // vitals locally with syncVitals set.
            if (global::PurrNet.NetworkManager.main != null && global::PurrNet.NetworkManager.main.isClient && !global::PurrNet.NetworkManager.main.isServer)
            {
                PlayerStatus?.HeroIdentity?.RequestUseConsumable(item.ItemId);
            }

            PlayerStatus.ApplyConsumableRestore(item.hp, item.mp, syncVitals: true);
            if (item.exp > 0)
            {
                PlayerStatus.AddExp(item.exp);
            }

            if (item.sp > 0)
            {
                PlayerStatus.AddSp(item.sp);
            }
        }

        protected override void OnDestroy()
        {
            // The static reference is cleared first, and the event removals below mirror the
            // subscriptions made in Start.
            ClearStaticInstance();
            base.OnDestroy();

            if (E != null)
            {
                E.OnDestroyPlayer();
                E.LoadDataComplete -= SetPrepareData;
                E.LoadPlayerPosition -= HeroController.TeleportPlayer;
            }

            if (_heroController != null && PlayerStatus != null)
                _heroController.OnChangePlayerPosition -= PlayerStatus.UpdateStatusPosition;
        }

        private void ClearStaticInstance()
        {
            if (ReferenceEquals(I, this))
            {
                I = null;
            }
        }

        /// <summary>
        /// Sent as an RPC argument between server and client, so both sides must agree on these
        /// numeric values.
        /// </summary>
        internal enum InventoryOperation
        {
            Buy = 0,
            Sell = 1,
            Use = 2,
            UseWithEffect = 3,
            MoveToWarehouse = 4,
            TakeFromWarehouse = 5,
            SetWarehouseStackAmount = 6
        }
    }
}
