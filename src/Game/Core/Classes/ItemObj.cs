/*
 * A networked loot drop: the server validates item id, amount and gold price against the item
 * catalog, and sends them to observers through a buffered RPC. Each client then looks the item up,
 * shows its texture, drop effect and count, and animates the image from a start offset down to its
 * rest position. One hidden static Driver object runs every frame: it advances all pending drop
 * animations, and every 0.1 s it polls clients that spawned before their data arrived, starting
 * their animation once the data applies. Loot layers ignore player and enemy collisions, and the
 * item's own rigidbody is made kinematic and its colliders triggers, so drops never push
 * characters. A mob drop origin, when set, replaces the default drop path with one that starts
 * above the mob.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using PurrNet;
using PurrNet.Transports;
using System;
using PurrNet.Utils;

namespace Game.Core.Classes
{
    [RequireComponent(typeof(Rigidbody))]
    public class ItemObj : NetworkBehaviour
    {
        #region ==> Variables
        
        [Header("Main Parameters")]
        public int ItemID;
        public int ItemAmount;
        
        [SerializeField] public GameObject ItemImgObj;
        [SerializeField] private TMP_Text _count;

        public Game.Slot.Enum.EquipmentType EquipmentType;
        public Game.Slot.Enum.BottleType BottleType;

        public string ItemName;

        private GameObject _effectDrop;
        
        private int _lastItemId;
        private int _lastAmount;
        private int _lastGoldPrice;
        private bool _isPendingInitialSync;

        /// <summary>
        /// Clients whose ItemID was still unset at spawn; shared by every instance and drained by
        /// Driver.
        /// </summary>
        private static readonly System.Collections.Generic.List<ItemObj> PendingInitialSyncItems = new System.Collections.Generic.List<ItemObj>(64);
        /// <summary>
        /// Items whose drop animation is running; Driver advances each one every frame and removes
        /// it when the animation finishes.
        /// </summary>
        private static readonly System.Collections.Generic.List<ItemObj> PENDING_VISUAL_DROP_ITEMS = new System.Collections.Generic.List<ItemObj>(32);
        /// <summary>
        /// Shared static buffer for TryResolveGroundPosition; holds at most 32 hits, so further
        /// hits along the ray are not seen.
        /// </summary>
        private static readonly RaycastHit[] GROUND_RAYCAST_HITS = new RaycastHit[GROUND_RAYCAST_CAPACITY];
        /// <summary>
        /// The single per-process updater for both static lists; it is created lazily by
        /// EnsureDriver.
        /// </summary>
        private sealed class Driver : MonoBehaviour
        {
            private float _timeUntilNextTick;

            private void Update()
            {
                // Loops backwards so RemoveAt does not skip the next entry. Unscaled time keeps
                // the animation running while Time.timeScale is zero.
                for (int i = PENDING_VISUAL_DROP_ITEMS.Count - 1; i >= 0; i--)
                {
                    ItemObj item = PENDING_VISUAL_DROP_ITEMS[i];
                    if (item != null && item.TickVisualDrop(Time.unscaledDeltaTime))
                    {
                        continue;
                    }

                    if (item != null)
                    {
                        // Clearing the flag allows StartVisualDrop to run again for this item
                        // later.
                        item._isVisualDropPending = false;
                    }

                    PENDING_VISUAL_DROP_ITEMS.RemoveAt(i);
                }

                _timeUntilNextTick -= Time.unscaledDeltaTime;
                if (_timeUntilNextTick > 0f)
                {
                    return;
                }

                // The poll below runs at most once per 0.1 s of unscaled time, not every frame.
                _timeUntilNextTick = InitialSyncPollInterval;

                for (int i = PendingInitialSyncItems.Count - 1; i >= 0; i--)
                {
                    ItemObj item = PendingInitialSyncItems[i];
                    if (item == null)
                    {
                        PendingInitialSyncItems.RemoveAt(i);
                        continue;
                    }

                    // Disabled or despawned items are dropped from the poll; OnSpawned registers
                    // them again if they spawn later.
                    if (!item.isActiveAndEnabled || !item.isSpawned)
                    {
                        item._isPendingInitialSync = false;
                        PendingInitialSyncItems.RemoveAt(i);
                        continue;
                    }

                    // Returns false while ItemID is still 0, so the item stays in the list until
                    // the buffered RPC has set its data.
                    if (!item.ApplyItemDataIfChanged(force: true))
                    {
                        continue;
                    }

                    item.StartVisualDrop();
                    item._isPendingInitialSync = false;
                    PendingInitialSyncItems.RemoveAt(i);
                }
            }
        }
        [field: Header("Gold")]
        public bool Gold { get; private set; }
        public int GoldPrice;
        private Color _defaultCountColor;

        /// <summary>
        /// Counts OnSpawned calls minus OnDespawned calls over all instances, clamped at 0.
        /// </summary>
        public static int SpawnedInstanceCount { get; private set; }

        private Renderer _itemRenderer;
        private Rigidbody _rigidbody;
        private Collider[] _itemColliders;
        private Vector3 _itemImageRestLocalPosition;
        private Vector3 _visualDropStartLocalPosition;
        private Vector3 _mobDropVisualOrigin;
        private float _visualDropElapsed;
        private bool _isVisualDropPending;
        private bool _isMobDropVisualPending;
        private bool _hasMobDropVisualOrigin;
        /// <summary>
        /// Fixed layer indices for players, enemies and loot; the ground raycast mask and the
        /// collision matrix setup both rely on them.
        /// </summary>
        private const int PLAYER_LAYER = 8;
        private const int ENEMY_LAYER = 9;
        private const int LOOT_LAYER = 10;
        private const float DROP_GROUND_RAY_START_HEIGHT = 10f;
        private const float DROP_GROUND_RAY_DISTANCE = 100f;
        private const float DROP_GROUND_SURFACE_OFFSET = 0.16f;
        private const float VISUAL_DROP_HEIGHT = 0.85f;
        private const float VISUAL_DROP_HORIZONTAL_DISTANCE = 0.45f;
        private const float VISUAL_DROP_ARC_HEIGHT = 0.16f;
        private const float VISUAL_DROP_DURATION = 0.7f;
        private static Driver _driver;
        private static bool _areCharacterCollisionsIgnored;
        private const float MOB_VISUAL_DROP_START_HEIGHT = 1.1f;
        private const int GROUND_RAYCAST_CAPACITY = 32;
        private const float InitialSyncPollInterval = 0.1f;
        #endregion

        private void Awake()
        {
            EnsureLootPassesThroughCharacters();

            if (_count != null)
            {
                _defaultCountColor = _count.color;
            }

            if (ItemImgObj != null)
            {
                _itemRenderer = ItemImgObj.GetComponent<Renderer>();
                if (_itemRenderer != null)
                {
                    // The image stays hidden until SetItemTexture assigns a texture, so an item
                    // without data shows nothing.
                    _itemRenderer.enabled = false;
                }

                // This local position is both the end point of every drop animation and the
                // position restored when an animation is cancelled.
                _itemImageRestLocalPosition = ItemImgObj.transform.localPosition;
            }

            _rigidbody = GetComponent<Rigidbody>();
            _itemColliders = GetComponents<Collider>();
            DisablePhysicsContacts();
        }

        /// <summary>
        /// Casts down from 10 units above the point over 100 units, covering from 10 above to 90
        /// below it, and keeps the nearest hit that is not a trigger or a character. Example: a
        /// drop at y 5 over ground at y 0 gives a hit at distance 15 and a result at y 0.16. With
        /// no hit, the input point is returned along with false.
        /// </summary>
        public static bool TryResolveGroundPosition(Vector3 dropPosition, out Vector3 groundPosition)
        {
            Vector3 rayStart = dropPosition + Vector3.up * DROP_GROUND_RAY_START_HEIGHT;
            int hitCount = Physics.RaycastNonAlloc(
                rayStart,
                Vector3.down,
                GROUND_RAYCAST_HITS,
                DROP_GROUND_RAY_DISTANCE,
                ~((1 << PLAYER_LAYER) | (1 << ENEMY_LAYER)),
                QueryTriggerInteraction.Ignore);

            int closestHitIndex = -1;
            float closestDistance = float.MaxValue;
            // RaycastNonAlloc does not sort its hits, so the nearest one is found by scanning all
            // of them.
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit hit = GROUND_RAYCAST_HITS[i];
                if (hit.collider == null || hit.collider.isTrigger || IsCharacterCollider(hit.collider))
                {
                    continue;
                }

                if (hit.distance >= closestDistance)
                {
                    continue;
                }

                closestHitIndex = i;
                closestDistance = hit.distance;
            }

            if (closestHitIndex < 0)
            {
                groundPosition = dropPosition;
                return false;
            }

            groundPosition = GROUND_RAYCAST_HITS[closestHitIndex].point + Vector3.up * DROP_GROUND_SURFACE_OFFSET;
            return true;
        }

        /// <summary>
        /// The layer collision matrix is global, so a static flag makes this run only once per
        /// process.
        /// </summary>
        private static void EnsureLootPassesThroughCharacters()
        {
            if (_areCharacterCollisionsIgnored)
            {
                return;
            }

            Physics.IgnoreLayerCollision(LOOT_LAYER, PLAYER_LAYER, true);
            Physics.IgnoreLayerCollision(LOOT_LAYER, ENEMY_LAYER, true);
            _areCharacterCollisionsIgnored = true;
        }

        private static bool IsCharacterCollider(Collider collider)
        {
            int colliderLayer = collider.gameObject.layer;
            if (colliderLayer == PLAYER_LAYER || colliderLayer == ENEMY_LAYER)
            {
                return true;
            }

            // Catches character parts on layers other than 8 or 9 by looking for a status
            // component on a parent.
            return collider.GetComponentInParent<PlayerStatus>() != null
                   || collider.GetComponentInParent<EnemyStatus>() != null;
        }

        private void DisablePhysicsContacts()
        {
            if (_rigidbody != null)
            {
                _rigidbody.isKinematic = true;
            }

            for (int i = 0; i < _itemColliders.Length; i++)
            {
                Collider itemCollider = _itemColliders[i];
                if (itemCollider != null)
                {
                    itemCollider.isTrigger = true;
                }
            }
        }

        /// <summary>
        /// Has effect only on the server or when no NetworkManager exists; invalid data is dropped
        /// without notice.
        /// </summary>
        public void SetItemFromData(int itemId, int amount = 1, int goldPrice = 0)
        {
            // Server-owned drops must not be mutated by clients.
            if (!CanMutateItemDataLocally())
            {
                return;
            }

            TryApplyServerItemData(itemId, amount, goldPrice);
        }

        /// <summary>
        /// Only the server or an offline instance can set this. Setting it before spawn marks the
        /// mob visual pending, so OnSpawned skips the default drop and waits for PlayMobDropVisual.
        /// </summary>
        public void SetMobDropVisualOrigin(Vector3 origin)
        {
            if (!CanMutateItemDataLocally())
            {
                return;
            }

            _mobDropVisualOrigin = origin;
            _hasMobDropVisualOrigin = true;
            _isMobDropVisualPending = true;
        }

        public bool TryGetMobDropOrigin(out Vector3 origin)
        {
            origin = _mobDropVisualOrigin;
            return _hasMobDropVisualOrigin;
        }

        /// <summary>
        /// Only the server sends this, and only after SetMobDropVisualOrigin was called.
        /// </summary>
        public void PlayMobDropVisual()
        {
            if (!isServer || !_hasMobDropVisualOrigin)
            {
                return;
            }

            PlayMobDropVisualObserversRpc(_mobDropVisualOrigin);
        }

        /// <summary>
        /// runLocally makes a host or server run the visual itself too; a drop already running is
        /// cancelled and restarted from the mob origin.
        /// </summary>
        [ObserversRpc(runLocally: true, channel: Channel.ReliableOrdered)]
        private void PlayMobDropVisualObserversRpc(Vector3 origin)
        {
            if (_isVisualDropPending)
            {
                UnregisterVisualDrop();
            }

            _hasMobDropVisualOrigin = true;
            _mobDropVisualOrigin = origin;
            _isMobDropVisualPending = false;
            StartVisualDrop();
        }

        /// <summary>
        /// The server's item data for the clients that see the drop; a client's poll list applies it.
        /// bufferLast carries it to those that see the drop later too.
        /// </summary>
        [ObserversRpc(bufferLast: true, channel: Channel.ReliableOrdered)]
        private void SetItemObserversRpc(int itemId, int amount, int goldPrice)
        {
            ItemID = itemId;
            ItemAmount = amount;
            GoldPrice = goldPrice;
        }

        /// <summary>
        /// Any client may call this, since ownership is not required; CanAcceptLegacyMutationRpc
        /// decides whether the data is applied.
        /// </summary>
        [ServerRpc(requireOwnership: false, channel: Channel.ReliableOrdered)]
        private void SetItemServerRpc(int itemId, int amount, int goldPrice, RPCInfo info = default)
        {
            // The payload of this RPC is intentionally ignored.
            if (!CanAcceptLegacyMutationRpc(info, itemId, amount, goldPrice))
            {
                return;
            }

            TryApplyServerItemData(itemId, amount, goldPrice);
        }

        /// <summary>
        /// True on the server, or when no NetworkManager is active, as in offline use.
        /// </summary>
        private bool CanMutateItemDataLocally()
        {
            return NetworkManager.main == null || NetworkManager.main.isServer;
        }

        /// <summary>
        /// Returns false whatever the arguments.
        /// </summary>
        private bool CanAcceptLegacyMutationRpc(RPCInfo info, int itemId, int amount, int goldPrice)
        {
            return false;
        }

        private bool TryApplyServerItemData(int itemId, int amount, int goldPrice)
        {
            if (!IsValidItemData(itemId, amount, goldPrice))
            {
                return false;
            }

            ItemID = itemId;
            ItemAmount = amount;
            GoldPrice = goldPrice;
            // force makes the data apply even if the cached last values already match.
            ApplyItemDataIfChanged(force: true);
            return true;
        }

        /// <summary>
        /// An amount of 0 or less, a negative price, or an id missing from the catalog is rejected;
        /// a catalog that has not been loaded rejects every id.
        /// </summary>
        private static bool IsValidItemData(int itemId, int amount, int goldPrice)
        {
            if (amount <= 0 || goldPrice < 0)
            {
                return false;
            }

            if (Menu.ItemData.instance == null || Menu.ItemData.instance.Get_Item(itemId) == null)
            {
                return false;
            }

            return true;
        }

        protected override void OnSpawned()
        {
            base.OnSpawned();
            SpawnedInstanceCount++;
            // The buffered observers RPC also reaches clients that come to observe the item after
            // this spawn.
            if (isServer)
                SetItemObserversRpc(ItemID, ItemAmount, GoldPrice);

            // A client spawned before the RPC arrives has ItemID 0, so the apply fails and it
            // joins the poll list. When a mob visual is pending, the server-sent RPC starts the
            // animation instead.
            if (ApplyItemDataIfChanged(force: true) && !_isMobDropVisualPending)
            {
                StartVisualDrop();
            }
            else if (ShouldTrackInitialSync())
            {
                RegisterForInitialSync();
            }
        }

        protected override void OnDespawned()
        {
            SpawnedInstanceCount = Mathf.Max(0, SpawnedInstanceCount - 1);
            UnregisterFromInitialSync();
            UnregisterVisualDrop();
            // The mob origin is cleared so a later spawn of the same object does not reuse it.
            _hasMobDropVisualOrigin = false;
            _isMobDropVisualPending = false;
            _mobDropVisualOrigin = default;
            base.OnDespawned();
        }

        /// <summary>
        /// Skips work when the id, amount and price match the last applied values unless force is
        /// set, and returns whether an item id is present. An id of 0 or less means no data yet and
        /// returns false.
        /// </summary>
        private bool ApplyItemDataIfChanged(bool force = false)
        {
            if (!force && _lastItemId == ItemID && _lastAmount == ItemAmount && _lastGoldPrice == GoldPrice)
            {
                return ItemID > 0;
            }

            if (ItemID <= 0)
            {
                return false;
            }

            _lastItemId = ItemID;
            _lastAmount = ItemAmount;
            _lastGoldPrice = GoldPrice;

            return ApplyItemData();
        }

        private bool ApplyItemData()
        {
            if (ItemID <= 0)
            {
                return false;
            }

            Menu.Item item = Menu.ItemData.instance.Get_Item(ItemID);
            if (item == null)
            {
                return false;
            }

            EquipmentType = item.equipment_Type;
            BottleType = item.bottle_Type;
            ItemName = item.item_Name;
            // Item fields are filled on every peer, but the visuals below are skipped on a server
            // that is not also a client.
            Gold = item.gold;

            if (!ShouldApplyVisuals())
            {
                return true;
            }

            SetItemTexture(item);
            SetDropEffect(item);
            SetItemCount();
            return true;
        }
        
        #region Helper methods

        private void SetItemCount()
        {
            if (_count == null)
            {
                return;
            }

            if (Gold == true)
            {
                // Gold shows the price when one is set and the amount otherwise; values under 1000
                // show as plain digits, so 500 shows as "500", and larger values go through the
                // formatter.
                int adenaAmount = GoldPrice > 0 ? GoldPrice : ItemAmount;
                _count.text = adenaAmount < 1000 ? adenaAmount.ToString() : Helpers.AdenaFormatter.FormatAdena(adenaAmount);
                _count.color = Helpers.AdenaFormatter.GetAmountColor(adenaAmount);
            }
            else
            {
                _count.text = ItemAmount.ToString();
                _count.color = _defaultCountColor;
            }
        }

        private void SetItemTexture(Menu.Item item)
        {
            if (_itemRenderer == null || item.item_Img == null)
            {
                return;
            }

            _itemRenderer.material.mainTexture = item.item_Img;
            _itemRenderer.enabled = true;
        }
        
        private void SetDropEffect(Menu.Item item)
        {
            if (item.item_drop_Effect == null || ItemImgObj == null)
            {
                return;
            }

            if (_effectDrop != null)
            {
                // Any earlier effect is destroyed first so reapplying data does not stack effects.
                UnityProxy.Destroy(_effectDrop);
            }

            // Parented to the image so the effect moves with it during the drop animation.
            _effectDrop = UnityProxy.Instantiate(item.item_drop_Effect, ItemImgObj.transform.position, ItemImgObj.transform.rotation, ItemImgObj.transform);
        }

        private bool ShouldTrackInitialSync()
        {
            // Only clients that still lack data need the poll; the server sets its data before
            // spawn.
            return isClient && ItemID <= 0;
        }

        private bool ShouldApplyVisuals()
        {
            // False only on a server that is not also a client, where there is no one to see
            // visuals.
            return !isServer || isClient;
        }

        /// <summary>
        /// The start offset is computed in the image's local space. With a mob origin, it is the
        /// origin raised 1.1 units, minus the item position, plus the rest offset: an item at
        /// (5,0,5) with origin (3,0,5) and rest (0,0.2,0) starts at (-2,1.3,0). Without an origin,
        /// it starts 0.45 units back along a direction derived from position and 0.85 units up.
        /// </summary>
        private void StartVisualDrop()
        {
            if (!ShouldApplyVisuals() || ItemImgObj == null || _isVisualDropPending)
            {
                return;
            }

            EnsureDriver();
            _visualDropStartLocalPosition = _hasMobDropVisualOrigin
                ? _itemImageRestLocalPosition + _mobDropVisualOrigin
                  + Vector3.up * MOB_VISUAL_DROP_START_HEIGHT - transform.position
                : _itemImageRestLocalPosition
                  - GetVisualDropDirection() * VISUAL_DROP_HORIZONTAL_DISTANCE
                  + Vector3.up * VISUAL_DROP_HEIGHT;
            ItemImgObj.transform.localPosition = _visualDropStartLocalPosition;
            _visualDropElapsed = 0f;
            _isVisualDropPending = true;
            PENDING_VISUAL_DROP_ITEMS.Add(this);
        }

        private void UnregisterVisualDrop()
        {
            if (!_isVisualDropPending)
            {
                return;
            }

            _isVisualDropPending = false;
            PENDING_VISUAL_DROP_ITEMS.Remove(this);
            if (ItemImgObj != null)
            {
                ItemImgObj.transform.localPosition = _itemImageRestLocalPosition;
            }
        }

        /// <summary>
        /// Returns true while the animation is still running. It returns false once it is done, or
        /// right away when the item is gone, disabled or despawned, and Driver then removes the
        /// item.
        /// </summary>
        private bool TickVisualDrop(float deltaTime)
        {
            if (ItemImgObj == null || !isActiveAndEnabled || !isSpawned)
            {
                return false;
            }

            _visualDropElapsed += deltaTime;
            float normalized = Mathf.Clamp01(_visualDropElapsed / VISUAL_DROP_DURATION);
            // Smoothstep easing; at 0.35 s the normalized time is 0.5, the eased value is 0.5, and
            // the sine arc adds its full 0.16 units of height.
            float eased = normalized * normalized * (3f - 2f * normalized);
            Vector3 position = Vector3.LerpUnclamped(
                _visualDropStartLocalPosition,
                _itemImageRestLocalPosition,
                eased);
            position.y += VISUAL_DROP_ARC_HEIGHT * Mathf.Sin(normalized * Mathf.PI);
            ItemImgObj.transform.localPosition = position;

            // The last tick has normalized time 1, which places the image at its rest offset,
            // since sin(PI) is about zero, and ends the animation.
            return normalized < 1f;
        }

        /// <summary>
        /// The angle depends only on the item's x and z, so every peer computes the same direction
        /// for the same drop spot. At x 1 and z 0 the angle is 12.9898 degrees and the direction is
        /// about (0.974, 0, 0.225).
        /// </summary>
        private Vector3 GetVisualDropDirection()
        {
            Vector3 position = transform.position;
            float angle = Mathf.Repeat(position.x * 12.9898f + position.z * 78.233f, 360f)
                          * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
        }

        private void RegisterForInitialSync()
        {
            if (_isPendingInitialSync)
            {
                return;
            }

            EnsureDriver();
            _isPendingInitialSync = true;
            PendingInitialSyncItems.Add(this);
        }

        private void UnregisterFromInitialSync()
        {
            if (!_isPendingInitialSync)
            {
                return;
            }

            _isPendingInitialSync = false;
            PendingInitialSyncItems.Remove(this);
        }

        /// <summary>
        /// Creates the driver object once. DontDestroyOnLoad keeps it across scene loads, and
        /// HideAndDontSave hides it from the hierarchy and keeps it out of saved scenes.
        /// </summary>
        private static void EnsureDriver()
        {
            if (_driver != null)
            {
                return;
            }

            GameObject driverObject = new GameObject("[ItemObj.Driver]");
            UnityProxy.DontDestroyOnLoad(driverObject);
            driverObject.hideFlags = HideFlags.HideAndDontSave;
            _driver = driverObject.AddComponent<Driver>();
        }
        #endregion
    }
}
