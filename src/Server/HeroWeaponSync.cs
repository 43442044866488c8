/*
 * Keeps a hero's equipped items, derived equipment stats, penalty state and visible weapon mesh in
 * step between server and clients. A client asks for a change through SyncEquipmentSnapshot. That
 * opens a numbered pending request and sends the array to the server. The server checks ownership,
 * slot layout and the bag service, then commits, recomputes stats, broadcasts the weapon id to
 * observers and answers the owner with accept or reject plus its current array. A rejected or
 * unanswered request makes the client roll its local slots and stats back to an authoritative
 * array, while all enabled instances share one static list that a hidden driver ticks every 0.1
 * seconds of unscaled time to render weapon id changes and expire pending requests.
 */
using Game.Slot.Enum;
using Menu;
using PurrNet;
using PurrNet.Packing;
using System.Collections.Generic;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// Networked component whose inspector references are also filled lazily from the same
    /// GameObject by CachePenaltyReferences.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class HeroWeaponSync : global::PurrNet.NetworkBehaviour
    {
        /// <summary>
        /// Instances registered through RegisterInDriver, shared by all instances so that one
        /// driver can tick them; destroyed entries are pruned in TickAll.
        /// </summary>
        private static readonly System.Collections.Generic.List<Server.HeroWeaponSync> ActiveInstances = new System.Collections.Generic.List<Server.HeroWeaponSync>();
        /// <summary>
        /// Position i of any equipment snapshot holds the item for EquipmentSlotTypes[i], so index
        /// 4 is Left_Hand, 5 Right_Hand and 6 Two_Hand; TryBuildValidatedEquipmentSnapshot rejects
        /// an item whose type differs from its position's type.
        /// </summary>
        private static readonly Game.Slot.Enum.EquipmentType[] EquipmentSlotTypes = new Game.Slot.Enum.EquipmentType[]
        {
            Game.Slot.Enum.EquipmentType.Head_Gear,
            Game.Slot.Enum.EquipmentType.Armor,
            Game.Slot.Enum.EquipmentType.Shoes,
            Game.Slot.Enum.EquipmentType.Necklace,
            Game.Slot.Enum.EquipmentType.Left_Hand,
            Game.Slot.Enum.EquipmentType.Right_Hand,
            Game.Slot.Enum.EquipmentType.Two_Hand,
            Game.Slot.Enum.EquipmentType.Gloves,
            Game.Slot.Enum.EquipmentType.Shoulder,
            Game.Slot.Enum.EquipmentType.Bracelet,
            Game.Slot.Enum.EquipmentType.Belt,
            Game.Slot.Enum.EquipmentType.Ring
        };
        /// <summary>
        /// One hidden driver for all instances, created on the first registration and created again
        /// if it has been destroyed.
        /// </summary>
        private static Server.HeroWeaponSync.Driver _driver;
        /// <summary>
        /// Matches the length of EquipmentSlotTypes; longer snapshots are rejected by validation
        /// and truncated by ApplyEquipmentSnapshot.
        /// </summary>
        private const int EquipmentSlotCount = 12;
        /// <summary>
        /// Because the timeout is only checked on the 0.1 second tick, a rollback happens between
        /// 3.0 and about 3.1 seconds after sending.
        /// </summary>
        private const float EquipmentSnapshotAckTimeoutSeconds = 3f;
        /// <summary>
        /// Last applied snapshot, also sent back as the authoritative array in rejections; 0 marks
        /// an empty slot.
        /// </summary>
        private int[] _equippedItemIds = new int[EquipmentSlotCount];
        /// <summary>
        /// Reused buffer that the bag service fills at spawn, so spawning allocates no new array.
        /// </summary>
        private readonly int[] _spawnEquipmentItemIds = new int[EquipmentSlotCount];
        [UnityEngine.SerializeField]
        private Player.Controller.HeroController.HeroController _heroController;
        [UnityEngine.SerializeField]
        private PlayerStatus _playerStatus;
        [UnityEngine.SerializeField]
        private HeroIdentity _heroIdentity;
        [UnityEngine.SerializeField]
        private HeroCombatNetwork _heroCombatNetwork;
        [UnityEngine.SerializeField]
        private UnityEngine.MeshRenderer _renderWeapon;
        [UnityEngine.SerializeField]
        private UnityEngine.MeshFilter _renderFilterWeapon;
        /// <summary>
        /// Item id rendered as the weapon, 0 meaning none; TryApplyWeaponIfChanged renders any
        /// change to it on the next tick.
        /// </summary>
        public int WeaponItemId;
        /// <summary>
        /// Weapon id last rendered; every path that calls ApplyWeapon also sets it, so the tick
        /// does not render the same id a second time.
        /// </summary>
        private int _lastWeaponId;
        private bool _isRegisteredInDriver;
        private bool _isEquipmentSnapshotSyncPending;
        /// <summary>
        /// Only ever holds positive ids once used, so 0 in the pending id can mean that no request
        /// is open.
        /// </summary>
        private int _nextEquipmentSnapshotRequestId;
        private int _pendingEquipmentSnapshotRequestId;
        /// <summary>
        /// Unscaled time after which CheckEquipmentSnapshotTimeout rolls back; 0 when nothing is
        /// pending.
        /// </summary>
        private float _equipmentSnapshotAckDeadline;

        /// <summary>
        /// Becomes true once a snapshot has been stored or a single weapon accepted on this
        /// instance.
        /// </summary>
        public bool HasEquipmentSnapshot { get; private set; }

        public bool IsEquipmentSnapshotSyncPending
        {
            get
            {
                return this._isEquipmentSnapshotSyncPending;
            }
        }

        /// <summary>
        /// Server entry for changing only the displayed weapon. The sender must own the hero, and
        /// the item must be 0 or a hand or two-hand item that the bag service reports as equipped
        /// by that sender. On rejection the sender gets the server's current array to roll back to;
        /// on success the id goes to every observer, while the equipment array and stats stay as
        /// they were.
        /// </summary>
        [global::PurrNet.ServerRpc]
        public void SetWeaponServerRpc(int itemId, global::PurrNet.RPCInfo info = default(global::PurrNet.RPCInfo))
        {
            this.CachePenaltyReferences();
            if (!this.IsOwnerRequest(info) || !this.IsValidWeaponItem(itemId, info.sender))
            {
                this.RejectWeaponTargetRpc(info.sender, this._equippedItemIds);
                return;
            }
            this.WeaponItemId = itemId;
            this.HasEquipmentSnapshot = true;
            this.ApplyWeaponObserversRpc(itemId);
        }

        /// <summary>
        /// On the server, validates a snapshot for the hero's owner, commits it to the bag service,
        /// then applies it. Any failure leaves state unchanged without notifying anyone. A client
        /// sends it as a request that is answered, or rolled back after a timeout.
        /// </summary>
        public void SyncEquipmentSnapshot(int[] equippedItemIds)
        {
            // A null array is dropped before either path, so no request id is consumed.
            if (equippedItemIds == null)
            {
                return;
            }

            // On the server, including a host, the snapshot is committed directly for the hero's
            // recorded owner rather than for a message sender.
            if (base.isServer)
            {
                this.CachePenaltyReferences();
                HeroIdentity heroIdentity = this._heroIdentity;
                bool ownerMissing = heroIdentity == null || !heroIdentity.owner.HasValue;
                if (ownerMissing)
                {
                    return;
                }

                if (!this.TryBuildValidatedEquipmentSnapshot(equippedItemIds, this._heroIdentity.owner.Value, out int[] validatedSnapshot))
                {
                    return;
                }

                // Validation only asks CanApplyEquipmentSnapshot; here the bag service must also
                // accept the commit before stats change.
                if (ServerBagSnapshotService.Current == null || !ServerBagSnapshotService.Current.TryApplyEquipmentSnapshot(this._heroIdentity.owner.Value, validatedSnapshot))
                {
                    return;
                }

                this.ApplyAuthoritativeEquipmentSnapshot(validatedSnapshot);
                return;
            }

            // A client does no local checks; the id is taken and marked pending before the send,
            // and the server's answer is matched against it.
            this.SetEquipmentSnapshotServerRpc(this.BeginEquipmentSnapshotRequest(), equippedItemIds);
        }

        public void ApplyAuthoritativeEquipmentSnapshot(int[] equippedItemIds)
        {
            // Clients return here, so only the server recomputes stats and broadcasts a weapon
            // through this method.
            if (!base.isServer || equippedItemIds == null)
            {
                return;
            }

            this.ApplyEquipmentSnapshot(equippedItemIds);
            // The weapon shown is the right hand first, then the left hand, then two-hand.
            int resolvedWeaponItemId = ResolveWeaponItemId(equippedItemIds);
            this.WeaponItemId = resolvedWeaponItemId;
            // Buffered and run locally, so the server, current observers and later joiners all
            // render the resolved id.
            this.ApplyWeaponObserversRpc(resolvedWeaponItemId);
        }

        /// <summary>
        /// Has no server check and sends no RPC, so it only changes this machine's copy of the
        /// equipment.
        /// </summary>
        public void ApplyReplicatedEquipmentSnapshot(int[] equippedItemIds)
        {
            if (equippedItemIds == null)
            {
                return;
            }

            this.ApplyEquipmentSnapshot(equippedItemIds);
            int resolvedWeaponItemId = ResolveWeaponItemId(equippedItemIds);
            this.WeaponItemId = resolvedWeaponItemId;
            // Set before ApplyWeapon so the next tick sees no change and does not render the
            // weapon again.
            this._lastWeaponId = resolvedWeaponItemId;
            this.ApplyWeapon(resolvedWeaponItemId);
        }

        /// <summary>
        /// Server side of a client request; every exit sends exactly one answer carrying the
        /// request id, so the client can clear its pending state before the timeout. Rejections
        /// carry the server's unchanged array.
        /// </summary>
        [global::PurrNet.ServerRpc]
        private void SetEquipmentSnapshotServerRpc(int requestId, int[] equippedItemIds, global::PurrNet.RPCInfo info = default(global::PurrNet.RPCInfo))
        {
            if (!this.IsOwnerRequest(info))
            {
                this.SendEquipmentSnapshotValidationResult(info.sender, requestId, accepted: false);
                return;
            }

            // Checked against info.sender, which IsOwnerRequest has just matched to the hero's
            // owner.
            if (!this.TryBuildValidatedEquipmentSnapshot(equippedItemIds, info.sender, out int[] validatedSnapshot))
            {
                this.SendEquipmentSnapshotValidationResult(info.sender, requestId, accepted: false);
                return;
            }

            if (ServerBagSnapshotService.Current == null || !ServerBagSnapshotService.Current.TryApplyEquipmentSnapshot(info.sender, validatedSnapshot))
            {
                this.SendEquipmentSnapshotValidationResult(info.sender, requestId, accepted: false);
                return;
            }

            // Applied before answering, so an accepted reply already carries the new array.
            this.ApplyAuthoritativeEquipmentSnapshot(validatedSnapshot);
            this.SendEquipmentSnapshotValidationResult(info.sender, requestId, accepted: true);
        }

        /// <summary>
        /// Lets the owning client mirror the penalties the server computed in
        /// ApplyEquipmentPenaltyState.
        /// </summary>
        [global::PurrNet.TargetRpc]
        private void ApplyEquipmentPenaltyTargetRpc(global::PurrNet.PlayerID target, bool weaponTypePenalty, int gradePenaltyLevel)
        {
            // On a host the server has already set these penalties, so applying them here would
            // repeat the work.
            if (base.isServer)
            {
                return;
            }

            this.CachePenaltyReferences();
            if (this._playerStatus == null)
            {
                return;
            }

            this._playerStatus.SetPenaltyStates(weaponTypePenalty, gradePenaltyLevel, true);
        }

        [global::PurrNet.TargetRpc]
        private void EquipmentSnapshotValidationResultTargetRpc(global::PurrNet.PlayerID target, int requestId, bool accepted, int[] authoritativeItemIds)
        {
            if (base.isServer)
            {
                return;
            }

            // Stale answers are dropped: after request 4 times out nothing is pending, so its late
            // reply changes nothing, and while request 5 is pending a reply for 4 fails the id
            // check.
            if (!this._isEquipmentSnapshotSyncPending || requestId != this._pendingEquipmentSnapshotRequestId)
            {
                return;
            }

            this._isEquipmentSnapshotSyncPending = false;
            this._pendingEquipmentSnapshotRequestId = 0;
            this._equipmentSnapshotAckDeadline = 0f;

            // On acceptance the client's predicted state stands, so only the pending fields are
            // cleared.
            if (accepted)
            {
                return;
            }

            this.RejectPendingEquipmentSnapshot(authoritativeItemIds);
        }

        [global::PurrNet.TargetRpc]
        private void RejectWeaponTargetRpc(global::PurrNet.PlayerID target, int[] authoritativeItemIds)
        {
            if (base.isServer)
            {
                return;
            }

            // Unlike the validation result, this rollback runs whether or not a snapshot request
            // is pending.
            this.RejectPendingEquipmentSnapshot(authoritativeItemIds);
        }

        protected override void OnSpawned()
        {
            base.OnSpawned();
            this.CachePenaltyReferences();
            // The server loads the owner's stored equipment into the reusable buffer; if the
            // owner, the service or the stored ids are missing, the hero keeps whatever
            // WeaponItemId it already had.
            if (base.isServer)
            {
                HeroIdentity heroIdentity = this._heroIdentity;
                bool ownerPresent = heroIdentity != null && heroIdentity.owner.HasValue;
                if (ownerPresent && ServerBagSnapshotService.Current != null && ServerBagSnapshotService.Current.TryGetEquipmentItemIds(this._heroIdentity.owner.Value, this._spawnEquipmentItemIds))
                {
                    this.ApplyAuthoritativeEquipmentSnapshot(this._spawnEquipmentItemIds);
                }
            }

            // A zero id is skipped here, leaving the renderer as the prefab set it up.
            if (this.WeaponItemId != 0)
            {
                this.ApplyWeapon(this.WeaponItemId);
            }
            // OnEnable may already have registered; the flag in RegisterInDriver stops a second
            // entry.
            this.RegisterInDriver();
        }

        private void OnEnable()
        {
            this.RegisterInDriver();
        }

        private void OnDisable()
        {
            // A disabled instance leaves the tick list and rejoins it in OnEnable.
            this.UnregisterFromDriver();
        }

        private void OnDestroy()
        {
            base.OnDestroy();
            // UnregisterFromDriver returns at once when OnDisable has already removed the
            // instance.
            this.UnregisterFromDriver();
        }

        private void ApplyWeapon(int itemId)
        {
            this.CachePenaltyReferences();
            // Without both renderers nothing changes at all, including the combat animation style.
            if (this._renderWeapon == null || this._renderFilterWeapon == null)
            {
                return;
            }

            // Enabled up front so a valid item is visible; the zero case switches it off again.
            this._renderWeapon.enabled = true;

            // 0 clears the mesh, hides the renderer and switches combat animations to the unarmed
            // style.
            if (itemId == 0)
            {
                this._renderFilterWeapon.sharedMesh = null;
                this._renderWeapon.enabled = false;
                this._heroController?.UpdateCombatAnimationStyle(WeaponType.Null);
                return;
            }

            Menu.Item item = Menu.ItemData.instance.Get_Item(itemId);
            if (item == null)
            {
                // An unknown id leaves the previous mesh, material, attachment and animation style
                // in place.
                return;
            }

            this._renderFilterWeapon.sharedMesh = item.ItemWorld3D;
            this._renderWeapon.sharedMaterial = item.ItemWorld3DMaterialAsset;

            this._heroController?.ApplyWeaponAttachment(item);
            this._heroController?.UpdateCombatAnimationStyle(item.weaponType);
        }

        /// <summary>
        /// Runs on every observer and also on the caller. Because bufferLast keeps only the latest
        /// call, a late joiner sees the current weapon rather than each past change.
        /// </summary>
        [global::PurrNet.ObserversRpc(runLocally: true, bufferLast: true)]
        private void ApplyWeaponObserversRpc(int itemId)
        {
            this.WeaponItemId = itemId;
            this._lastWeaponId = itemId;
            this.ApplyWeapon(itemId);
        }

        private bool IsValidWeaponItem(int itemId, global::PurrNet.PlayerID player)
        {
            if (itemId == 0)
            {
                // Zero always passes, letting the owner unequip the weapon without further checks.
                return true;
            }

            if (Menu.ItemData.instance == null)
            {
                return false;
            }

            Menu.Item item = Menu.ItemData.instance.Get_Item(itemId);
            if (item == null)
            {
                return false;
            }

            EquipmentType equipmentType = item.equipment_Type;
            // Only hand and two-hand items count as weapons, so an armor item fails here even if
            // it is equipped.
            bool isWeaponSlot = equipmentType == EquipmentType.Right_Hand ||
                                equipmentType == EquipmentType.Left_Hand ||
                                equipmentType == EquipmentType.Two_Hand;
            if (!isWeaponSlot)
            {
                return false;
            }

            // Final check that the sender has this item equipped in that slot according to the bag
            // service.
            return ServerBagSnapshotService.Current != null &&
                   ServerBagSnapshotService.Current.HasEquippedItem(player, itemId, item.equipment_Type);
        }

        private bool TryBuildValidatedEquipmentSnapshot(int[] sourceItemIds, global::PurrNet.PlayerID player, out int[] validatedItemIds)
        {
            // Returns false on the first problem, leaving the out value null. A shorter client
            // array is padded: a 7-element array leaves Gloves through Ring at 0.
            validatedItemIds = null;
            this.CachePenaltyReferences();

            if (sourceItemIds == null || sourceItemIds.Length > EquipmentSlotCount || Menu.ItemData.instance == null || ServerBagSnapshotService.Current == null)
            {
                return false;
            }

            int[] result = new int[EquipmentSlotCount];
            bool hasOneHandWeapon = false;
            bool hasTwoHandWeapon = false;

            for (int i = 0; i < sourceItemIds.Length; i++)
            {
                int itemId = sourceItemIds[i];
                // Non-positive ids count as empty and stay 0 in the result, so negative values
                // never reach the item lookup.
                if (itemId <= 0)
                {
                    continue;
                }

                EquipmentType equipmentType = EquipmentSlotTypes[i];
                Menu.Item item = Menu.ItemData.instance.Get_Item(itemId);
                if (item == null || item.equipment_Type != equipmentType)
                {
                    return false;
                }

                if (equipmentType == EquipmentType.Left_Hand || equipmentType == EquipmentType.Right_Hand)
                {
                    hasOneHandWeapon = true;
                }
                else if (equipmentType == EquipmentType.Two_Hand)
                {
                    hasTwoHandWeapon = true;
                }

                // Checked after each item, so the array fails as soon as both kinds have been
                // seen. For example, Left_Hand at index 4 with Two_Hand at index 6 fails at index
                // 6, while left plus right together pass.
                if (hasOneHandWeapon && hasTwoHandWeapon)
                {
                    return false;
                }

                result[i] = itemId;
            }

            // After the per-slot checks, the bag service decides whether this player can wear the
            // whole set.
            if (!ServerBagSnapshotService.Current.CanApplyEquipmentSnapshot(player, result))
            {
                return false;
            }

            validatedItemIds = result;
            return true;
        }

        private bool IsOwnerRequest(global::PurrNet.RPCInfo info)
        {
            this.CachePenaltyReferences();
            HeroIdentity heroIdentity = this._heroIdentity;
            // True only when the hero has an owner and the RPC sender is that owner.
            return heroIdentity != null && heroIdentity.owner.HasValue && this._heroIdentity.owner.Value == info.sender;
        }

        private int BeginEquipmentSnapshotRequest()
        {
            // Each call takes the next id; in an unchecked context int.MaxValue + 1 wraps to a
            // negative value and is reset to 1, so ids stay positive.
            this._nextEquipmentSnapshotRequestId++;
            if (this._nextEquipmentSnapshotRequestId <= 0)
            {
                this._nextEquipmentSnapshotRequestId = 1;
            }

            this._pendingEquipmentSnapshotRequestId = this._nextEquipmentSnapshotRequestId;
            // Unscaled time keeps the timeout running when the time scale is 0.
            this._equipmentSnapshotAckDeadline = UnityEngine.Time.unscaledTime + EquipmentSnapshotAckTimeoutSeconds;
            // A new request replaces any earlier pending one, so only the newest id can still be
            // answered.
            this._isEquipmentSnapshotSyncPending = true;
            return this._pendingEquipmentSnapshotRequestId;
        }

        private void SendEquipmentSnapshotValidationResult(global::PurrNet.PlayerID target, int requestId, bool accepted)
        {
            // Always attaches the server's current array, which is what a rejected client rolls
            // back to.
            this.EquipmentSnapshotValidationResultTargetRpc(target, requestId, accepted, this._equippedItemIds);
        }

        private void CheckEquipmentSnapshotTimeout()
        {
            // Only clients wait for answers.
            if (!this._isEquipmentSnapshotSyncPending || base.isServer)
            {
                return;
            }

            if (UnityEngine.Time.unscaledTime < this._equipmentSnapshotAckDeadline)
            {
                return;
            }

            this._isEquipmentSnapshotSyncPending = false;
            this._pendingEquipmentSnapshotRequestId = 0;
            this._equipmentSnapshotAckDeadline = 0f;
            // On timeout the client's own last applied array serves as the authoritative state.
            this.RejectPendingEquipmentSnapshot(this._equippedItemIds);
        }

        private void RejectPendingEquipmentSnapshot(int[] authoritativeItemIds)
        {
            // Clears pending state so a later answer for that request is ignored, then restores
            // local slots and stats from the given array. The weapon is redrawn from WeaponItemId
            // as set by the observers RPC, not resolved from this array.
            this.CachePenaltyReferences();
            this._isEquipmentSnapshotSyncPending = false;
            this._pendingEquipmentSnapshotRequestId = 0;
            this._equipmentSnapshotAckDeadline = 0f;

            // With a null array only the weapon and the combat stats are refreshed.
            if (authoritativeItemIds != null)
            {
                this.RollbackLocalEquipmentToAuthoritative(authoritativeItemIds);
                this.ApplyEquipmentSnapshot(authoritativeItemIds);
            }

            this._lastWeaponId = this.WeaponItemId;
            this.ApplyWeapon(this.WeaponItemId);
            this._heroCombatNetwork?.RequestAuthoritativeCombatStatsRefresh();
        }

        private void RollbackLocalEquipmentToAuthoritative(int[] authoritativeItemIds)
        {
            // Walks the local equipment slots, sets each differing slot to the authoritative id
            // and puts the predicted item back into the bag, one unit each. A predicted ring 812
            // against an authoritative 0 empties the slot and returns 812 to the bag.
            if (Game.GameManager.I == null || Game.GameManager.I.SlotEquipmentItems == null || Game.GameManager.I.BagProgress == null || Menu.ItemData.instance == null)
            {
                return;
            }

            bool rolledBack = false;
            for (int i = 0; i < Game.GameManager.I.SlotEquipmentItems.Count; i++)
            {
                Game.Slot.SlotEquipment slotEquipment = Game.GameManager.I.SlotEquipmentItems[i];
                // Slots without a type have no snapshot position and are skipped.
                if (slotEquipment == null || slotEquipment.equipmentType == Game.Slot.Enum.EquipmentType.Null)
                {
                    continue;
                }

                int authoritativeItemId = GetAuthoritativeItemId(authoritativeItemIds, slotEquipment.equipmentType);
                if (slotEquipment.item_id == authoritativeItemId)
                {
                    continue;
                }

                int predictedItemId = slotEquipment.item_id;
                slotEquipment.item_id = authoritativeItemId;
                rolledBack = true;

                // A predicted empty slot has nothing to return to the bag.
                if (predictedItemId <= 0)
                {
                    continue;
                }

                Menu.Item item = Menu.ItemData.instance.Get_Item(predictedItemId);
                if (item != null)
                {
                    Game.Bag.BagInventoryHelper.TryAddItem(Game.GameManager.I.BagProgress, predictedItemId, 1, item.equipment_Type, item.bottle_Type);
                }
            }

            // Listeners are notified once after all slots, and only if some slot changed.
            if (rolledBack)
            {
                Game.GameManager.I.E?.OnRemoteEquipItem();
            }
        }

        private static int GetAuthoritativeItemId(int[] authoritativeItemIds, Game.Slot.Enum.EquipmentType equipmentType)
        {
            // Uses the enum's integer value minus one as the index, so it relies on the enum
            // numbering following EquipmentSlotTypes from 1. For example, a type with value 6
            // reads index 5, and Null or a value past the array gives 0.
            int slotIndex = (int)equipmentType - 1;
            if (slotIndex < 0 || authoritativeItemIds == null || slotIndex >= authoritativeItemIds.Length)
            {
                return 0;
            }

            return authoritativeItemIds[slotIndex];
        }

        private static int ResolveWeaponItemId(int[] equippedItemIds)
        {
            // For example, right 0 and left 501 gives 501, and all three empty gives 0, which
            // hides the weapon.
            int rightHandItemId = GetAuthoritativeItemId(equippedItemIds, Game.Slot.Enum.EquipmentType.Right_Hand);
            if (rightHandItemId != 0)
            {
                return rightHandItemId;
            }

            int leftHandItemId = GetAuthoritativeItemId(equippedItemIds, Game.Slot.Enum.EquipmentType.Left_Hand);
            if (leftHandItemId != 0)
            {
                return leftHandItemId;
            }

            return GetAuthoritativeItemId(equippedItemIds, Game.Slot.Enum.EquipmentType.Two_Hand);
        }

        private void ApplyEquipmentSnapshot(int[] equippedItemIds)
        {
            this.CachePenaltyReferences();
            // Without PlayerStatus nothing is stored, so HasEquipmentSnapshot and the array stay
            // as before.
            if (this._playerStatus == null)
            {
                return;
            }

            // Recreates the array if it is missing or the wrong length, keeping it at exactly 12
            // slots.
            if (this._equippedItemIds == null || this._equippedItemIds.Length != EquipmentSlotCount)
            {
                this._equippedItemIds = new int[EquipmentSlotCount];
            }

            // The copy matters because callers such as CheckEquipmentSnapshotTimeout pass
            // this._equippedItemIds itself; without it the Clear below would wipe the source
            // before the copy.
            equippedItemIds = (int[])equippedItemIds.Clone();
            System.Array.Clear(this._equippedItemIds, 0, this._equippedItemIds.Length);

            // Longer input is cut to 12 entries; shorter input leaves the remaining slots at 0.
            int copiedCount = UnityEngine.Mathf.Min(EquipmentSlotCount, equippedItemIds.Length);
            System.Array.Copy(equippedItemIds, this._equippedItemIds, copiedCount);

            this.HasEquipmentSnapshot = true;
            // Equipment stats are rebuilt from a fresh sum each time rather than adjusted, so
            // repeated snapshots never count an item twice.
            this._playerStatus.statusEquip = new global::SumEquip();

            for (int i = 0; i < copiedCount; i++)
            {
                int itemId = this._equippedItemIds[i];
                if (itemId <= 0)
                {
                    continue;
                }

                Menu.Item item = Menu.ItemData.instance.Get_Item(itemId);
                if (item == null)
                {
                    continue;
                }

                this._playerStatus.statusEquip.atk += item.atk;
                this._playerStatus.statusEquip.atkSpd += item.atkSpd;
                this._playerStatus.statusEquip.criticalRate += item.criPercent;
                this._playerStatus.statusEquip.def += item.def;
                this._playerStatus.statusEquip.evasion += item.CombatEvasionBonus;
                this._playerStatus.statusEquip.hp += item.hp;
                this._playerStatus.statusEquip.movespd += item.moveSpd;
                this._playerStatus.statusEquip.mp += item.mp;
                this._playerStatus.statusEquip.accuracy += item.CombatAccuracyBonus;
                this._playerStatus.statusEquip.atkRange += item.atkRange;
            }

            // Penalties are evaluated on the stored array before UpdateAttribute recalculates
            // attributes.
            this.ApplyEquipmentPenaltyState();
            this._playerStatus.UpdateAttribute(true, "HeroWeaponSync EquipmentSnapshot items=" + string.Join<int>(",", this._equippedItemIds), true, "ApplyEquipmentSnapshot");
        }

        public bool IsSkillItemRequirementSatisfied(Game.Skill.SkillItemRequirement requirement)
        {
            // Null or IsAny requirements always pass; otherwise the requirement judges the stored
            // array plus the current weapon id.
            if (requirement == null || requirement.IsAny)
            {
                return true;
            }

            return requirement.IsSatisfied(this._equippedItemIds, this.WeaponItemId, Menu.ItemData.instance);
        }

        public bool IsPassiveSkillItemRequirementSatisfied(Game.Skill.SkillItemRequirement requirement)
        {
            // Same gate as the active check, but judged through IsPassiveSatisfied.
            if (requirement == null || requirement.IsAny)
            {
                return true;
            }

            return requirement.IsPassiveSatisfied(this._equippedItemIds, this.WeaponItemId, Menu.ItemData.instance);
        }

        private void ApplyEquipmentPenaltyState()
        {
            if (this._playerStatus == null || this._heroController == null || Menu.ItemData.instance == null)
            {
                // Attributes are still refreshed when a reference is missing, so equipment stats
                // take effect without any penalty.
                this._playerStatus?.UpdateAttribute(true, "HeroWeaponSync ApplyEquipmentPenaltyState missing refs", true, "ApplyEquipmentPenaltyState");
                return;
            }

            // Penalties depend on the stored items, the hero's level and its class.
            Game.Combat.EquipmentPenaltyState penaltyState = Game.Combat.EquipmentPenaltyCalculator.EvaluateEquippedItemIds(
                this._equippedItemIds,
                this._playerStatus.status.lv,
                this._heroController.classType,
                Menu.ItemData.instance);

            this._playerStatus.SetPenaltyStates(penaltyState.HasWeaponTypePenalty, penaltyState.GradePenaltyLevel, true);

            // The server sends its result to the owner; on a host that RPC returns early because
            // penalties are already set here.
            if (base.isServer)
            {
                HeroIdentity heroIdentity = this._heroIdentity;
                bool ownerPresent = heroIdentity != null && heroIdentity.owner.HasValue;
                if (ownerPresent)
                {
                    this.ApplyEquipmentPenaltyTargetRpc(this._heroIdentity.owner.Value, penaltyState.HasWeaponTypePenalty, penaltyState.GradePenaltyLevel);
                }
            }
        }

        private void CachePenaltyReferences()
        {
            // Fills each unassigned reference from components on the same GameObject, and the
            // weapon renderers from HeroController, so each entry point works whether or not the
            // inspector fields were set. A lookup runs only while its field is still null.
            if (this._playerStatus == null)
            {
                this._playerStatus = base.GetComponent<global::PlayerStatus>();
            }

            if (this._heroController == null)
            {
                this._heroController = base.GetComponent<Player.Controller.HeroController.HeroController>();
            }

            if (this._heroIdentity == null)
            {
                this._heroIdentity = base.GetComponent<Server.HeroIdentity>();
            }

            if (this._heroCombatNetwork == null)
            {
                this._heroCombatNetwork = base.GetComponent<Server.HeroCombatNetwork>();
            }

            if (this._heroController != null)
            {
                if (this._renderWeapon == null)
                {
                    this._renderWeapon = this._heroController.RenderWeapon;
                }

                if (this._renderFilterWeapon == null)
                {
                    this._renderFilterWeapon = this._heroController.RenderFilterWeapon;
                }
            }
        }

        private void TryApplyWeaponIfChanged()
        {
            // Catches any WeaponItemId change that has not been rendered yet, within one driver
            // tick.
            if (this._lastWeaponId == this.WeaponItemId)
            {
                return;
            }

            this._lastWeaponId = this.WeaponItemId;
            this.ApplyWeapon(this.WeaponItemId);
        }

        private void RegisterInDriver()
        {
            // Stops OnEnable and OnSpawned from adding the same instance twice.
            if (this._isRegisteredInDriver)
            {
                return;
            }

            EnsureDriverExists();

            ActiveInstances.Add(this);
            this._isRegisteredInDriver = true;
        }

        private void UnregisterFromDriver()
        {
            if (!this._isRegisteredInDriver)
            {
                return;
            }

            ActiveInstances.Remove(this);
            this._isRegisteredInDriver = false;
        }

        private static void TickAll()
        {
            // Iterates backwards so RemoveAt does not skip the next entry; the null check uses
            // Unity's overloaded equality, which is true for destroyed objects.
            for (int i = ActiveInstances.Count - 1; i >= 0; i--)
            {
                Server.HeroWeaponSync inst = ActiveInstances[i];
                if (inst == null)
                {
                    ActiveInstances.RemoveAt(i);
                    continue;
                }

                inst.TryApplyWeaponIfChanged();
                // The weapon change is rendered before the timeout check, so a rollback in the
                // same tick redraws from the latest id.
                inst.CheckEquipmentSnapshotTimeout();
            }
        }

        private static void EnsureDriverExists()
        {
            if (_driver != null)
            {
                return;
            }

            GameObject go = new GameObject("[HeroWeaponSync.Driver]");
            global::PurrNet.UnityProxy.DontDestroyOnLoad(go);
            // HideAndDontSave keeps the object out of the hierarchy and scene saves, and
            // DontDestroyOnLoad keeps it ticking across scene loads.
            go.hideFlags = HideFlags.HideAndDontSave;
            _driver = go.AddComponent<Server.HeroWeaponSync.Driver>();
        }

        private sealed class Driver : UnityEngine.MonoBehaviour
        {
            /// <summary>
            /// Starts at 0, so the first Update ticks at once.
            /// </summary>
            private float _timeUntilNextTick;

            private void Update()
            {
                // Unscaled time keeps ticking while the game is paused by time scale.
                this._timeUntilNextTick -= UnityEngine.Time.unscaledDeltaTime;
                if (this._timeUntilNextTick > 0f)
                {
                    return;
                }

                // Reset to a fixed interval after each tick, so one long frame causes a single
                // tick rather than a burst of catch-up ticks.
                this._timeUntilNextTick = 0.1f;
                Server.HeroWeaponSync.TickAll();
            }
        }
    }
}
