/*
 * Runs player-run trade stores over PurrNet. One instance serves both sides: on a client it sends
 * commands and routes the listings, rejections and store-state changes that come back, and on the
 * server it holds open stores, checks requests and executes trades. A client Request method stamps
 * a rising sequence number and calls a server RPC in the nested Rpc class. That RPC reaches the
 * static Current, where a Handle method first passes ValidateRequest's per-sender rate window and
 * then checks the store, revision, range and busy state. A trade runs asynchronously on cloned
 * bags that are saved through the player state service before being committed, and both parties
 * stay locked in _playersInTrade until it ends. Tick closes stores whose hero has died, despawned
 * or moved, and a store can live on after its owner disconnects as an offline store.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Bag;
using Game.Slot.Enum;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Transports;
using SaveData;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using BagProgress = SaveData.DataStorage.BagProgress;

namespace Server.Trade
{
    /// <summary>
    /// Used as a VContainer entry point: Initialize publishes the instance as Current, Tick runs
    /// the periodic store checks, and Dispose clears everything. The server-side state lives in the
    /// dictionaries below. The client-side waiting flags are set by the Request methods and cleared
    /// by the target RPC handlers.
    /// </summary>
    public sealed class PlayerTradeService : IInitializable, ITickable, System.IDisposable
    {
        /// <summary>
        /// A request window lasts 5 seconds of unscaled time, measured from the first request that
        /// opened it.
        /// </summary>
        private const float REQUEST_WINDOW_SECONDS = 5f;
        /// <summary>
        /// Within one window a sender gets at most 20 accepted commands. The next one inside the
        /// same window is rejected as RateLimited.
        /// </summary>
        private const int MAX_REQUESTS_PER_WINDOW = 20;
        /// <summary>
        /// Stores are rechecked every half second instead of every frame.
        /// </summary>
        private const float STORE_VALIDATION_INTERVAL_SECONDS = 0.5f;
        /// <summary>
        /// Compared as a squared distance: heroes at most 4 units apart (16 squared) can view or
        /// trade.
        /// </summary>
        private const float STORE_INTERACTION_DISTANCE = 4f;
        /// <summary>
        /// An online store closes once its hero drifts more than 0.5 units horizontally from where
        /// it opened. The squared limit is 0.25.
        /// </summary>
        private const float STORE_MOVEMENT_TOLERANCE = 0.5f;
        /// <summary>
        /// Checked only when an online store is converted to an offline one.
        /// </summary>
        private const int MAX_OFFLINE_STORES = 100;

        /// <summary>
        /// Server record of one open store, keyed by the owner's PlayerID in _stores. Revision
        /// changes on every edit, so a client holding an older listing is refused with
        /// StaleRevision. CloseCompletion is non-null while an offline close is in progress, and
        /// IsWithinInteractionRange refuses all interaction during that time.
        /// </summary>
        private sealed class Store
        {
            public PlayerID Owner;
            public long AccountId;
            public int HeroId;
            /// <summary>
            /// Cached hero object. An offline store keeps it after ownership is removed, and it is
            /// destroyed when that store closes.
            /// </summary>
            public HeroIdentity Hero;
            public PlayerTradeMode Mode;
            public uint Revision;
            public string Title;
            /// <summary>
            /// Normalized entries. When an entry is used up the whole array is replaced, so a
            /// listing copied earlier never changes.
            /// </summary>
            public PlayerTradeEntry[] Entries;
            /// <summary>
            /// Hero position at opening. Tick compares it against the current position to detect
            /// movement.
            /// </summary>
            public Vector3 OpenPosition;
            public bool IsOffline;
            public UniTaskCompletionSource<bool> CloseCompletion;
        }

        /// <summary>
        /// Per-sender rate state. LastSequence must strictly rise within a window, so replayed or
        /// reordered sequence numbers are refused.
        /// </summary>
        private struct RequestWindow
        {
            public uint LastSequence;
            public float StartedAt;
            public int Count;
        }

        /// <summary>
        /// Static RPC entry points dispatch through this property. They do nothing while it is
        /// null, before Initialize or after Dispose.
        /// </summary>
        public static PlayerTradeService Current { get; private set; }
        /// <summary>
        /// Client-facing mirror of whether the local player's store is open. It changes only
        /// through SetLocalStoreState.
        /// </summary>
        public static bool IsLocalStoreOpen { get; private set; }

        /// <summary>
        /// Raised for a listing that neither an edit nor a trade wait claims, for example after
        /// RequestListing.
        /// </summary>
        public static event System.Action<PlayerTradeListing> OnListingReceived;

        /// <summary>
        /// Raised with the closed store's contents after RequestEditStore, so they can be edited
        /// and reopened.
        /// </summary>
        public static event System.Action<PlayerTradeListing> OnStoreEditReceived;

        public static event System.Action<PlayerTradeRejectReason> OnCommandRejected;

        public static event System.Action<bool> OnLocalStoreStateChanged;

        private readonly Dictionary<PlayerID, Store> _stores = new();
        private readonly Dictionary<PlayerID, RequestWindow> _requestWindows = new();
        /// <summary>
        /// Both parties of every in-flight trade. They are added before the async work starts and
        /// removed in its finally block.
        /// </summary>
        private readonly HashSet<PlayerID> _playersInTrade = new();
        /// <summary>
        /// Reused between ticks to collect owners to close, because closing removes entries from
        /// _stores.
        /// </summary>
        private readonly List<PlayerID> _storeValidationBuffer = new();
        private readonly NetworkManager _networkManager;
        private readonly ServerBagSnapshotService _bagSnapshots;
        private readonly ServerPlayerStateService _playerStates;

        /// <summary>
        /// Client-side counter. It never sends 0, which the server drops.
        /// </summary>
        private uint _clientSequence;
        private float _nextStoreValidationAt;
        /// <summary>
        /// These two flags decide which event, if any, the next incoming listing is routed to.
        /// </summary>
        private bool _isWaitingForStoreEditListing;
        private bool _isWaitingForTradeListing;

        public PlayerTradeService(
            NetworkManager networkManager,
            ServerBagSnapshotService bagSnapshots,
            ServerPlayerStateService playerStates)
        {
            _networkManager = networkManager;
            _bagSnapshots = bagSnapshots;
            _playerStates = playerStates;
        }

        public void Initialize()
        {
            Current = this;
            // Starts in the closed state. Because of the early return in SetLocalStoreState, the
            // event fires only if a store was previously reported open.
            SetLocalStoreState(false);
        }

        public void Dispose()
        {
            // Only the instance that is still Current clears the shared static state, so disposing
            // an instance that has already been replaced does not reset its successor.
            if (!ReferenceEquals(Current, this))
                return;
            Current = null;
            _stores.Clear();
            _requestWindows.Clear();
            _playersInTrade.Clear();
            _storeValidationBuffer.Clear();
            SetLocalStoreState(false);
        }

        public void Tick()
        {
            // Runs only on the server, only when stores exist, and at most once per validation
            // interval.
            if (_networkManager == null || !_networkManager.isServer ||
                _stores.Count == 0 ||
                Time.unscaledTime < _nextStoreValidationAt)
                return;

            _nextStoreValidationAt = Time.unscaledTime + STORE_VALIDATION_INTERVAL_SECONDS;
            _storeValidationBuffer.Clear();

            // Collects the owners first and closes them afterwards, because CloseStoreInternal
            // removes entries from _stores and that cannot happen during enumeration.
            foreach (var pair in _stores)
            {
                if (!IsStoreOwnerStillValid(pair.Value))
                    _storeValidationBuffer.Add(pair.Key);
            }

            for (int i = 0; i < _storeValidationBuffer.Count; i++)
                CloseStoreInternal(_storeValidationBuffer[i]);
        }

        /// <summary>
        /// True means the command was sent, not that it was accepted. The outcome arrives later as
        /// StoreStateTargetRpc or RejectTargetRpc.
        /// </summary>
        public bool RequestOpenStore(PlayerTradeMode mode, string title, PlayerTradeEntry[] entries)
        {
            if (!CanSendClientCommand())
                return false;
            Rpc.RequestOpenStoreServerRpc((byte)mode, PlayerTradeRules.EncodeTitleForWire(title), entries, NextClientSequence());
            return true;
        }

        public bool RequestCloseStore()
        {
            if (!CanSendClientCommand())
                return false;
            Rpc.RequestCloseStoreServerRpc(NextClientSequence());
            return true;
        }

        public bool RequestEditStore()
        {
            if (!CanSendClientCommand())
                return false;
            // Makes the listing that comes back go to OnStoreEditReceived instead of
            // OnListingReceived.
            _isWaitingForStoreEditListing = true;
            Rpc.RequestEditStoreServerRpc(NextClientSequence());
            return true;
        }

        public bool RequestListing(int ownerHeroId)
        {
            bool canSend = CanSendClientCommand();
            Debug.Log($"[TRADE_CLIENT] stage=listing.request heroId={ownerHeroId} canSend={canSend} localStoreOpen={IsLocalStoreOpen}");
            // Hero ids of zero or less never match a store on the server, so they are refused
            // before sending.
            if (!canSend || ownerHeroId <= 0)
                return false;
            Rpc.RequestListingByHeroServerRpc(ownerHeroId, NextClientSequence());
            return true;
        }

        public bool RequestTrade(PlayerID owner, uint revision, ushort entryIndex, int amount)
        {
            // Revision 0 is refused because server revisions start at 1 and NextRevision never
            // produces 0.
            if (!CanSendClientCommand() || revision == 0 || amount <= 0)
                return false;
            // The server sends a refreshed listing before TradeCompletedTargetRpc. This flag makes
            // HandleListingReceived swallow it instead of raising OnListingReceived.
            _isWaitingForTradeListing = true;
            Rpc.RequestTradeServerRpc(owner, revision, entryIndex, amount, NextClientSequence());
            return true;
        }

        public bool RequestTradeBatch(PlayerID owner, uint revision, PlayerTradeRequestEntry[] entries)
        {
            // Same entry-count bounds that HandleTradeBatchRequest enforces.
            if (!CanSendClientCommand() || revision == 0 || entries == null || entries.Length < 1 || entries.Length > PlayerTradeRules.MAX_ENTRIES)
                return false;
            _isWaitingForTradeListing = true;
            Rpc.RequestTradeBatchServerRpc(owner, revision, entries, NextClientSequence());
            return true;
        }

        /// <summary>
        /// Gate for inventory changes made outside trading. On a non-server it always allows them.
        /// On the server it refuses while the player is mid-trade. Otherwise it closes the player's
        /// store, so a store checked against earlier bag contents does not stay listed.
        /// </summary>
        public bool PrepareInventoryMutation(PlayerID player)
        {
            if (_networkManager == null || !_networkManager.isServer)
                return true;
            if (_playersInTrade.Contains(player))
                return false;
            CloseStoreInternal(player);
            return true;
        }

        /// <summary>
        /// Clears all per-player state. If the store is offline, CloseStoreInternal also destroys
        /// the hero and clears the stored player data.
        /// </summary>
        public void RemovePlayer(PlayerID player)
        {
            CloseStoreInternal(player);
            _requestWindows.Remove(player);
            _playersInTrade.Remove(player);
        }

        public void ResetLocalStoreStateFor(PlayerID player)
        {
            if (_networkManager == null || !_networkManager.isServer ||
                _networkManager.playerModule == null || !_networkManager.playerModule.IsPlayerConnected(player))
                return;
            // Tells that client its store is closed, but only while the client is still connected.
            Rpc.StoreStateTargetRpc(player, false);
        }

        /// <summary>
        /// Turns an open online store into an offline one that stays after disconnect. Every
        /// condition must hold: the caller is the server, the store exists and is not already
        /// offline, the player is not mid-trade, fewer than 100 offline stores exist, the hero is
        /// alive and owned by the player, and valid account and hero ids are on record. Any failure
        /// returns false and leaves the store online.
        /// </summary>
        public bool TryKeepStoreAfterDisconnect(PlayerID player)
        {
            if (_networkManager == null || !_networkManager.isServer ||
                !_stores.TryGetValue(player, out var store) || store.IsOffline ||
                _playersInTrade.Contains(player) ||
                CountOfflineStores() >= MAX_OFFLINE_STORES ||
                !TryGetStoreHero(store, out var hero) ||
                hero.owner != player ||
                !_playerStates.TryGet(player, out var state) ||
                state.AccountId <= 0 || state.HeroId <= 0)
                return false;

            // Account and hero ids are captured now. TryGetStoreByHero and
            // CloseOfflineStoreForHeroAsync later match the store by these values.
            store.AccountId = state.AccountId;
            store.HeroId = state.HeroId;
            hero.RemoveOwnership();
            // If ownership is still present after removal, the conversion is abandoned and
            // IsOffline stays false.
            if (hero.owner.HasValue)
                return false;
            store.IsOffline = true;
            return true;
        }

        /// <summary>
        /// Closes an offline store when its owner returns. It returns false on a non-server or for
        /// non-positive ids. It returns true when the hero has no offline store, since there is
        /// nothing to close. It returns false when the account does not match or a trade holds the
        /// owner. Otherwise it returns whether the owner's state flushed successfully.
        /// </summary>
        public async UniTask<bool> CloseOfflineStoreForHeroAsync(int heroId, long accountId)
        {
            if (_networkManager == null || !_networkManager.isServer || heroId <= 0 || accountId <= 0)
                return false;
            if (!TryGetStoreByHero(heroId, out var store) || !store.IsOffline)
                return true;
            if (store.AccountId != accountId || _playersInTrade.Contains(store.Owner))
                return false;
            // A concurrent call for the same store waits on the first call's result instead of
            // flushing again.
            if (store.CloseCompletion != null)
                return await store.CloseCompletion.Task;

            var completion = new UniTaskCompletionSource<bool>();
            store.CloseCompletion = completion;
            try
            {
                // Flushes before closing because the offline path of CloseStoreInternal clears the
                // owner's bag snapshot and player state.
                bool saved = await _playerStates.FlushPlayerAsync(store.Owner, "offline_store_owner_returned", heroId);
                // Closes only if the same Store object is still registered, so a store replaced
                // during the await is not closed by mistake.
                if (saved && _stores.TryGetValue(store.Owner, out var current) && ReferenceEquals(current, store))
                    CloseStoreInternal(store.Owner);
                completion.TrySetResult(saved);
                return saved;
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
                completion.TrySetResult(false);
                return false;
            }
            finally
            {
                // Clearing this lets IsWithinInteractionRange accept the store again when the
                // flush failed and the store stayed open.
                store.CloseCompletion = null;
            }
        }

        /// <summary>
        /// PurrNet RPC entry points. The server RPCs allow any client to call (requireOwnership =
        /// false) and take the caller from RPCInfo.sender instead of a parameter. The target RPCs
        /// run on the named client. Every RPC uses ReliableOrdered, so one client's commands arrive
        /// in sequence order, which fits the rising-sequence check in ValidateRequest.
        /// </summary>
        internal abstract class Rpc
        {
            [ServerRpc(requireOwnership = false, channel = Channel.ReliableOrdered)]
            public static void RequestOpenStoreServerRpc(byte mode, string title, PlayerTradeEntry[] entries, uint sequence, RPCInfo info = default)
            {
                Current?.HandleOpenStore(info.sender, (PlayerTradeMode)mode, title, entries, sequence);
            }

            [ServerRpc(requireOwnership = false, channel = Channel.ReliableOrdered)]
            public static void RequestCloseStoreServerRpc(uint sequence, RPCInfo info = default)
            {
                Current?.HandleCloseStore(info.sender, sequence);
            }

            [ServerRpc(requireOwnership = false, channel = Channel.ReliableOrdered)]
            public static void RequestEditStoreServerRpc(uint sequence, RPCInfo info = default)
            {
                Current?.HandleEditStore(info.sender, sequence);
            }

            [ServerRpc(requireOwnership = false, channel = Channel.ReliableOrdered)]
            public static void RequestListingByHeroServerRpc(int ownerHeroId, uint sequence, RPCInfo info = default)
            {
                Current?.HandleListingRequest(info.sender, ownerHeroId, sequence);
            }

            [ServerRpc(requireOwnership = false, channel = Channel.ReliableOrdered)]
            public static void RequestTradeServerRpc(PlayerID owner, uint revision, ushort entryIndex, int amount, uint sequence, RPCInfo info = default)
            {
                Current?.HandleTradeRequest(info.sender, owner, revision, entryIndex, amount, sequence);
            }

            [TargetRpc(channel = Channel.ReliableOrdered)]
            public static void ListingTargetRpc(PlayerID target, PlayerTradeListing listing)
            {
                Current?.HandleListingReceived(listing);
            }

            [TargetRpc(channel = Channel.ReliableOrdered)]
            public static void RejectTargetRpc(PlayerID target, byte reason)
            {
                Current?.HandleCommandRejected((PlayerTradeRejectReason)reason);
            }

            [TargetRpc(channel = Channel.ReliableOrdered)]
            public static void StoreStateTargetRpc(PlayerID target, bool isOpen)
            {
                SetLocalStoreState(isOpen);
            }

            [TargetRpc(channel = Channel.ReliableOrdered)]
            public static void InventorySnapshotTargetRpc(PlayerID target, InventorySnapshot snapshot)
            {
                // A dedicated server (server but not client) skips applying the snapshot. A host
                // applies it.
                if (NetworkManager.main != null && NetworkManager.main.isServer && !NetworkManager.main.isClient)
                    return;
                GameManager.I?.ApplyInventorySnapshot(snapshot, true, true, false);
            }

            [TargetRpc(channel = Channel.ReliableOrdered)]
            public static void TradeCompletedTargetRpc(PlayerID target)
            {
                Current?.HandleTradeCompleted();
            }

            [ServerRpc(requireOwnership = false, channel = Channel.ReliableOrdered)]
            public static void RequestTradeBatchServerRpc(PlayerID owner, uint revision,
                PlayerTradeRequestEntry[] entries, uint sequence, RPCInfo info = default)
            {
                Current?.HandleTradeBatchRequest(info.sender, owner, revision, entries, sequence);
            }
        }

        /// <summary>
        /// Checks run in this order: rate window, title decoding, a live hero, valid account and
        /// hero ids, entry normalization, and the owner's bag. Any failure sends a single rejection
        /// and leaves any existing store unchanged.
        /// </summary>
        private void HandleOpenStore(PlayerID sender, PlayerTradeMode mode, string title,
            PlayerTradeEntry[] entries, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
                return;
            if (!PlayerTradeRules.TryDecodeTitleFromWire(title, out var decodedTitle))
            {
                Reject(sender, PlayerTradeRejectReason.InvalidRequest);
                return;
            }
            if (!TryGetAvailableHero(sender, out var hero))
            {
                Reject(sender, PlayerTradeRejectReason.PlayerUnavailable);
                return;
            }
            if (!_playerStates.TryGet(sender, out var playerState) ||
                playerState.AccountId <= 0 || playerState.HeroId <= 0)
            {
                Reject(sender, PlayerTradeRejectReason.PlayerUnavailable);
                return;
            }

            // Entries are normalized first. ValidateStoreResources then checks the owner's current
            // bag. The reason reported comes from whichever step failed.
            if (!PlayerTradeRules.TryNormalizeEntries(entries, mode, ResolveItem,
                    out var normalizedEntries, out var reason) ||
                !ValidateStoreResources(sender, mode, normalizedEntries, out reason))
            {
                Reject(sender, reason);
                return;
            }

            // Reopening continues from the previous revision (for example 7 becomes 8), so
            // listings of the replaced store count as stale.
            uint revision = _stores.TryGetValue(sender, out var previous)
                ? NextRevision(previous.Revision)
                : 1;
            // Replaces any previous Store object. An in-flight trade that still refers to the old
            // object then fails its ReferenceEquals check and leaves the new store alone.
            _stores[sender] = new Store
            {
                Owner = sender,
                AccountId = playerState.AccountId,
                HeroId = playerState.HeroId,
                Hero = hero,
                Mode = mode,
                Revision = revision,
                Title = decodedTitle,
                Entries = normalizedEntries,
                OpenPosition = hero.transform.position
            };
            hero.SetTradePresentation(mode, decodedTitle, revision);
            Rpc.StoreStateTargetRpc(sender, true);
        }

        private void HandleCloseStore(PlayerID sender, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
                return;
            CloseStoreInternal(sender);
        }

        private void HandleEditStore(PlayerID sender, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
                return;
            if (!_stores.TryGetValue(sender, out var store))
            {
                Reject(sender, PlayerTradeRejectReason.StoreUnavailable);
                return;
            }

            // The listing is built before closing because CloseStoreInternal removes the store it
            // reads from.
            var listing = BuildListing(store);
            CloseStoreInternal(sender);
            Rpc.ListingTargetRpc(sender, listing);
        }

        private void HandleListingRequest(PlayerID sender, int ownerHeroId, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
                return;
            bool hasStore = TryGetStoreByHero(ownerHeroId, out var store);
            if (!hasStore || !IsWithinInteractionRange(sender, store))
            {
                // Tells apart a missing store (StoreUnavailable) from one that exists but is out
                // of reach (OutOfRange).
                Reject(sender, hasStore ? PlayerTradeRejectReason.OutOfRange : PlayerTradeRejectReason.StoreUnavailable);
                return;
            }

            Rpc.ListingTargetRpc(sender, BuildListing(store));
        }

        /// <summary>
        /// Checks run in this order: rate window, basic arguments, revision, entry bounds, range,
        /// and busy state.
        /// </summary>
        private void HandleTradeRequest(PlayerID sender, PlayerID owner, uint revision,
            ushort entryIndex, int amount, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
                return;
            if (sender == owner || amount <= 0 || amount > PlayerTradeRules.MAX_ENTRY_AMOUNT ||
                !_stores.TryGetValue(owner, out var store))
            {
                Reject(sender, PlayerTradeRejectReason.StoreUnavailable);
                return;
            }
            if (revision != store.Revision)
            {
                Reject(sender, PlayerTradeRejectReason.StaleRevision);
                // The reject clears the client's waiting flags, and the ordered channel delivers
                // the fresh listing after it, so the listing reaches OnListingReceived for a
                // retry.
                Rpc.ListingTargetRpc(sender, BuildListing(store));
                return;
            }
            if (entryIndex >= store.Entries.Length || store.Entries[entryIndex].Amount < amount)
            {
                Reject(sender, PlayerTradeRejectReason.InvalidRequest);
                return;
            }
            if (!IsWithinInteractionRange(sender, store))
            {
                Reject(sender, PlayerTradeRejectReason.OutOfRange);
                return;
            }
            if (_playersInTrade.Contains(sender) || _playersInTrade.Contains(owner))
            {
                Reject(sender, PlayerTradeRejectReason.Busy);
                return;
            }

            // The requester's own store closes because their bag is about to change. Locking both
            // players blocks other trades and PrepareInventoryMutation for them until the trade
            // finishes.
            CloseStoreInternal(sender);
            _playersInTrade.Add(sender);
            _playersInTrade.Add(owner);
            // Fire-and-forget. ExecuteTradeAsync catches its own exceptions and always releases
            // the locks.
            ExecuteTradeAsync(sender, owner, store, entryIndex, amount).Forget();
        }

        private void HandleTradeBatchRequest(PlayerID sender, PlayerID owner, uint revision,
            PlayerTradeRequestEntry[] entries, uint sequence)
        {
            if (!ValidateRequest(sender, sequence))
                return;
            // Every failure here, including a stale revision, is reported as InvalidRequest, and
            // no refreshed listing is sent.
            if (sender == owner || entries == null || entries.Length < 1 || entries.Length > PlayerTradeRules.MAX_ENTRIES ||
                !_stores.TryGetValue(owner, out var store) || revision != store.Revision ||
                _playersInTrade.Contains(sender) || _playersInTrade.Contains(owner) ||
                !IsWithinInteractionRange(sender, store))
            {
                Reject(sender, PlayerTradeRejectReason.InvalidRequest);
                return;
            }
            // Each entry must point inside the store, ask for a positive amount no larger than
            // what is listed, and use an index not already used by an earlier entry in the batch.
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i].EntryIndex >= store.Entries.Length ||
                    entries[i].Amount <= 0 ||
                    entries[i].Amount > store.Entries[entries[i].EntryIndex].Amount)
                {
                    Reject(sender, PlayerTradeRejectReason.InvalidRequest);
                    return;
                }
                for (int j = 0; j < i; j++)
                {
                    if (entries[i].EntryIndex == entries[j].EntryIndex)
                    {
                        Reject(sender, PlayerTradeRejectReason.InvalidRequest);
                        return;
                    }
                }
            }

            CloseStoreInternal(sender);
            _playersInTrade.Add(sender);
            _playersInTrade.Add(owner);
            ExecuteTradeBatchAsync(sender, owner, store, entries).Forget();
        }

        /// <summary>
        /// Applies every entry in turn to the same pair of cloned bags, so later entries see the
        /// effects of earlier ones. If any entry fails, the whole batch is rejected and nothing is
        /// committed, because the clones are simply dropped.
        /// </summary>
        private async UniTaskVoid ExecuteTradeBatchAsync(
            PlayerID requester, PlayerID owner, Store store, PlayerTradeRequestEntry[] entries)
        {
            var rejection = PlayerTradeRejectReason.InvalidRequest;
            try
            {
                if (!_bagSnapshots.TryCloneInventory(requester, out var requesterBag) ||
                    !_bagSnapshots.TryCloneInventory(owner, out var ownerBag))
                {
                    Reject(requester, rejection);
                    return;
                }
                for (int i = 0; i < entries.Length; i++)
                {
                    if (!TryApplyTradeToClones(requesterBag, ownerBag, store,
                            entries[i].EntryIndex, entries[i].Amount, out rejection))
                    {
                        Reject(requester, rejection);
                        return;
                    }
                }
                // Live inventories change only after both cloned bags are saved together.
                if (!await _playerStates.SavePlayerTradeAsync(requester, requesterBag, owner, ownerBag))
                {
                    Reject(requester, PlayerTradeRejectReason.PersistenceFailed);
                    return;
                }
                _bagSnapshots.TryCommitInventory(requester, requesterBag);
                _bagSnapshots.TryCommitInventory(owner, ownerBag);
                TrackCompletedTrades(requester, store, entries);

                SendInventorySnapshot(requester);
                SendInventorySnapshot(owner);

                // The store may have been closed or replaced during the await. Only the exact
                // object that was validated is edited.
                if (_stores.TryGetValue(owner, out var current) && ReferenceEquals(current, store))
                {
                    // Walks the indices from the end because RemoveEmptyEntry shifts later entries
                    // down. For example, with [A,B,C], buying all of A and C removes C at i=2
                    // giving [A,B], leaves B at i=1, and removes A at i=0, leaving [B].
                    for (int i = current.Entries.Length - 1; i >= 0; i--)
                    {
                        for (int j = 0; j < entries.Length; j++)
                        {
                            if (entries[j].EntryIndex != i)
                                continue;
                            var storeEntry = current.Entries[i];
                            storeEntry.Amount -= entries[j].Amount;
                            if (storeEntry.Amount <= 0)
                                RemoveEmptyEntry(current, i);
                            else
                                current.Entries[i] = storeEntry;
                            break;
                        }
                    }
                    // An emptied store closes. Otherwise the revision is bumped and the requester
                    // gets the new listing, which the client swallows while its trade wait is set.
                    if (current.Entries.Length == 0)
                        CloseStoreInternal(owner);
                    else
                    {
                        current.Revision = NextRevision(current.Revision);
                        if (TryGetStoreHero(current, out var storeHero))
                            storeHero.SetTradePresentation(current.Mode, current.Title, current.Revision);
                        Rpc.ListingTargetRpc(requester, BuildListing(current));
                    }
                }
                // Both parties are notified even when the store no longer exists.
                Rpc.TradeCompletedTargetRpc(requester);
                Rpc.TradeCompletedTargetRpc(owner);
            }
            catch (System.Exception)
            {
                Reject(requester, PlayerTradeRejectReason.PersistenceFailed);
            }
            finally
            {
                // Releases both locks on success, rejection and exception alike.
                _playersInTrade.Remove(requester);
                _playersInTrade.Remove(owner);
            }
        }

        /// <summary>
        /// Single-entry version of the batch flow. The owner stays in _playersInTrade during the
        /// await, so no other trade can change this store's entries and entryIndex still points to
        /// the entry that was checked.
        /// </summary>
        private async UniTaskVoid ExecuteTradeAsync(PlayerID requester, PlayerID owner,
            Store store, ushort entryIndex, int amount)
        {
            var rejection = PlayerTradeRejectReason.InvalidRequest;
            try
            {
                if (!_bagSnapshots.TryCloneInventory(requester, out var requesterBag) ||
                    !_bagSnapshots.TryCloneInventory(owner, out var ownerBag) ||
                    !TryApplyTradeToClones(requesterBag, ownerBag, store, entryIndex, amount, out rejection))
                {
                    Reject(requester, rejection);
                    return;
                }
                if (!await _playerStates.SavePlayerTradeAsync(requester, requesterBag, owner, ownerBag))
                {
                    Reject(requester, PlayerTradeRejectReason.PersistenceFailed);
                    return;
                }
                _bagSnapshots.TryCommitInventory(requester, requesterBag);
                _bagSnapshots.TryCommitInventory(owner, ownerBag);
                TrackCompletedTrade(requester, store, entryIndex, amount);

                SendInventorySnapshot(requester);
                SendInventorySnapshot(owner);

                if (_stores.TryGetValue(owner, out var current) && ReferenceEquals(current, store))
                {
                    var entry = current.Entries[entryIndex];
                    entry.Amount -= amount;
                    current.Entries[entryIndex] = entry;
                    current.Revision = NextRevision(current.Revision);
                    // An entry that reaches zero is removed. The revision has already been bumped
                    // above.
                    if (entry.Amount <= 0)
                        RemoveEmptyEntry(current, entryIndex);
                    if (current.Entries.Length == 0)
                        CloseStoreInternal(owner);
                    else
                    {
                        if (TryGetStoreHero(current, out var storeHero))
                            storeHero.SetTradePresentation(current.Mode, current.Title, current.Revision);
                        Rpc.ListingTargetRpc(requester, BuildListing(current));
                    }
                }
                Rpc.TradeCompletedTargetRpc(requester);
                Rpc.TradeCompletedTargetRpc(owner);
            }
            catch (System.Exception)
            {
                Reject(requester, PlayerTradeRejectReason.PersistenceFailed);
            }
            finally
            {
                _playersInTrade.Remove(requester);
                _playersInTrade.Remove(owner);
            }
        }

        private void TrackCompletedTrades(
            PlayerID requester,
            Store store,
            IReadOnlyList<PlayerTradeRequestEntry> entries)
        {
        }

        private void TrackCompletedTrade(PlayerID requester, Store store, ushort entryIndex, int amount)
        {
        }

        /// <summary>
        /// Maps the two bags to trade roles by mode. In Sell mode the owner gives the item and
        /// receives currency, and the requester pays and receives the item. In any other mode the
        /// roles are reversed. Tradability, item count, currency and free space are checked against
        /// the clones at trade time, not just when the store opened.
        /// </summary>
        private static bool TryApplyTradeToClones(BagProgress requesterBag, BagProgress ownerBag,
            Store store, ushort entryIndex, int amount, out PlayerTradeRejectReason rejection)
        {
            rejection = PlayerTradeRejectReason.InvalidRequest;
            var entry = store.Entries[entryIndex];
            var item = ResolveItem(entry.ItemId);
            // Also returns ItemNotTradable when the item data is not loaded or the total price
            // cannot be calculated.
            if (item == null || item.tradeRestriction != ItemTradeRestriction.Tradable ||
                !PlayerTradeRules.TryCalculateTotal(entry.UnitPrice, amount, out long totalPrice))
            {
                rejection = PlayerTradeRejectReason.ItemNotTradable;
                return false;
            }

            var sourceBag = store.Mode == PlayerTradeMode.Sell ? ownerBag : requesterBag;
            var targetBag = store.Mode == PlayerTradeMode.Sell ? requesterBag : ownerBag;
            var buyerBag = store.Mode == PlayerTradeMode.Sell ? requesterBag : ownerBag;
            var sellerBag = store.Mode == PlayerTradeMode.Sell ? ownerBag : requesterBag;

            if (GetTradableBagItemAmount(sourceBag, entry.ItemId) < amount)
            {
                rejection = PlayerTradeRejectReason.InsufficientItems;
                return false;
            }
            if (BagInventoryHelper.GetCurrencyAmount(buyerBag) < totalPrice)
            {
                rejection = PlayerTradeRejectReason.InsufficientCurrency;
                return false;
            }
            if (!BagInventoryHelper.CanAddItem(targetBag, item.item_ID,
                    item.equipment_Type, amount) ||
                !BagInventoryHelper.CanAddCurrency(sellerBag, totalPrice))
            {
                rejection = PlayerTradeRejectReason.InventoryFull;
                return false;
            }

            // The buyer's currency is written as an absolute value computed from the pre-checked
            // balance.
            long buyerCurrency = BagInventoryHelper.GetCurrencyAmount(buyerBag) - totalPrice;
            // The chain stops at the first step that fails. A clone may be left partly changed,
            // but returning false makes both callers reject without committing, and the rejection
            // stays InvalidRequest.
            bool changed = TryRemoveItems(sourceBag, entry.ItemId, amount) &&
                           BagInventoryHelper.TrySetCurrencyAmount(buyerBag, buyerCurrency) &&
                           BagInventoryHelper.TryAddItem(targetBag, item.item_ID, amount,
                               item.equipment_Type, item.bottle_Type) &&
                           BagInventoryHelper.TryAddCurrency(sellerBag, totalPrice);
            if (!changed)
                return false;

            rejection = PlayerTradeRejectReason.None;
            return true;
        }

        /// <summary>
        /// Checks the owner's cloned bag when a store opens. In Buy mode, AreReferenceItemsPresent
        /// must accept the owner's bag items and the owner must hold the reserved currency. In any
        /// other mode, the owner must hold enough unequipped units of each listed item.
        /// </summary>
        private bool ValidateStoreResources(PlayerID owner, PlayerTradeMode mode,
            IReadOnlyList<PlayerTradeEntry> entries, out PlayerTradeRejectReason rejection)
        {
            rejection = PlayerTradeRejectReason.InvalidRequest;
            if (!_bagSnapshots.TryCloneInventory(owner, out var ownerBag))
                return false;
            if (mode == PlayerTradeMode.Buy)
            {
                if (!PlayerTradeRules.AreReferenceItemsPresent(entries, ownerBag.bagItem))
                {
                    rejection = PlayerTradeRejectReason.InsufficientItems;
                    return false;
                }
                if (!PlayerTradeRules.TryCalculateReservedCurrency(entries, out long reserved) ||
                    BagInventoryHelper.GetCurrencyAmount(ownerBag) < reserved)
                {
                    rejection = PlayerTradeRejectReason.InsufficientCurrency;
                    return false;
                }
                rejection = PlayerTradeRejectReason.None;
                return true;
            }

            // Amounts are summed per item across entries. For example, entries of item 5 ×3, item
            // 9 ×1 and item 5 ×4 need 7 units of item 5 by the third entry.
            for (int i = 0; i < entries.Count; i++)
            {
                int requested = entries[i].Amount;
                for (int j = 0; j < i; j++)
                {
                    if (entries[j].ItemId == entries[i].ItemId)
                        requested += entries[j].Amount;
                }
                if (GetTradableBagItemAmount(ownerBag, entries[i].ItemId) < requested)
                {
                    rejection = PlayerTradeRejectReason.InsufficientItems;
                    return false;
                }
            }

            rejection = PlayerTradeRejectReason.None;
            return true;
        }

        /// <summary>
        /// Drops the request without a rejection on a non-server or when the sequence is 0. For
        /// example: sequence 10 at t=100 opens a window with count 1. Sequence 11 at t=101 makes
        /// count 2. Sequence 11 again is rejected. From t=105 a new window accepts any nonzero
        /// sequence, even a lower one, so a client counter that wrapped around recovers after 5
        /// quiet seconds.
        /// </summary>
        private bool ValidateRequest(PlayerID sender, uint sequence)
        {
            if (_networkManager == null || !_networkManager.isServer || sequence == 0)
                return false;
            float now = Time.unscaledTime;
            if (!_requestWindows.TryGetValue(sender, out var window) ||
                now - window.StartedAt >= REQUEST_WINDOW_SECONDS)
            {
                _requestWindows[sender] = new RequestWindow
                {
                    LastSequence = sequence,
                    StartedAt = now,
                    Count = 1
                };
                return true;
            }
            // A rejected request leaves the window unchanged.
            if (sequence <= window.LastSequence || window.Count >= MAX_REQUESTS_PER_WINDOW)
            {
                Reject(sender, PlayerTradeRejectReason.RateLimited);
                return false;
            }
            window.LastSequence = sequence;
            window.Count++;
            _requestWindows[sender] = window;
            return true;
        }

        /// <summary>
        /// An offline store only needs its hero alive and spawned. An online store must also stay
        /// put. Only horizontal movement counts, so height changes never close a store.
        /// </summary>
        private bool IsStoreOwnerStillValid(Store store)
        {
            if (!TryGetStoreHero(store, out var hero))
                return false;
            if (store.IsOffline)
                return true;
            var delta = hero.transform.position - store.OpenPosition;
            delta.y = 0;
            return delta.sqrMagnitude <= STORE_MOVEMENT_TOLERANCE * STORE_MOVEMENT_TOLERANCE;
        }

        /// <summary>
        /// Requires that no offline close is in progress, both heroes are available, both players
        /// have a Status, and both are in the same currentLocation. The final distance includes
        /// height, unlike the movement check.
        /// </summary>
        private bool IsWithinInteractionRange(PlayerID requester, Store store)
        {
            if (store.CloseCompletion != null ||
                !TryGetAvailableHero(requester, out var requesterHero) ||
                !TryGetStoreHero(store, out var storeHero) ||
                !_playerStates.TryGet(requester, out var requesterState) ||
                !_playerStates.TryGet(store.Owner, out var storeState) ||
                requesterState.Status == null || storeState.Status == null ||
                requesterState.Status.currentLocation != storeState.Status.currentLocation)
                return false;

            var delta = requesterHero.transform.position - storeHero.transform.position;
            return delta.sqrMagnitude <= STORE_INTERACTION_DISTANCE * STORE_INTERACTION_DISTANCE;
        }

        /// <summary>
        /// Looks up the player's hero and requires it to be server-side, spawned, and alive with hp
        /// above 0.
        /// </summary>
        private static bool TryGetAvailableHero(PlayerID player, out HeroIdentity hero)
        {
            if (PlayerIdentity<HeroIdentity>.TryGetPlayer(player, out hero) &&
                hero != null &&
                hero.isServer &&
                hero.isSpawned &&
                hero.PlayerStatus != null &&
                hero.PlayerStatus.statusCal.hp > 0)
                return true;
            hero = null;
            return false;
        }

        /// <summary>
        /// Checks the cached Hero reference instead of looking it up by player, so the result does
        /// not depend on the hero still being owned.
        /// </summary>
        private static bool TryGetStoreHero(Store store, out HeroIdentity hero)
        {
            if (store?.Hero != null &&
                store.Hero.isServer &&
                store.Hero.isSpawned &&
                store.Hero.PlayerStatus != null &&
                store.Hero.PlayerStatus.statusCal.hp > 0)
            {
                hero = store.Hero;
                return true;
            }
            hero = null;
            return false;
        }

        /// <summary>
        /// Linear scan that returns the first store with this hero id. Ids of zero or less never
        /// match.
        /// </summary>
        private bool TryGetStoreByHero(int heroId, out Store store)
        {
            if (heroId > 0)
            {
                foreach (var candidate in _stores.Values)
                {
                    if (candidate.HeroId == heroId)
                    {
                        store = candidate;
                        return true;
                    }
                }
            }
            store = null;
            return false;
        }

        /// <summary>
        /// Does nothing when the owner has no store. Otherwise it clears the hero's trade
        /// presentation. An offline store also stops its offline presence, destroys its hero,
        /// clears the owner's bag snapshot and player state, and resets the client's store state if
        /// connected. An online store only tells its connected owner the store is closed.
        /// </summary>
        private void CloseStoreInternal(PlayerID owner)
        {
            if (!_stores.Remove(owner, out var store))
                return;
            if (TryGetStoreHero(store, out var hero))
                hero.SetTradePresentation(PlayerTradeMode.None, string.Empty, 0);
            if (store.IsOffline)
            {
                if (_networkManager?.authenticator is Authentication.PurrNetSessionAuthenticator authenticator)
                    authenticator.StopOfflineTradePresence(store.HeroId, store.AccountId);
                if (store.Hero != null)
                    UnityProxy.Destroy(store.Hero.gameObject);
                _bagSnapshots.Clear(owner);
                _playerStates.Clear(owner);
                ResetLocalStoreStateFor(owner);
                return;
            }

            if (_networkManager.playerModule != null &&
                _networkManager.playerModule.IsPlayerConnected(owner))
                Rpc.StoreStateTargetRpc(owner, false);
        }

        private void SendInventorySnapshot(PlayerID player)
        {
            if (_networkManager.playerModule == null ||
                !_networkManager.playerModule.IsPlayerConnected(player))
                return;
            // Each snapshot gets the next owner state sequence for this player. Disconnected
            // players get none.
            if (_bagSnapshots.TryBuildInventorySnapshot(player, HeroIdentity.NextOwnerStateSequence(player), out var snapshot))
                Rpc.InventorySnapshotTargetRpc(player, snapshot);
        }

        /// <summary>
        /// The entries are copied so the listing does not share the store's array, and the title is
        /// re-encoded for the wire.
        /// </summary>
        private static PlayerTradeListing BuildListing(Store store)
        {
            var entries = new PlayerTradeEntry[store.Entries.Length];
            System.Array.Copy(store.Entries, entries, entries.Length);
            return new PlayerTradeListing
            {
                Owner = store.Owner,
                Revision = store.Revision,
                Mode = (byte)store.Mode,
                Title = PlayerTradeRules.EncodeTitleForWire(store.Title),
                Entries = entries
            };
        }

        /// <summary>
        /// Precondition: the index is inside a non-empty array. For example, with length 4 and
        /// index 1, element 0 is copied, then elements 2 and 3 move to positions 1 and 2, giving
        /// length 3.
        /// </summary>
        private static void RemoveEmptyEntry(Store store, int entryIndex)
        {
            var entries = new PlayerTradeEntry[store.Entries.Length - 1];
            if (entryIndex > 0)
                System.Array.Copy(store.Entries, 0, entries, 0, entryIndex);
            if (entryIndex < store.Entries.Length - 1)
                System.Array.Copy(store.Entries, entryIndex + 1, entries, entryIndex,
                    store.Entries.Length - entryIndex - 1);
            store.Entries = entries;
        }

        /// <summary>
        /// Sums only unequipped slots of this item with a positive amount. The total stops at
        /// long.MaxValue instead of overflowing. A null bag or item list counts as 0.
        /// </summary>
        private static long GetTradableBagItemAmount(BagProgress bag, int itemId)
        {
            if (bag?.bagItem == null)
                return 0;
            long amount = 0;
            for (int i = 0; i < bag.bagItem.Count; i++)
            {
                var slot = bag.bagItem[i];
                if (slot != null && !slot.isEquip && slot.item_id == itemId && slot.item_amount > 0)
                    amount = amount > long.MaxValue - slot.item_amount ? long.MaxValue : amount + slot.item_amount;
            }
            return amount;
        }

        /// <summary>
        /// After checking the total, it drains matching slots in list order and fully resets each
        /// emptied slot. For example, slots holding 3 and 5 of an item, with 6 requested, become an
        /// empty slot and a slot holding 2.
        /// </summary>
        private static bool TryRemoveItems(BagProgress bag, int itemId, int amount)
        {
            if (bag?.bagItem == null || GetTradableBagItemAmount(bag, itemId) < amount)
                return false;
            long remaining = amount;
            for (int i = 0; i < bag.bagItem.Count && remaining > 0; i++)
            {
                var slot = bag.bagItem[i];
                if (slot == null || slot.isEquip || slot.item_id != itemId || slot.item_amount <= 0)
                    continue;
                long removed = System.Math.Min(slot.item_amount, remaining);
                slot.item_amount -= removed;
                remaining -= removed;
                if (slot.item_amount <= 0)
                {
                    slot.item_id = 0;
                    slot.item_amount = 0;
                    slot.equipmentType = EquipmentType.Null;
                    slot.typeBottle = BottleType.Null;
                    slot.isEquip = false;
                    slot.isItem = false;
                }
            }
            return remaining == 0;
        }

        private bool CanSendClientCommand()
        {
            // A host counts as a client, so it can send commands to itself.
            return _networkManager != null && _networkManager.isClient;
        }

        private uint NextClientSequence()
        {
            // Wraps from uint.MaxValue to 1 so 0, which the server drops, is never sent.
            _clientSequence = _clientSequence == uint.MaxValue ? 1u : _clientSequence + 1;
            return _clientSequence;
        }

        private static uint NextRevision(uint revision)
        {
            // uint.MaxValue wraps to 1, so a revision is never 0, the value clients refuse to
            // trade against.
            return revision == uint.MaxValue ? 1u : revision + 1;
        }

        private int CountOfflineStores()
        {
            int count = 0;
            foreach (var store in _stores.Values)
            {
                if (store.IsOffline)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Returns null while item data is not loaded. TryApplyTradeToClones reports that as
        /// ItemNotTradable.
        /// </summary>
        private static Menu.Item ResolveItem(int itemId)
        {
            return Menu.ItemData.instance == null ? null : Menu.ItemData.instance.Get_Item(itemId);
        }

        private static void Reject(PlayerID target, PlayerTradeRejectReason reason)
        {
            Rpc.RejectTargetRpc(target, (byte)reason);
        }

        /// <summary>
        /// Client-side routing of an incoming listing. After the title is decoded, an edit wait
        /// takes priority and raises OnStoreEditReceived. A trade wait silently consumes the
        /// refreshed listing sent after a trade. Any other listing is raised as OnListingReceived.
        /// </summary>
        private void HandleListingReceived(PlayerTradeListing listing)
        {
            Debug.Log(
                $"[TRADE_CLIENT] stage=listing.received revision={listing.Revision} mode={listing.Mode} " +
                $"entries={listing.Entries?.Length ?? -1} waitingEdit={_isWaitingForStoreEditListing} " +
                $"waitingTrade={_isWaitingForTradeListing}");
            // A title that fails to decode drops the listing and clears both waits, so the next
            // listing goes to OnListingReceived.
            if (!PlayerTradeRules.TryDecodeTitleFromWire(listing.Title, out var title))
            {
                Debug.LogWarning("[TRADE_CLIENT] stage=listing.decode_failed");
                _isWaitingForStoreEditListing = false;
                _isWaitingForTradeListing = false;
                return;
            }
            // Listeners receive the decoded title, not the wire form.
            listing.Title = title;
            if (_isWaitingForStoreEditListing)
            {
                _isWaitingForStoreEditListing = false;
                OnStoreEditReceived?.Invoke(listing);
                return;
            }
            if (_isWaitingForTradeListing)
            {
                _isWaitingForTradeListing = false;
                return;
            }
            Debug.Log($"[TRADE_CLIENT] stage=listing.dispatch hasListener={OnListingReceived != null}");
            OnListingReceived?.Invoke(listing);
        }

        private void HandleTradeCompleted()
        {
            // Also clears the wait when no refreshed listing was sent, for example because the
            // store closed or was replaced.
            _isWaitingForTradeListing = false;
        }

        private void HandleCommandRejected(PlayerTradeRejectReason reason)
        {
            Debug.Log(
                $"[TRADE_CLIENT] stage=listing.rejected reason={reason} " +
                $"waitingEdit={_isWaitingForStoreEditListing} waitingTrade={_isWaitingForTradeListing}");
            // Clearing both waits lets the next listing, such as the stale-revision refresh, reach
            // OnListingReceived.
            _isWaitingForStoreEditListing = false;
            _isWaitingForTradeListing = false;
            OnCommandRejected?.Invoke(reason);
        }

        private static void SetLocalStoreState(bool isOpen)
        {
            // Returns early when nothing changed, so OnLocalStoreStateChanged fires only on real
            // transitions.
            if (IsLocalStoreOpen == isOpen)
                return;
            if (NetworkManager.main != null && NetworkManager.main.isClient)
                Debug.Log($"[TRADE_CLIENT] stage=local_store.state previous={IsLocalStoreOpen} current={isOpen}");
            IsLocalStoreOpen = isOpen;
            OnLocalStoreStateChanged?.Invoke(isOpen);
        }
    }
}
